/*
 * Maps a float volume property on a 0 to 100 scale to eleven labels, "0" to "10", with one label
 * per step of ten.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Game.Classes
{
    public class VolumeOption : BaseOption
    {
        int[] valuesMap = new[] {0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10};
        private string[] possibleValues = new[] {"0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10"};
        public VolumeOption(string tag, string name) : base(tag, name)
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
            if (idx < 0)
                idx = 0;
            // Label "7" has index 7 and stores 70. An unknown label stores 0.
            info.SetValue(obj, valuesMap[idx] * 10, null);
        }

        public override string GetCurrentValue(PropertyInfo info, object obj)
        {
            // Reading divides by 10 and rounds, with halves going to even: 64 shows "6", 65 (6.5)
            // also shows "6", and 150 (15, not in the map) shows "0".
            int volume = Mathf.RoundToInt((float) info.GetValue(obj, null) / 10f);
            int idx = Array.IndexOf(valuesMap, volume);
            if (idx < 0)
                idx = 0;
            return possibleValues[idx];
        }
    }
}
