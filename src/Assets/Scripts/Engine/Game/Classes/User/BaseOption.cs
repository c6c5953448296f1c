/*
 * Attribute put on option properties that carries a category tag and a display name. Its virtual
 * methods take the PropertyInfo and the target object and define how a property's value is listed,
 * read as a string, written from a string and re-applied. The base versions list no values, ignore
 * writes and read through ToString. Subclasses set delayFlag, which GetDelayFlag exposes.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Game.Classes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class BaseOption : System.Attribute
    {
        private string name;
        private string tag;
        protected bool delayFlag;

        public BaseOption(string tag, string name)
        {
            this.tag = tag;
            this.name = name;
        }

        public bool GetDelayFlag()
        {
            return delayFlag;
        }

        public string GetTag()
        {
            return tag;
        }

        public string GetName()
        {
            return name;
        }

        public virtual string[] GetPossibleValues()
        {
            return new string[] { };
        }

        public virtual void SetStringValue(PropertyInfo info, object obj, string value)
        {
            //empty
        }

        public virtual string GetCurrentValue(PropertyInfo info, object obj)
        {
            // A null property value makes the ToString call throw NullReferenceException.
            return info.GetValue(obj, null).ToString();
        }

        public virtual void PostApply(PropertyInfo info, object obj)
        {
            //do nothing   
        }
    }
}
