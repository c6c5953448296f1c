/*
 * Replaces each {{key}} in the template with its value, one key after another. Placeholders with
 * no matching key stay in the text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Utils
{
    public static class Template
    {
        public static string _(string template, Dictionary<string, string> values)
        {
            foreach (var _value in values)
            {
                template = template.Replace("{{" + _value.Key + "}}", _value.Value);
            }

            return template;
        }
    }
}
