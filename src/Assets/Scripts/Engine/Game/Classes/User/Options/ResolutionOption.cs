/*
 * String option for screen resolutions written as WIDTHxHEIGHT. The choices come from the
 * supported modes, the value is stored as given, and the option is marked delayed.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Game.Classes
{
    public class ResolutionOption : BaseOption
    {
        public ResolutionOption(string tag, string name) : base(tag, name)
        {
            this.delayFlag = true;
        }

        public override string[] GetPossibleValues()
        {
            // Only modes at least 1280 wide and 720 high are listed. A size reported at several
            // refresh rates can appear more than once.
            return Screen.resolutions.Where(x => x.width >= 1280 && x.height >= 720).Select(x => x.width + "x" + x.height).ToArray();
        }

        public override void SetStringValue(PropertyInfo info, object obj, string value)
        {
            base.SetStringValue(info, obj, value);
            info.SetValue(obj, value, null);

        }

        public override string GetCurrentValue(PropertyInfo info, object obj)
        {
            return (string)info.GetValue(obj, null);
        }
    }
}
