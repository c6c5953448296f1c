/*
 * A bool option whose only difference is setting the delay flag.
 */
using UnityEngine;

namespace Game.Classes
{
    public class FullscreenOption : BoolOption
    {
        public FullscreenOption(string tag, string name) : base(tag, name)
        {
            delayFlag = true;
        }
    }
}
