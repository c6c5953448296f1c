/*
 * Tests event data against a rule's conditions, kept as parallel arrays: condition i reads
 * data[typeCodes[i]], compares it with values[i] by comparisonTypes[i], and invert[i] turns the
 * test around.
 */
using System;
using System.Collections;

namespace Game.Services
{
    public class Rule
    {
        int[] m_TypeCodes;
        object[] m_Values;
        bool[] m_Invert;
        string[] m_ComparisonTypes;

        public string name;

        public Rule(int[] typeCodes, object[] values, bool[] invert, string[] comparisonTypes, string name)
        {
            m_TypeCodes = typeCodes;
            m_Values = values;
            m_Invert = invert;
            m_ComparisonTypes = comparisonTypes;
            this.name = name;
        }

        // every condition of the rule holds for the event's data (an array value holds when one of its items does)
        public bool CheckEvent(object[] data)
        {
            for (int i = 0; i < m_TypeCodes.Length; i++)
            {
                // A condition fails when its result equals its invert flag, e.g. a false check
                // with invert false, or a true one with invert true.
                if (Check(data[m_TypeCodes[i]], m_Values[i], m_ComparisonTypes[i]) == m_Invert[i])
                    return false;
            }
            return true;
        }

        static bool Check(object actual, object value, string comparisonType)
        {
            var array = actual as Array;
            if (array != null)
            {
                foreach (var item in array)
                {
                    if (Check(item, value, comparisonType)) return true;
                }
                return false;
            }
            // Comparer.Default orders the two values, e.g. actual 3 and value 5 under less gives
            // true; any type other than less or greater tests equality.
            int result = Comparer.Default.Compare(actual, value);
            switch (comparisonType)
            {
                case "less": return result < 0;
                case "greater": return result > 0;
                default: return result == 0;
            }
        }
    }
}
