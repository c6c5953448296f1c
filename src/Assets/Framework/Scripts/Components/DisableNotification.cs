 /*
  * Reacts to a click on a disabled object. If target is active, has an enabled MapEntity and is
  * not at its final repair state, it punches the highlight and scale, shows a helper arrow at most
  * once every two seconds, and publishes a red hint headed by the translated hintText. OnUpdate
  * counts the arrow timeout down.
  */
 using Game.Classes;
using Game.Services;
using UnityEngine;
using uFrame.Kernel;

namespace Game.Components
{
    public class DisableNotification : BaseComponent
    {
        public GameObject target;
        public string hintText;
        public float arrowTimeout;

        public void OnInputDownDisabled()
        {
            MapEntity mapEntity = target != null ? target.GetComponent<MapEntity>() : null;
            ResourceRepairable resourceRepairable = target != null ? target.GetComponent<ResourceRepairable>() : null;
            ResourceMapEntity resourceMapEntity = target != null ? target.GetComponent<ResourceMapEntity>() : null;
            // The final state means level + 1 equals the state count, for example level 2 of 3
            // states; without a ResourceRepairable this is false.
            bool lastState = resourceRepairable != null && resourceRepairable.level + 1 == resourceRepairable.GetStatesCount();
            if (target != null && target.activeSelf && mapEntity != null && mapEntity.enabled && !lastState)
            {
                target.SendMessage("PunchHighlight", SendMessageOptions.DontRequireReceiver);
                // The scale punch runs when there is no ResourceMapEntity or when it asks for a
                // punch on click.
                if ((resourceMapEntity != null && resourceMapEntity.punchScaleOnClick) || resourceMapEntity == null)
                {
                    iTween.PunchScale(target, iTween.Hash("amount", Vector3.one*0.1f));
                }
                if(arrowTimeout <= 0)
                {
                    uFrameKernel.Container.Resolve<HelperService>().ShowArrow(target.GetComponent<IHintable>());
                    // Limits how often the arrow appears; the hint below is still published on
                    // every qualifying click.
                    arrowTimeout = 2f;
                }
                var hintCmd = new ShowHintCmd()
                {
                    target = this.GetComponent<IHintable>(),
                    overrideHeader = TR._(hintText),
                    workerType = GetComponent<ITaskTarget>().GetWorkerType(),
                    showRequire = false,
                    showDescription = false,
                    showProduce = false,
                    click = true,
                    showWillProduce = false,
                    headerColor = new Color(188.0f/255,  11.0f/255,  11.0f/255),
                };
                Publish(hintCmd);
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if(arrowTimeout > 0)
            {
                arrowTimeout -= Time.deltaTime;
            }
        }
    }
}
