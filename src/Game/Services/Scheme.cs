/*
 * Provides the two parts that back the achievement rules. Scheme reads the typed event fields of
 * one XML scheme and compiles rule nodes into Rule objects, converting each rule's value text to
 * the type of its field. RuleTimer counts hits toward a target count and keeps a timestamp for
 * each hit. Push reports success and starts over once enough hits have gathered, and Update drops
 * the oldest hit once it is older than the timeout.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Game.Utils;

namespace Game.Services
{
    public class RuleTimer
    {
        /// <summary>
        /// Millisecond timestamps of hits, oldest first; Push appends to the end and Update removes
        /// from the front.
        /// </summary>
        List<long> m_Timestamps = new List<long>();
        long m_Timeout;
        int m_Count;

        public string name;

        public RuleTimer(string name, long timeout, int count)
        {
            m_Timeout = timeout;
            m_Count = count;
            this.name = name;
        }

        public static double FullClockTimeSeconds()
        {
            return FullClockTimeMilliseconds() / 1000d;
        }

        public static long FullClockTimeMilliseconds()
        {
            // Milliseconds since a fixed point in local time, taken from DateTime.Now, so changes
            // to the system clock shift it.
            return (long)(DateTime.Now - new DateTime(2000, 1, 1)).TotalMilliseconds;
        }

        public void Update()
        {
            if (m_Timestamps.Count > 0)
            {
                long curTime = FullClockTimeMilliseconds();
                // Only the oldest timestamp is checked, and at most one is removed per call. With
                // a timeout of 10000, a hit at time t is removed on the first tick after t+10000.
                if (curTime > (m_Timestamps[0] + m_Timeout))
                {
                    m_Timestamps.RemoveAt(0);
                }
            }
        }

        public int GetCount()
        {
            return m_Count;
        }

        public int GetSeconds()
        {
            return (int) (m_Timeout/1000);
        }

        public bool Push()
        {
            m_Timestamps.Add(FullClockTimeMilliseconds());

            // With count 3, the third hit still inside the window returns true and clears the
            // list; a count of 1 or less makes every Push succeed.
            if (m_Timestamps.Count >= m_Count)
            {
                m_Timestamps.Clear();
                return true;
            }

            return false;
        }
    }

    public class Scheme
    {
        Type[] m_Types;
        string[] m_Names;

        /// <summary>
        /// Field names and types are kept in parallel arrays in XML order, and a field's index
        /// becomes its type code in compiled rules.
        /// </summary>
        public Scheme(XmlNode xmlNode)
        {
            var eventNodes = xmlNode.SelectNodes("event");

            m_Types = new Type[eventNodes.Count];
            m_Names = new string[eventNodes.Count];

            for (int i = 0; i < eventNodes.Count; i++)
            {
                string eventKey = eventNodes[i].GetStringAttribute("key", string.Empty);
                string eventType = eventNodes[i].GetStringAttribute("type", string.Empty);

                m_Names[i] = eventKey;

                switch (eventType)
                {
                    case "string[]":
                        m_Types[i] = typeof(string[]);
                        continue;
                    case "string":
                        m_Types[i] = typeof(string);
                        continue;
                    case "int":
                        m_Types[i] = typeof(int);
                        continue;
                    case "int[]":
                        m_Types[i] = typeof(int[]);
                        continue;
                    case "bool":
                        m_Types[i] = typeof(bool);
                        continue;
                    case "bool[]":
                        m_Types[i] = typeof(bool[]);
                        continue;
                }

                // Reached only when no case matched, because each case moves on to the next event,
                // so an unknown type string stops the loading.
                throw new Exception(String.Format("Type {0} not found", eventType));
            }
        }

        public Rule CompileRule(XmlNode node, string ruleName)
        {
            var eventNodes = node.SelectNodes("event");
            int[] typeCodes = new int[eventNodes.Count];
            object[] values = new object[eventNodes.Count];
            bool[] invert = new bool[eventNodes.Count]; ;
            string[] comparisonTypes = new string[eventNodes.Count];

            for (int i = 0; i < eventNodes.Count; i++)
            {
                string eventKey = eventNodes[i].GetStringAttribute("key", string.Empty);
                string eventValue = eventNodes[i].GetStringAttribute("value", string.Empty);
                bool eventInverted = eventNodes[i].GetBoolAttribute("invert", false);
                // Read under the attribute name comparsionType, so the XML must use that spelling.
                string comparisonType = eventNodes[i].GetStringAttribute("comparsionType", string.Empty);

                // A key that the scheme does not declare gives -1, and m_Types[-1] then throws
                // IndexOutOfRangeException.
                int typeIndex = Array.IndexOf(m_Names, eventKey);

                object value;

                // Array fields take a single element value, so for an int[] field, value="5"
                // becomes the int 5. Convert.ChangeType throws FormatException on text that does
                // not parse.
                if (m_Types[typeIndex].IsArray) value = Convert.ChangeType(eventValue, m_Types[typeIndex].GetElementType());
                else value = Convert.ChangeType(eventValue, m_Types[typeIndex]); 

                typeCodes[i] = typeIndex;
                values[i] = value;
                invert[i] = eventInverted;
                comparisonTypes[i] = comparisonType;
            }

            return new Rule(typeCodes, values, invert, comparisonTypes, ruleName);
        }


    }
}
