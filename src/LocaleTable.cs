/*
 * Holds the localized strings loaded for one language and serves formatted text by key. After a
 * load, DoAfterLoad rebuilds langMap from the loaded rows for the current lang, and GetString
 * reads only from that map.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocaleTable : Table<LocaleTable, LocaleData, string>
{
    public string lang = "ko";
    /// <summary>
    /// Before any load, only this single disconnect message is available.
    /// </summary>
    public Dictionary<string, string> langMap = new Dictionary<string, string>()
    {
        { "error_disconnect", "접속이 끊겼습니다.\n인터넷 상태를 확인해주세요." }
    };

    protected override string GetFetchApi()
    {
        return "getLocaleList";
    }

    protected override void DoAfterLoad()
    {
        // Clearing first drops the built-in entry. A lang other than "ko" or "en" leaves the map
        // empty, so every lookup then fails.
        langMap.Clear();
        if (lang.Equals("ko"))
        {
            for (int i = 0; i < Data.Length; i++)
            {
                // Dictionary.Add throws when two rows share an Index.
                langMap.Add(Data[i].Index, Data[i].ko);
            }
        }
        else if (lang.Equals("en"))
        {
            for (int i = 0; i < Data.Length; i++)
            {
                langMap.Add(Data[i].Index, Data[i].en);
            }
        }
    }

    public static string GetString(string key, params object[] args)
    {
        if (Instance.langMap.TryGetValue(key, out var localeString))
        {
            // Without arguments the raw string is returned, so braces in it are never treated as
            // format placeholders.
            if (args.Length > 0)
            {
                try
                {
                    return string.Format(localeString, args);
                }
                catch (System.FormatException)
                {
                    Debug.LogError($"Locale format error {key}");
                    // A malformed format string or a missing argument logs the key and yields an
                    // empty string instead of throwing.
                    return "";
                }
            }
            return localeString;
        }
        else
        {
            Debug.LogError($"Locale not found {key}");
            return "";
        }
    }
}

[System.Serializable]
public class LocaleData : IndexData<string>
{
    public string ko;
    public string en;
}
