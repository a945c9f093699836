/*
 * String helpers used around the game: localised lookup with formatting, logging with formatting
 * that never throws, whitespace stripping, condition-list parsing and a hash that stays the same
 * from run to run.
 */
using System;
using RestSharp.Contrib;

public static class ExtString
{
    public static string Translate(this string str, params object[] args) {       
        string value = str;       
        try
        {
            // The text is looked up by its id and then formatted. Newlines become CRLF after
            // formatting, so arguments that contain "\n" are converted too.
            value = MF.Core.GM.LanguageMgr.GameString(str);
            if (args != null && args.Length > 0) value = string.Format(value, args);
            value = value.Replace("\n", "\r\n");            
        }
        catch (Exception ex)
        {
            // If formatting fails, the caller gets the unformatted translation and the error is
            // logged instead of thrown.
            value = MF.Core.GM.LanguageMgr.GameString(str);
            UnityEngine.Debug.LogError("Error Formatting Translated Language String '" + str + "'. Info: " + ex.ToString());
        }
        return value;
    }

    public static void Log(this String str, params object[] args)
    {
        string value = str;
        try
        {
            // A bad format string or too few arguments falls back to logging the raw string, after
            // an extra error line.
            value = string.Format(str, args);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("Error Formatting Log String '" + str + "'. Info: " + ex.ToString());
        }
        UnityEngine.Debug.Log(value);
    }

    public static void LogError(this String str, params object[] args)
    {
        string value = str;
        try
        {
            value = string.Format(str, args);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("Error Formatting Log String '" + str + "'. Info: " + ex.ToString());
        }
        UnityEngine.Debug.LogError(value);
    }

    public static string CleanXmlStr(this string str)
    {
        // Removes every whitespace character, including the spaces between words, so "a b\n c"
        // becomes "abc".
        return System.Text.RegularExpressions.Regex.Replace(str, @"\s+", string.Empty).Replace("\t", string.Empty).Trim();
    }

    public static string[] ParseLuaConditions(this string str)
    {
        // Tabs, CR and LF become '/' separators, alongside any '/' already present, and empty
        // pieces are dropped. "a &gt; 1\n\tb" yields "a &gt; 1" and "b".
        string[] conditionsStr = System.Text.RegularExpressions.Regex.Replace(str, @"\t|\n|\r", "/").Replace("\t", string.Empty).Trim().Split(new char[]{'/'}, StringSplitOptions.RemoveEmptyEntries);
        // HTML decoding turns entities such as "&gt;" back into ">", giving "a > 1".
        for (int i = 0; i < conditionsStr.Length; i++) conditionsStr[i] = HttpUtility.HtmlDecode(conditionsStr[i].Trim());
        return conditionsStr;
    }

    public static string Form(this string str, params object[] args)
    {
        return string.Format(str, args);
    }

    // A hash of the text that is the same in every run (string.GetHashCode is, on Unity's runtime, but not on .NET,
    // where it changes from run to run): world seeds give the same facility and planet each time.
    public static int StableHashCode(this string str)
    {
        unchecked
        {
            // These are the 32-bit FNV-1a offset basis and prime. unchecked lets the multiply wrap
            // instead of throwing. Each UTF-16 char is XORed in whole rather than byte by byte.
            int hash = (int)2166136261;
            foreach (char ch in str)
            {
                hash = (hash ^ ch) * 16777619;
            }
            return hash;
        }
    }
}
