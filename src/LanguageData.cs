using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class LanguageData
{
    public string Locale = string.Empty;
    public Dictionary<string, string> Datas = new Dictionary<string, string>();

    public LanguageData()
    {
    }

    public string Add(string content)
    {
        return string.Empty;
    }

    public void Clear()
    {
        Datas.Clear();
    }

    public string FindValue(string key)
    {
        string str = string.Empty;
        if (Datas.TryGetValue(key, out str))
        {
            return str;
        }

        return key;
    }

    public string FindKey(string value)
    {
        return value;
    }

    public string ToCSV()
    {
        string result = string.Empty;

        foreach (var pair in Datas)
        {
            // A line break in a text is written as \n, which Get turns back into a line break.
            result += string.Format("{0},{1}\n", pair.Key, pair.Value.Replace("\n", "\\n"));
        }

        return result;
    }

    public void LoadDataFromCSV(string csv)
    {
        string json = "{";

        string[] lines = csv.Split('\n');
        foreach (var line in lines)
        {
            // Split at the first comma only, so a text may hold commas; JsonConvert.ToString quotes
            // and escapes each string.
            string[] items = line.Split(new char[] { ',' }, 2);
            if (items.Length == 2)
            {
                json += string.Format("{0}:{1},", JsonConvert.ToString(items[0].Trim()), JsonConvert.ToString(items[1].Trim()));
            }
        }

        json = json.TrimEnd(',') + "}";
        Datas = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
    }

    public string ToJSON()
    {
        return JsonConvert.SerializeObject(this);
    }
}
