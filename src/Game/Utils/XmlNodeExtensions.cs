/*
 * Reads XML attributes with fallbacks: a missing attribute or attribute collection gives the
 * default, and so does a bool attribute that bool.TryParse rejects.
 */
using System.Xml;

namespace Game.Utils
{
    public static class XmlNodeExtensions
    {
        public static string GetStringAttribute(this XmlNode node, string name, string defaultValue)
        {
            var attribute = node.Attributes != null ? node.Attributes[name] : null;
            return attribute != null ? attribute.Value : defaultValue;
        }

        public static bool GetBoolAttribute(this XmlNode node, string name, bool defaultValue)
        {
            bool result;
            return bool.TryParse(node.GetStringAttribute(name, null), out result) ? result : defaultValue;
        }
    }
}
