/*
 * Fire that can only be worked on while a well is usable. Clicking it passes to the normal repair
 * handling when no object is tagged Well or the well's level is above zero. Otherwise it draws
 * attention to the well and shows a require-well hint.
 */
using Game.Services;
using UnityEngine;

namespace Game.Classes
{
    public class FireEntity : ResourceRepairable
    {
        public override void OnInputDown()
        {
            if (IsWorkAvailable())
            {
                GameObject well = GameObject.FindGameObjectWithTag("Well");
                // A well at level 0 blocks work: the well is punched and highlighted, and a hint
                // with only a custom-colored header is shown on the fire instead.
                if (well == null || well.GetComponent<ResourceRepairable>().level > 0)
                {
                    base.OnInputDown();
                }
                else
                {
                    if (well != null)
                    {
                        well.SendMessage("PunchHighlight", SendMessageOptions.DontRequireReceiver);
                        iTween.PunchScale(well, iTween.Hash("amount", Vector3.one * 0.1f));
                    }
                    this.Publish(new ShowHintCmd()
                    {
                        target = GetComponent<IHintable>(),
                        overrideHeader = TR._("hint.default.requirewell"),
                        workerType = GetComponent<ITaskTarget>().GetWorkerType(),
                        showRequire = false,
                        showDescription = false,
                        showProduce = false,
                        showWillProduce = false,
                        click = true,
                        headerColor = new Color(0.7372549f, 0.0431372561f, 0.0431372561f, 1.0f)
                    });
                }
            }
        }
    }
}
