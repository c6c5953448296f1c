/*
 * Int option for the display index. It offers "0" up to one less than the length of
 * Display.displays and is marked delayed.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Game.Classes
{
    public class DisplayOption : BaseOption
    {
        public DisplayOption(string tag, string name) : base(tag, name)
        {
            this.delayFlag = true;
        }

        public override string[] GetPossibleValues()
        {
            List<string> result = new List<string>();
            for (int i = 0; i < Display.displays.Length; ++i)
            {
                result.Add(i.ToString());
            }
            return result.ToArray();
        }

        public override void SetStringValue(PropertyInfo info, object obj, string value)
        {
            base.SetStringValue(info, obj, value);
            // int.Parse throws FormatException on a non-numeric string. The map-based options fall
            // back to index 0 instead.
            info.SetValue(obj, int.Parse(value), null);

        }

        public override string GetCurrentValue(PropertyInfo info, object obj)
        {
            return ((int)info.GetValue(obj, null)).ToString();
        }

        public override void PostApply(PropertyInfo info, object obj)
        {
            // Re-assigns the current index through the setter by way of a string round trip, so
            // any side effects of the setter run again.
            info.SetValue(obj, int.Parse(GetCurrentValue(info, obj)), null);
        }
    }
}
