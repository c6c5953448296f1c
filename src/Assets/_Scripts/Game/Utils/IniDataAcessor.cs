/*
 * Wraps parsed INI data and reads its values by section and key, falling back to a default.
 * Includes are resolved once, in the constructor: a section's include key copies into it the keys
 * of the named sections that it lacks, and those sections' own includes are followed down to a
 * fixed depth. GetInt and GetFloat parse with the invariant culture and return the default when
 * the key is missing or does not parse.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IniParser.Model;

public class IniDataAcessor
{
    private IniData data;

    public IniDataAcessor(IniData data)
    {
        this.data = data;
        // Because this runs here, later reads already see included keys. Keys added to the data
        // afterwards are not resolved unless ProcessIncludes is called again.
        ProcessIncludes();
    }

    public IniData GetData()
    {
        return data;
    }

    // "include = a, b" gives a section the keys of sections a and b that it does not set itself
    public void ProcessIncludes()
    {
        foreach (var section in data.Sections)
        {
            Include(section.Keys, section.Keys["include"], 0);
        }
    }

    private void Include(KeyDataCollection keys, string include, int depth)
    {
        // The depth cap ends cycles such as a including b and b including a. Levels 0 to 16 are
        // processed, so recursion stops after 17 levels.
        if (include == null || depth > 16) return;
        foreach (var name in include.Split(',').Select(x => x.Trim()))
        {
            var source = data.Sections[name];
            if (source == null) continue;
            // ToList snapshots the keys to copy before any write. A key that is already present
            // wins, so with include = a, b a key found in both a and b takes the value from a.
            foreach (var key in source.Where(x => !keys.ContainsKey(x.KeyName)).ToList())
            {
                keys[key.KeyName] = key.Value;
            }
            Include(keys, source["include"], depth + 1);
        }
    }

    public IEnumerable<string> GetSectionNames()
    {
        return data.Sections.Select(x => x.SectionName);
    }

    public string GetString(string section, string key, string defaultValue = null)
    {
        var keys = data.Sections[section];
        return keys != null && keys[key] != null ? keys[key] : defaultValue;
    }

    public int GetInt(string section, string key, int defaultValue = 0)
    {
        int result;
        return int.TryParse(GetString(section, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }

    public float GetFloat(string section, string key, float defaultValue = 0)
    {
        float result;
        return float.TryParse(GetString(section, key), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }
}
