/*
 * Holds the active language's string table, loaded from a JSON text asset under
 * Resources/Language/ that is named after the SystemLanguage value. Setting CurrentLanguage to a
 * different language reloads the table and marks every UIText in the scene dirty so it redraws.
 * Get looks up a key and falls back to the key itself.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

public class LanguageManager : Singleton<LanguageManager>
{
    LanguageData LoadedData = null;
    SystemLanguage currentLanguage;

    readonly string LanguageFilePath = "Language/";
    readonly SystemLanguage defaultLanguage = SystemLanguage.English;

    public LanguageData Data
    {
        get { return LoadedData; }
    }

    public bool isLoaded
    {
        get { return null != LoadedData; }
    }

    public SystemLanguage CurrentLanguage
    {
        get { return currentLanguage; }
        set
        {
            if (currentLanguage != value)
            {
                Load(value);
                BroadcastLanguageChanged();
            }
        }
    }

    private void Load(SystemLanguage lang)
    {
        // Example: SystemLanguage.Korean loads Resources/Language/Korean.
        string path = LanguageFilePath + lang.ToString();

        try
        {
            TextAsset textAsset = Resources.Load<TextAsset>(path);
            LoadedData = JsonConvert.DeserializeObject<LanguageData>(textAsset.text);
            // Set only after a successful parse; a missing asset leaves textAsset null and throws,
            // and the fallback then sets English instead.
            currentLanguage = lang;
        }
        catch (Exception e)
        {
            Logger.Log(e.Message);
            // The default language is not retried when it is the one that failed.
            if (lang != defaultLanguage)
                Load(defaultLanguage);
        }
    }

    void BroadcastLanguageChanged()
    {
        UIText[] findTexts = UnityEngine.Object.FindObjectsOfType<UIText>();
        foreach (var text in findTexts)
        {
            text.SetAllDirty();
        }
    }
    public string Get(string key)
    {
        string result = string.Empty;

        if (isLoaded)
            result = LoadedData.FindValue(key);

        if (string.IsNullOrEmpty(result))
        {
            result = key;
        }
        // Turns each stored backslash followed by n into a real line break.
        return result.Replace("\\n", "\n");
    }
}
