/*
 * Shows short-lived visual hints: arrows over hintable targets and footstep markers along a path
 * up to its blocker. Setup registers both prototypes with the pool service and subscribes to
 * ShowErrorPathCmd and ShowArrowCmd. Timed arrows are kept in a list, stay opaque for a second and
 * then fade out. Keyed arrows are kept in a dictionary under a guid until HideArrow fades them.
 * While the tutorial or dialogue service reports a pause, Update hides every timed arrow at once.
 * Footsteps are released five seconds after they are placed.
 */
using UniRx;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using uFrame.Kernel;
using Game.Classes.Path;
using Game.Components;
using Game.Classes;
using uFrame.IOC;

namespace Game.Services
{
    public class ShowErrorPathCmd
    {
        public Path path;
    }

    public class ShowArrowCmd
    {
        public IHintable target;
    }

    public class HelperService : SystemServiceMonoBehavior
    {
        /// <summary>
        /// Prototypes whose names are the pool keys used by every Fetch below.
        /// </summary>
        public FootstepEntity originalFootstep;
        public Entity originalArrow;

        [Inject]
        public PoolService poolService;

        /// <summary>
        /// Timed arrows from _ShowArrow; an arrow's presence here keeps its fade loop alive, and
        /// removing it stops the loop and skips the final release.
        /// </summary>
        private List<Entity> arrows = new List<Entity>();
        /// <summary>
        /// Keyed arrows, placed by ShowArrow(guid, target) and removed only once the fade in
        /// _HideArrow(guid) finishes.
        /// </summary>
        public Dictionary<string, Entity> arrowDictionary = new Dictionary<string, Entity>();

        public override void Setup()
        {
            base.Setup();
            // Registration must come before any Fetch by this prototype's name.
            poolService.Register(originalFootstep);

            this.OnEvent<ShowErrorPathCmd>().Subscribe(x => ShowErrorPath(x.path));

            poolService.Register(originalArrow);
            OnEvent<ShowArrowCmd>().Subscribe(x => ShowArrow(x.target));
        }

        /// <summary>
        /// Show hintable target with animated arrow
        /// </summary>
        public void ShowArrow(IHintable target)
        {
            StartCoroutine(_ShowArrow(target));
        }

        /// <summary>
        /// Show target with arrow pointer without fade
        /// </summary>
        public void ShowArrow(string guid, IHintable target)
        {
            // A duplicate guid adds no second arrow and does not move the existing one.
            if (arrowDictionary.ContainsKey(guid))
            {
                return;
            }

            var arrow = poolService.Fetch(originalArrow.name);
            arrow.transform.position = target.GetHintPosition();
            arrowDictionary.Add(guid, arrow);

            var renderer = arrow.GetComponentInChildren<SpriteRenderer>();
            // Alpha is reset to opaque, since a fetched arrow may carry the zero alpha left by an
            // earlier fade.
            renderer.color = Color.white;
        }

        /// <summary>
        /// Hide target with arrow
        /// </summary>
        public void HideArrow(string guid)
        {
            StartCoroutine(_HideArrow(guid));
        }

        public IEnumerator _ShowArrow(IHintable target)
        {
            var arrow = poolService.Fetch(originalArrow.name);
            arrow.transform.position = target.GetHintPosition();

            arrows.Add(arrow);

            var renderer = arrow.GetComponentInChildren<SpriteRenderer>();
            renderer.color = Color.white;

            // The arrow stays fully opaque for one scaled-time second before fading.
            yield return new WaitForSeconds(1f);

            var alpha = 1f;
            // Alpha drops by 2 per unscaled second, so the fade takes about half a second even
            // when time scale is zero. The loop ends early if Update has already hidden and
            // released this arrow.
            while (alpha > 0f && arrows.Contains(arrow))
            {
                alpha -= Time.unscaledDeltaTime*2f;
                if (alpha < 0f)
                {
                    alpha = 0f;
                }
                renderer.color = new Color(1f, 1f, 1f, alpha);
                yield return null;
            }

            // This check keeps an arrow that Update already released from being released a second
            // time.
            if (arrows.Contains(arrow))
            {
                poolService.Release(arrow);
                arrows.Remove(arrow);
            }
        }

        private void Update()
        {
            // Both services are resolved from the kernel container on every frame.
            var tutorialService = uFrameKernel.Container.Resolve<TutorialService>();
            var dialogueService = uFrameKernel.Container.Resolve<DialogueService>();

            var correctState = tutorialService != null && tutorialService.InPause ||
                dialogueService != null && dialogueService.InPause;

            if (correctState)
            {
                // Iterate over a copy, because _HideArrow removes items from arrows and changing a
                // List during foreach throws.
                var temp = new List<Entity>();
                temp.AddRange(arrows);
                foreach (var item in temp)
                {
                    _HideArrow(item);
                }
            }
        }

        /// <summary>
        /// Hides a timed arrow at once: alpha goes to zero, the arrow is released, and removing it
        /// from the list stops its running fade coroutine. Keyed arrows are not touched.
        /// </summary>
        private void _HideArrow(Entity arrow)
        {
            var renderer = arrow.GetComponentInChildren<SpriteRenderer>();
            renderer.color =  new Color(1f, 1f, 1f, 0f);
            poolService.Release(arrow);

            if (arrows.Contains(arrow))
            {
                arrows.Remove(arrow);
            }
        }

        /// <summary>
        /// Fades a keyed arrow at 4 per unscaled second, about a quarter second, then releases it
        /// and drops its key. An unknown guid does nothing. The key stays in place during the fade,
        /// so ShowArrow with that guid is ignored until the fade ends.
        /// </summary>
        public IEnumerator _HideArrow(string guid)
        {
            if (arrowDictionary.ContainsKey(guid))
            {
                var arrow = arrowDictionary[guid];

                var renderer = arrow.GetComponentInChildren<SpriteRenderer>();
                renderer.color = Color.white;

                var alpha = 1f;
                while (alpha > 0f)
                {
                    alpha -= Time.unscaledDeltaTime*4f;
                    if (alpha < 0f)
                    {
                        alpha = 0f;
                    }

                    renderer.color = new Color(1f, 1f, 1f, alpha);
                    yield return null;
                }

                poolService.Release(arrow);
                arrowDictionary.Remove(guid);
            }
        }

        public void ShowErrorPath(Path path)
        {
            StartCoroutine(_ShowErrorPath(path));
        }

        IEnumerator _ShowErrorPath(Path path)
        {
            List<FootstepEntity> markers = new List<FootstepEntity>();
            if (path != null)
            {
                // For n points the loop places n-1 markers, so the last point gets none.
                Vector3[] points = path.GetPathToBlocker(0.3f);
                for (int i = 0; i < points.Length - 1; i++)
                {
                    float rotation = 0f;
                    if (i < points.Length - 1)
                    {
                        // Inner points face along the chord from the previous to the next point.
                        // The first point faces its next point. Subtracting 90° lines up the
                        // marker's local up axis with that direction: dv=(0,1) gives atan2 90°, so
                        // rotation 0; dv=(1,0) gives -90.
                        if (i > 0)
                        {
                            Vector2 dv = points[i + 1] - points[i - 1];
                            rotation = Mathf.Atan2(dv.y, dv.x) * Mathf.Rad2Deg - 90f;
                        }
                        else
                        {
                            Vector2 dv = points[i + 1] - points[i];
                            rotation = Mathf.Atan2(dv.y, dv.x) * Mathf.Rad2Deg - 90f;
                        }
                    }
                    FootstepEntity entity = poolService.Fetch(originalFootstep.name) as FootstepEntity;

                    // The sign of the x scale alternates: negative on even indices, positive on
                    // odd. Mathf.Abs sets it whatever mirroring the pooled marker last had.
                    if (i % 2 == 0)
                    {
                        Vector3 scale = entity.transform.localScale;
                        scale.x = -Mathf.Abs(scale.x);
                        entity.transform.localScale = scale;
                    }
                    else
                    {
                        Vector3 scale = entity.transform.localScale;
                        scale.x = Mathf.Abs(scale.x);
                        entity.transform.localScale = scale;
                    }

                    entity.transform.position = points[i];
                    entity.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotation));

                    // The value passed grows by 0.025 per marker: 0 for the first, 0.1 for i=4.
                    entity.Animate(i * 0.025f);
                    markers.Add(entity);
                }
            }

            // The wait runs in scaled time, unlike the arrow fades. A null path still waits five
            // seconds and then releases nothing.
            yield return new WaitForSeconds(5);

            for (int i = 0; i < markers.Count; i++)
            {
                poolService.Release(markers[i]);
            }
            yield return null;
        }
    }
}
