/*
 * Loads every .ini file in the current language's folder into one key-to-text table, once, on the
 * first lookup, and answers all lookups from that table. The language is read once from the
 * profile settings and cached, with "en" as the default. Files are read in name order, so a key
 * repeated in a later file replaces the earlier text. Global keys and the keys of every section
 * share one namespace.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IniParser;
using UnityEngine;

// texts: data/translations/<lang>/*.ini, lines "key = text" ("\n" breaks a line); <lang>: Profile/settings.ini [Settings] Language
public static class TranslationsDataBase
{
    private static Dictionary<string, string> texts;
    private static string currentLang;

    public static void InitTranslations()
    {
        if (texts != null) return;
        texts = new Dictionary<string, string>();
        var dir = PathUtils.GetPath("data/translations/" + GetCurrentLang());
        // When the folder is missing the table stays empty but is already set, so loading is not
        // retried and every lookup falls back.
        if (!Directory.Exists(dir)) return;
        foreach (var file in Directory.GetFiles(dir, "*.ini").OrderBy(x => x))
        {
            var data = new FileIniDataParser().ReadFile(file, Encoding.UTF8);
            foreach (var key in data.Global.Concat(data.Sections.SelectMany(x => x.Keys)))
            {
                texts[key.KeyName] = key.Value.Replace("\\n", "\n");
            }
        }
    }

    public static string GetString(string key, bool keyIfMissing = true)
    {
        InitTranslations();
        string text;
        // A null key or a missing text returns key itself, which is null for a null key. With
        // keyIfMissing false it returns an empty string instead.
        return key != null && texts.TryGetValue(key, out text) ? text : keyIfMissing ? key : string.Empty;
    }

    public static string GetCurrentLang()
    {
        if (currentLang == null)
        {
            currentLang = File.Exists("Profile/settings.ini") ? new IniDataAcessor(new FileIniDataParser().ReadFile("Profile/settings.ini")).GetString("Settings", "Language", "en") : "en";
        }
        return currentLang;
    }

    public static SystemLanguage GetSystemLang()
    {
        switch (GetCurrentLang())
        {
            case "ru": return SystemLanguage.Russian;
            case "de": return SystemLanguage.German;
            // Any other code, for example "fr", maps to English.
            default: return SystemLanguage.English;
        }
    }
}
