/*
 * A flying resource with a string id that reports no additional info. It can be set to ignore
 * alternate input; Awake, LoadConfig and OnTaskFinished only pass through to the base.
 */
using Game.Services;
using UnityEngine;

namespace Game.Classes
{
    public class SpecialResourceEntity : ResourceMapEntityFlying
    {
        public string SpecialResourceId = string.Empty;
        public bool NoCancel = false;

        public override void Awake()
        {
            base.Awake();
        }

        public override void LoadConfig()
        {
            base.LoadConfig();
        }

        public override void OnTaskFinished()
        {
   
            base.OnTaskFinished();
        }

        public override string GetAdditionalInfo()
        {
            return string.Empty;
        }

        public override void OnInputDownAlternate()
        {
            // With NoCancel set, alternate input is swallowed before it reaches the base.
            if (!NoCancel)
            {
                base.OnInputDownAlternate();
            }
        }
    }
}
