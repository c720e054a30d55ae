/*
 * Tracks which places in each dungeon are cleared, keyed by dungeon code then place, and persists
 * them in PlayerPrefs as text. Load rebuilds the map with every InDungeon place from the data
 * table set to false, then overlays the saved flags, so DataTable must be loaded first. Every
 * change is saved at once.
 */
using UnityEngine;
using System.Collections.Generic;
using fmCommon;

public class DungeonClearData : Singleton<DungeonClearData>
{
    Dictionary<int, Dictionary<int, bool>> _data = new Dictionary<int, Dictionary<int, bool>>();

    public void Load()
    {
        var serialized = PlayerPrefs.GetString("DungeonClear", string.Empty);
        Deserialize(serialized);
    }
    public void Save()
    {
        PlayerPrefs.SetString("DungeonClear", Serialize());
        PlayerPrefs.Save();
    }

    public void SetClear(int dungeoncode, int place, bool clear)
    {
        // The outer lookup throws KeyNotFoundException for an unknown dungeon code; an unknown
        // place is simply added.
        _data[dungeoncode][place] = clear;
        Save();
    }

    public bool isClear(int dungeoncode, int place)
    {
        return _data[dungeoncode][place];
    }

    public void Reset(int dungeoncode)
    {
        // Keys are copied first because assigning through the indexer while enumerating the same
        // dictionary's keys can invalidate the enumerator.
        List<int> list = new List<int>(_data[dungeoncode].Keys);
        foreach (var key in list)
            _data[dungeoncode][key] = false;
        Save();
    }

    public Dictionary<int, bool> GetClearData(int dungeoncode)
    {
        return _data[dungeoncode];
    }
    public bool isReachableForge(int dungeoncode)
    {
        if(dungeoncode < 1003)
            return false;

        var places = new List<KeyValuePair<int, bool>>(_data[dungeoncode]);
        // Takes the highest place below 20 and returns its flag: with places 1 to 10 and 20, place
        // 10 decides. With no place below 20, places[0] throws.
        places = places.FindAll(r => r.Key < 20);
        places.Sort((first, next) =>
        {
            return next.Key.CompareTo(first.Key);
        });
        return places[0].Value;
    }

    #region Implement
    string Serialize()
    {
        string serialized = string.Empty;
        foreach (var dungeondata in _data)
        {
            serialized += string.Format("{0},", dungeondata.Key);
            foreach (var item in dungeondata.Value)
            {
                // The format is code,place,flag,... per dungeon, with dungeons joined by | and
                // flags written as 1 or 0, for example 1001,1,1,2,0|1002,1,0.
                serialized += string.Format("{0},{1},", item.Key, item.Value ? 1 : 0);
            }

            serialized = serialized.Remove(serialized.Length - 1) + "|";
        }
        serialized = serialized.Remove(serialized.Length - 1);
        return serialized;
    }

    void Deserialize(string data)
    {
        _data.Clear();
        Initialize();

        if (string.IsNullOrEmpty(data))
            return;

        var dungeonEntries = data.Split('|');

        foreach (var item in dungeonEntries)
        {
            var row = item.Split(',');
            if (row.Length == 0)
                continue;

            int dungeoncode = int.Parse(row[0]);

            for (int i = 1; i < row.Length; i += 2)
            {
                // Place and flag pairs start at index 1; a saved dungeon code absent from the
                // table throws KeyNotFoundException.
                int place = int.Parse(row[i]);
                bool clear = int.Parse(row[i + 1]) == 1 ? true : false;
                _data[dungeoncode][place] = clear;
            }
        }
    }

    void Initialize()
    {
        var data = DataTable.instance.Table.Find<fmDataInDun>(eFmDataType.InDungeon);
        foreach (var dungeondata in data)
        {
            if (!_data.ContainsKey(dungeondata.Value.m_nInDunCode))
                _data.Add(dungeondata.Value.m_nInDunCode, new Dictionary<int, bool>());

            // Add throws if the table lists the same place twice for one dungeon.
            _data[dungeondata.Value.m_nInDunCode].Add(dungeondata.Value.m_nPlace, false);
        }
    }
    #endregion
}
