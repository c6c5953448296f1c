/*
 * Maps a bool property to the keys _OPTION_ON and _OPTION_OFF by shared index: position 0 means
 * true in both arrays and position 1 means false.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Game.Classes
{
    public class BoolOption : BaseOption
    {
        bool[] valuesMap = new[] {true, false};
        private string[] possibleValues = new [] {"_OPTION_ON", "_OPTION_OFF"};
        public BoolOption(string tag, string name) : base(tag, name)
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
            // An unrecognised string falls back to index 0, so any unknown value sets the property
            // to true.
            if (idx < 0)
                idx = 0;
            info.SetValue(obj, valuesMap[idx], null);
        }

        public override string GetCurrentValue(PropertyInfo info, object obj)
        {
            bool value = (bool) info.GetValue(obj, null);
            // Reading is the reverse mapping: false gives _OPTION_OFF and true gives _OPTION_ON.
            return !value ? possibleValues[1] : possibleValues[0];
        }
    }
}
