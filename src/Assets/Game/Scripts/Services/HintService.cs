/*
 * Drives one on-screen hint panel, found by the name "ui-hint". Setup caches the panel and its
 * child sections, hides it with zero canvas alpha and subscribes to show, hide and resource-change
 * events. OnShowHint merges the command's overrides with the target's own values, fills and
 * toggles each section, and sets targetAlpha to 1. OnHideHint sets it to 0, but only for the
 * current target. Update moves canvas alpha toward targetAlpha and refreshes the producing bar.
 * LateUpdate keeps the visible panel pinned to its target and inside the screen.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using uFrame.Kernel;
using Game.Components;
using Game.Classes;

namespace Game.Services
{
    public class ShowHintCmd
    {
        public IHintable target;
        public string overrideHeader;
        public string overrideDescription;
        public string overrideRequireString;
        public Resource[] overrideRequire;
        public WorkerEntity.eWorkerType workerType;
        public string overrideProduceString;
        public Resource[] overrideProduce;
        public string overrideWillProduceString;
        public Resource[] overrideWillProduce;
        public string overrideStackString;
        public Resource[] overrideStack;
        /// <summary>
        /// Show flags can hide a section even when it has content. None of them can force an empty
        /// section to appear.
        /// </summary>
        public bool showHeader = true;
        public bool showDescription = true;
        public bool showRequire = true;
        public bool showProduce = true;
        public bool showWillProduce = true;
        public bool showStack = true;
        public bool click = false;
        public bool showProducingbar = false;
        /// <summary>
        /// The default header colour is a dark grey, 50/255 on each channel.
        /// </summary>
        public Color headerColor = new Color(50f / 255f, 50f / 255f, 50f / 255f);
    }

    public class HideHintCmd
    {
        public IHintable target;
    }

    public class HintService : SystemServiceMonoBehavior
    {
        /// <summary>
        /// Screen pixels kept clear below the top edge; FitToScreen subtracts this from
        /// Screen.height.
        /// </summary>
        public const float top_offset_c = 40f;
        /// <summary>
        /// Alpha change per unscaled second, so a full fade in or out takes about a third of a
        /// second.
        /// </summary>
        private const float show_speed_c = 3f;

        private Transform hintTransform;
        private RectTransform hintRectTransform;
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Set only to 0 or 1 here; Update moves canvasGroup.alpha toward it each frame.
        /// </summary>
        private float targetAlpha = 0f;

        private Transform headerTransform;
        private Transform descriptionTransform;
        private Transform requireTransform;
        private Transform produceTransform;
        private Transform willProduceTransform;
        private Transform stackTransform;
        private Transform producingBarTransform;

        /// <summary>
        /// Kept so a resource change can rebuild the hint with the same command.
        /// </summary>
        private ShowHintCmd lastShowCmd;
        private IHintable target;

        private bool isNeedToFit = true;

        public override void Setup()
        {
            base.Setup();
            GameObject go = GameObject.Find("ui-hint");
            // Without the panel every cached transform stays null, so all section updates and
            // positioning are skipped, while commands still update the state fields.
            hintTransform = go != null ? go.transform : null;
            if (hintTransform != null)
            {
                hintRectTransform = hintTransform.gameObject != null ? hintTransform.gameObject.GetComponent<RectTransform>() : null;
                canvasGroup = hintTransform.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 0f;
                }
                // Paths are relative to the panel. A missing child leaves its field null, and
                // OnShowHint then skips that section.
                headerTransform = hintTransform.FindChild("header");
                descriptionTransform = hintTransform.FindChild("description");
                requireTransform = hintTransform.FindChild("container/require");
                produceTransform = hintTransform.FindChild("container/produce");
                willProduceTransform = hintTransform.FindChild("container/willproduce");
                stackTransform = hintTransform.FindChild("container/stack");
                producingBarTransform = hintTransform.FindChild("container/producing_bar");
            }

            this.OnEvent<EventResourcesChanged>().Subscribe(x => 
                {
                    // Only a hint meant to be visible is rebuilt; one that is fading out after a
                    // hide keeps its old content.
                    if (targetAlpha > 0f)
                    {
                        if (lastShowCmd != null)
                        {
                            OnShowHint(lastShowCmd);
                        }
                    }
                });

            this.OnEvent<ShowHintCmd>().Subscribe(OnShowHint);
            this.OnEvent<HideHintCmd>().Subscribe(OnHideHint);
        }

        public void OnShowHint(ShowHintCmd cmd)
        {
            // cmd.target must be non-null, because its getters supply every value the command does
            // not override.
            lastShowCmd = cmd;
            targetAlpha = 1f;
            target = cmd.target;
            if (hintRectTransform != null)
            {
                hintRectTransform.position = cmd.target.GetHintPosition();
            }
            // String overrides apply only when non-empty, so an empty override falls back to the
            // target's text; use the show flags to blank a field instead.
            var header = !string.IsNullOrEmpty(cmd.overrideHeader) ? cmd.overrideHeader : cmd.target.GetHeader();
            var description = !string.IsNullOrEmpty(cmd.overrideDescription) ? cmd.overrideDescription : cmd.target.GetDescription();

            var requireString = !string.IsNullOrEmpty(cmd.overrideRequireString) ? cmd.overrideRequireString : cmd.target.GetRequireString();
            // Array overrides apply when non-null, so an empty array override does empty the
            // section. Arrays from the target must be non-null, because Length is read below
            // without a check.
            var require = cmd.overrideRequire != null ? cmd.overrideRequire : cmd.target.GetRequire();
            // The command's workerType is used only together with overrideRequire; set on its own,
            // it is ignored.
            var workerType = cmd.overrideRequire != null ? cmd.workerType : cmd.target.GetWorkerType();
            

            var produceString = !string.IsNullOrEmpty(cmd.overrideProduceString) ? cmd.overrideProduceString : cmd.target.GetProduceString();
            var produce = cmd.overrideProduce != null ? cmd.overrideProduce : cmd.target.GetProduce();

            var willProduceString = !string.IsNullOrEmpty(cmd.overrideWillProduceString) ? cmd.overrideWillProduceString : cmd.target.GetWillProduceString();
            var willProduce = cmd.overrideWillProduce != null ? cmd.overrideWillProduce : cmd.target.GetWillProduce();

            var stackString = !string.IsNullOrEmpty(cmd.overrideStackString) ? cmd.overrideStackString : cmd.target.GetStackString();
            var stack = cmd.overrideStack != null ? cmd.overrideStack : cmd.target.GetStack();

            if(headerTransform != null)
            {
                // The header shows only with non-empty text and showHeader set, and takes the
                // command's colour.
                if (string.IsNullOrEmpty(header) || !cmd.showHeader)
                {
                    headerTransform.gameObject.SetActive(false);
                }
                else
                {
                    headerTransform.gameObject.SetActive(true);
                    (headerTransform.gameObject.GetComponent<Text>()).text = header;
                    (headerTransform.gameObject.GetComponent<Text>()).color = cmd.headerColor;
                }
            }

            if (descriptionTransform != null)
            {
                if (string.IsNullOrEmpty(description) || !cmd.showDescription)
                {
                    descriptionTransform.gameObject.SetActive(false);
                }
                else
                {
                    descriptionTransform.gameObject.SetActive(true);
                    (descriptionTransform.gameObject.GetComponent<Text>()).text = description;
                }
            }

            if (requireTransform != null)
            {
                // The require section appears when there are resources or the worker type is not
                // WORKER, even with an empty array; showRequire then decides.
                if (require.Length > 0 || workerType != WorkerEntity.eWorkerType.WORKER)
                {
                    if (cmd.showRequire)
                    {
                        requireTransform.gameObject.SetActive(true);
                        (requireTransform.FindChild("require-text")).GetComponent<Text>().text = requireString;
                        (requireTransform.GetComponent<UIHintResources>()).Setup(require, target, true, workerType, cmd.click);
                    }
                    else
                    {
                        requireTransform.gameObject.SetActive(false);
                    }
                }
                else
                {
                    requireTransform.gameObject.SetActive(false);
                }
            }
            if (produceTransform != null)
            {
                if (produce.Length > 0 && cmd.showProduce)
                {
                    produceTransform.gameObject.SetActive(true);
                    (produceTransform.FindChild("produce-text")).GetComponent<Text>().text = produceString;
                    (produceTransform.GetComponent<UIHintResources>()).Setup(produce, target);
                }
                else
                {
                    produceTransform.gameObject.SetActive(false);
                }
            }
            if (willProduceTransform != null)
            {
                if (willProduce.Length > 0 && cmd.showWillProduce)
                {
                    willProduceTransform.gameObject.SetActive(true);
                    (willProduceTransform.FindChild("will-produce-text")).GetComponent<Text>().text = willProduceString;
                    (willProduceTransform.GetComponent<UIHintResources>()).Setup(willProduce, target);
                }
                else
                {
                    willProduceTransform.gameObject.SetActive(false);
                }
            }
            if (stackTransform != null)
            {
                if (stack.Length > 0 && cmd.showStack)
                {
                    stackTransform.gameObject.SetActive(true);
                    (stackTransform.FindChild("stack-text")).GetComponent<Text>().text = stackString;
                    (stackTransform.GetComponent<UIHintResources>()).Setup(stack, null);
                }
                else
                {
                    stackTransform.gameObject.SetActive(false);
                }
            }

            if (producingBarTransform != null)
            {
                if (producingBarTransform.gameObject != null)
                {
                    // This only toggles the bar; Update fills in its progress.
                    producingBarTransform.gameObject.SetActive(cmd.showProducingbar);
                }
            }
            isNeedToFit = true;
        }

        public void OnHideHint(HideHintCmd cmd)
        {
            // A hide for any target other than the one last shown is ignored, so a late hide from
            // an old target cannot close a newer hint.
            if(cmd.target.Equals(target))
            {
                targetAlpha = 0f;
            }
        }

        /// <summary>
        /// Runs after every Update, so the panel follows targets moved this frame. Position is held
        /// only while targetAlpha is above zero, so a panel that is fading out stays where it was.
        /// </summary>
        public void LateUpdate()
        {
            if (uFrameKernel.IsKernelLoaded)
            {
                if (hintTransform != null && hintTransform.gameObject.activeSelf && targetAlpha > 0 && canvasGroup != null && canvasGroup.alpha > 0f && target != null)
                {
                    if (hintRectTransform != null)
                    {
                        // The position is reset to the target before each fit, so the shifts from
                        // FitToScreen never build up across frames.
                        hintRectTransform.position = target.GetHintPosition();
                        FitToScreen();
                        isNeedToFit = false;
                    }
                }
            }
        }

        public void Update()
        {
            if (uFrameKernel.IsKernelLoaded)
            {
                // Each frame moves alpha by unscaled delta times 3, about 0.05 at 60 fps. The
                // clamp lands an overshoot exactly on 0 or 1, for example 0.98 + 0.05 becomes 1,
                // which matches targetAlpha and stops the stepping.
                if (canvasGroup != null && canvasGroup.alpha != targetAlpha)
                {
                    if (canvasGroup.alpha > targetAlpha)
                    {
                        canvasGroup.alpha -= Time.unscaledDeltaTime*show_speed_c;
                    }
                    else
                    {
                        canvasGroup.alpha += Time.unscaledDeltaTime*show_speed_c;
                    }
                    canvasGroup.alpha = Mathf.Clamp01(canvasGroup.alpha);
                }
                if (
                    lastShowCmd != null &&
                    lastShowCmd.showProducingbar &&
                    canvasGroup != null &&
                    canvasGroup.alpha > 0
                    )
                {
                    // The bar shows the remaining part of the day: a day progress of 0.25 gives
                    // 0.75.
                    var timeService = uFrameKernel.Container.Resolve<LevelTimeService>();
                    if (producingBarTransform != null)
                    {
                        var bar = producingBarTransform.FindChild("bar");
                        SimplebarEntity simpleBar = bar != null && bar.gameObject != null ? bar.gameObject.GetComponent<SimplebarEntity>() : null;
                        if (simpleBar != null && timeService != null)
                        {
                            simpleBar.UpdateProgress(1 - timeService.GetDayProgress());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the panel back inside the main camera's view by comparing its world corners with
        /// the screen corners converted to world space. Three passes run in turn: down by the
        /// largest overshoot past the top bound, which lies top_offset_c pixels below the top edge;
        /// right by the largest overshoot left of the screen; and left by the largest overshoot
        /// right of it. For example, a corner at y 5.4 against a bound of 5.0 moves the panel down
        /// 0.4. The bottom edge is not checked.
        /// </summary>
        public void FitToScreen()
        {
            Vector3[] r = new Vector3[4];
            // The corners are read once, so all three passes measure the panel at its position
            // before any shift.
            hintRectTransform.GetWorldCorners(r);

            var bottomLeftScreenPoint = Camera.main.ScreenToWorldPoint(new Vector3(0, 0));
            var topRightScreenPoint = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height - top_offset_c));
            var offset = 0f;

            for (int i = 0; i < r.Length; i++)
            {
                if (r[i].y > topRightScreenPoint.y)
                {
                    var newOffset = r[i].y - topRightScreenPoint.y;
                    if (newOffset > offset)
                    {
                        offset = newOffset;
                    }
                }
            }

            if (offset > 0f)
            {
                hintTransform.transform.position += Vector3.down*offset;
            }

            offset = 0f;
            for (int i = 0; i < r.Length; i++)
            {
                if (r[i].x < bottomLeftScreenPoint.x)
                {
                    var newOffset = -r[i].x + bottomLeftScreenPoint.x;
                    if (newOffset > offset)
                    {
                        offset = newOffset;
                    }
                }
            }

            if (offset > 0f)
            {
                hintTransform.transform.position += Vector3.right*offset;
            }

            offset = 0f;
            for (int i = 0; i < r.Length; i++)
            {
                if (r[i].x > topRightScreenPoint.x)
                {
                    var newOffset = r[i].x - topRightScreenPoint.x;
                    if (newOffset > offset)
                    {
                        offset = newOffset;
                    }
                }
            }

            if (offset > 0f)
            {
                hintTransform.transform.position += Vector3.left*offset;
            }
        }
    }
}
