/*
 * Extension methods that translate a key through TranslationsDataBase, where a missing key comes
 * back unchanged. The overload with args then fills placeholders in the translated text.
 */
using System.Collections.Generic;

public static class TR
{
    public static string _(this string key)
    {
        return TranslationsDataBase.GetString(key, true);
    }

    // args fill the text's {{name}} placeholders (Game.Utils.Template)
    public static string _(this string key, Dictionary<string, string> args)
    {
        return Game.Utils.Template._(_(key), args);
    }
}
