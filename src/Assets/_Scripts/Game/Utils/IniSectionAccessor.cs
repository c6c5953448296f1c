/*
 * Binds an IniDataAcessor to one section and adds typed reads on top of it: booleans, lists built
 * from a comma string plus numbered keys, and resource lists. Set writes into the same shared data
 * that the table reads.
 */
using System;
using System.Globalization;
using System.Linq;
using Game;

public class IniSectionAccessor
{
    private IniDataAcessor table;
    private string section;

    public IniSectionAccessor(IniDataAcessor table, string section)
    {
        this.table = table;
        this.section = section;
    }

    public string GetString(string key, string defaultValue = null)
    {
        return table.GetString(section, key, defaultValue);
    }

    public int GetInt(string key, int defaultValue = 0)
    {
        return table.GetInt(section, key, defaultValue);
    }

    public float GetFloat(string key, float defaultValue = 0)
    {
        return table.GetFloat(section, key, defaultValue);
    }

    public bool GetBool(string key, bool defaultValue = false)
    {
        var value = GetString(key);
        // Only "1" or "true" in any letter case counts as true. Any other value that is present,
        // such as "yes" or "0", gives false rather than the default.
        return value == null ? defaultValue : value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
    }

    // "key = a, b, c" and/or "key_0 = a", "key_1 = b", ...
    public string[] GetStringArray(string key)
    {
        // For key = "a, , b" with key_0 = c and key_1 = d, the result is a, b, c, d. Empty pieces
        // of the comma string are dropped. The numbered keys stop at the first gap, so key_2 is
        // never read when key_1 is missing, and numbered values are neither trimmed nor filtered.
        var result = GetString(key, string.Empty).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        for (int i = 0; GetString(key + "_" + i) != null; i++)
        {
            result.Add(GetString(key + "_" + i));
        }
        return result.ToArray();
    }

    // "WOOD:5, STONE" = 5 wood and 1 stone
    public Resource[] GetResources(string key)
    {
        // Type names match Resource.eType ignoring case. An unknown name or a count that is not an
        // integer throws instead of falling back.
        return GetStringArray(key).Select(x => x.Split(':')).Select(x => new Resource(
            (Resource.eType)Enum.Parse(typeof(Resource.eType), x[0].Trim(), true),
            x.Length > 1 ? int.Parse(x[1].Trim(), CultureInfo.InvariantCulture) : 1)).ToArray();
    }

    public void Set(string key, string value)
    {
        // Makes sure the section exists before the key is written into it.
        table.GetData().Sections.AddSection(section);
        table.GetData()[section][key] = value;
    }
}
