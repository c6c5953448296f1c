/*
 * Runs a clickable map object that alternates between a hidden state and a visible state, using
 * timers read from the "clickobjects" config, and turns a click on the visible state into points.
 * Update advances one shared timer. HideGoldFish and ShowGoldFish both reset it, so each state's
 * duration is measured from that state's own start. A click while visible hides the object at once
 * and, when a trail effect is assigned, starts the Moving coroutine. That coroutine flies the
 * trail to the current end of the spell bar fill and publishes the points on arrival. Nothing
 * shows before LoadConfig has run, because LoadConfig makes the first call that picks a real
 * hidden duration.
 */
using Assets.Game.Components;
using Game.Classes;
using Game.Services;
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Game.Classes
{
    public class GoldFishEntity : ResourceMapEntity
    {
        public GameObject openState;
        public GameObject closeState;

        private bool isActive;
        /// <summary>
        /// Starts at float.MaxValue, so the hidden branch of Update never fires until HideGoldFish
        /// picks a random duration.
        /// </summary>
        private float inactiveTimeout = float.MaxValue;
        /// <summary>
        /// Seconds spent in the current state; HideGoldFish and ShowGoldFish both reset it.
        /// </summary>
        private float timer;
        private float minHiddenTime;
        private float maxHiddenTime;
        private float visibleTime;
        private float points;
        public FXEntity trail;

        public override void Awake()
        {
            base.Awake();

            isActive = false;
            timer = 0f;
            openState.SetActive(false);
            closeState.SetActive(false);
        }

        public override void LoadConfig()
        {
            base.LoadConfig();

            minHiddenTime = config.GetFloat("minhiddentime");
            maxHiddenTime = config.GetFloat("maxhiddentime");
            visibleTime = config.GetFloat("visibletime");
            points = config.GetFloat("points");

            // Starts the first hidden period, drawing inactiveTimeout between minhiddentime and
            // maxhiddentime.
            HideGoldFish();
        }

        public override string GetTableKey()
        {
            return "clickobjects";
        }

        public override void OnInputDown()
        { 
            // Clicks while hidden are ignored.
            if (isActive)
            {
                HideGoldFish(); 
                if (trail != null)
                {
                    DisableTutorial();
                    StartCoroutine(Moving());
                    var se = new AchievementCounterEvent { ev = "CLICK_ON_GOLDFISH", count = 1 };
                    Publish(se);
                }
            }
        }

        IEnumerator Moving()
        {
            trail.StartEmission();
            var image = GameObject.Find("Kernel/UICanvas/ui-spell-panel/spell-bar/fill-bar").GetComponent<UnityEngine.UI.Image>();


            Vector3[] corners = new Vector3[4];
            image.rectTransform.GetWorldCorners(corners);
            for (int i = 0; i < corners.Length; i++)
            {
                corners[i].z = 1f;
            }
            

            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0
            // and 3 span the bar's width. With a width of 4 and a fillAmount of 0.25, w is 1, and
            // the target sits one unit right of the left edge, at the vertical middle of the bar.
            var distance = Vector2.Distance(corners[0], corners[3]);
            var w = Mathf.Lerp(0, distance, image.fillAmount);

            Vector3 position = new Vector3(corners[0].x + w, (corners[0].y + corners[1].y)/2, 0);

            Vector3 beginPosition = trail.transform.position;

            var moving = true;
            var timeout = 0f;
            while (moving)
            {
                timeout += Time.deltaTime;
                // Elapsed time is the interpolation factor, and Vector3.Lerp clamps it to 1, so
                // the trail reaches the target after about one second whatever the distance.
                trail.transform.position = Vector3.Lerp(beginPosition, position, timeout);
                yield return null;
                // Arrival means being within sqrt(0.05), about 0.22 units. The check runs after
                // the yield, so it sees the position set in the previous frame.
                if ((trail.transform.position - position).sqrMagnitude < 0.05f)
                {
                    var ev = new PushPointsEvent { points = points };
                    Publish(ev);

                    moving = false;
                    trail.StopEmission();

                    var fx = new PlayFXCmd()
                    {
                        fxName = "fx-gold-fish-ui",
                        owner = this,
                        timeout = 0f,
                        position = trail.transform.position,
                    };
                    Publish(fx);

                    // The trail stays at the bar for one second while the UI effect plays, then
                    // returns to the fish so it can be reused on the next click.
                    yield return new WaitForSeconds(1f);

                    trail.transform.position = transform.position;
                }
            }
        }

        public override void Update()
        {
            // While the input service reports a current frame, the whole update, including
            // base.Update, is skipped, so the timers pause.
            if (uFrame.Kernel.uFrameKernel.Container.Resolve<global::Game.InputService>().GetCurrentFrame() != null)
                return;

            base.Update();

            if (!uFrame.Kernel.uFrameKernel.IsKernelLoaded)
                return;

            timer += Time.deltaTime;
            if (isActive)
            {
                // The visible period ends after visibletime seconds even without a click.
                if (visibleTime <= timer)
                {
                    HideGoldFish();
                }
            }
            else
            {
                if (inactiveTimeout <= timer)
                {
                    ShowGoldFish();
                    // fsm is optional; when present, it is told that the fish appeared.
                    if (fsm != null)
                    {
                        fsm.SendEvent("GOLDFISH_SHOW");
                    }
                }
            }
            
        }

        private void HideGoldFish()
        {
            timer = 0f;
            // Random.Range for floats can return either bound, so the hidden time lies in
            // [minHiddenTime, maxHiddenTime].
            inactiveTimeout = UnityEngine.Random.Range(minHiddenTime, maxHiddenTime);
            openState.SetActive(false);
            closeState.SetActive(true);
            isActive = false;

            var fx = new PlayFXCmd()
                {
                    fxName = "fx-gold-fish",
                    owner = this,
                    position = transform.position,
                    timeout = 0f,
                };
            Publish(fx);

            SoundManager.GetInstance().PlaySound(transform.position, "fish_splash");
        }

        private void ShowGoldFish()
        {
            timer = 0f;
            openState.SetActive(true);
            closeState.SetActive(false);
            isActive = true;

            var fx = new PlayFXCmd()
            {
                fxName = "fx-gold-fish",
                owner = this,
                position = transform.position,
                timeout = 0f,
            };
            Publish(fx);
        }
    }
}
