/*
 * Binds a string property to a language. The choices are the subfolder names under
 * data/translations, the name is stored unchanged, and the option is marked delayed.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Game.Classes
{
    public class LanguageOption : BaseOption
    {
        public LanguageOption(string tag, string name) : base(tag, name)
        {
            this.delayFlag = true;
        }

        public override string[] GetPossibleValues()
        {
            List<string> result = new List<string>();
            // Each directory's last path segment becomes one value. With no subfolders the list is
            // empty, and the order is whatever Directory.GetDirectories returns.
            foreach (string dir in Directory.GetDirectories(PathUtils.GetPath("data/translations")))
            {
                result.Add(System.IO.Path.GetFileName(dir));
            }
            return result.ToArray();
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

        public override void PostApply(PropertyInfo info, object obj)
        {
            // Writes the current value back through the property setter so that any side effects
            // of the setter run again.
            info.SetValue(obj, GetCurrentValue(info, obj), null);
        }
    }
}
