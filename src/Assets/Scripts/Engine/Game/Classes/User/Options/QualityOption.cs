/*
 * Maps an int quality property in the range 0 to 4 to five keys by shared index, from
 * _OPTION_Q_LOWEST at 0 to _OPTION_Q_ULTRA at 4.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Game.Classes
{
    public class QualityOption : BaseOption
    {
        int[] valuesMap = new[] {0, 1, 2, 3, 4};
        private string[] possibleValues = new[] {"_OPTION_Q_LOWEST", "_OPTION_Q_LOW", "_OPTION_Q_NORMAL", "_OPTION_Q_HIGH", "_OPTION_Q_ULTRA"};
        public QualityOption(string tag, string name) : base(tag, name)
        {
        }

        public override string[] GetPossibleValues()
        {
            return possibleValues;
        }

        public override void SetStringValue(PropertyInfo info, object obj, string value)
        {
            base.SetStringValue(info, obj, value);
            int idx = Array.IndexOf(possibleValues, value);
            // An unknown key falls back to index 0, the lowest quality.
            if (idx < 0)
                idx = 0;
            info.SetValue(obj, valuesMap[idx], null);
        }

        public override string GetCurrentValue(PropertyInfo info, object obj)
        {
            int value = (int)info.GetValue(obj, null);
            int idx = Array.IndexOf(valuesMap, value);
            // A stored value outside 0 to 4, such as 7, is shown as _OPTION_Q_LOWEST rather than
            // failing the lookup.
            if (idx < 0)
                idx = 0;
            return possibleValues[idx];
        }
    }
}
