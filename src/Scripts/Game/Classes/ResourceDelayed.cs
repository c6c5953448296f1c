/*
 * A repairable that delays its real finish: when the task completes it disables itself, shows
 * floating pre-finish text and scales up over Delay seconds, and the tween callback then runs the
 * base finish.
 */
using Game.Services;
using uFrame.IOC;
using UnityEngine;

namespace Game.Classes
{
    public class ResourceDelayed : ResourceRepairable
    {
        public float Delay;
        public string PreFinishText = string.Empty;
        
        public override void LoadConfig()
        {
            base.LoadConfig();
            // Falls back to repairText when the config has no prefinishtext key.
            PreFinishText = this.config.GetString("prefinishtext", repairText);
        }
        
        public override void OnTaskFinished()
        {
            isEnabled = false;

            var e = new ShowFloatText();
            e.position = GetFXPosition();
            e.text = TR._(PreFinishText);
            this.Publish(e);
            
            iTween.ScaleTo(
                gameObject,
                iTween.Hash("time", Delay, "scale", new Vector3(1.1f,1.1f,1), "easetype", iTween.EaseType.easeInBounce, "oncompletetarget", this.gameObject,
                "oncomplete", "Finish"));
        }

        void Finish()
        {
            base.OnTaskFinished();
        }
    }
}
