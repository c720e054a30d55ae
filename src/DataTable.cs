/*
 * Holds the parsed game data table. Load copies the bundled Binary/fmData resource to fmData.txt
 * under the persistent data path, resets the stored version to 1, then parses that file. A failed
 * load is logged and leaves Table null, which isLoad reports; GetTable needs Table to be non-null.
 */
using UnityEngine;
using System.Collections.Generic;
using fmCommon;
using System.IO;
using System;

public class DataTable : Singleton<DataTable> 
{
	fmCommon.fmDataTable table;
	
	string savedPath = Application.persistentDataPath + "/fmData.txt";
	
	public int Version{
		get{
			return PlayerPrefs.GetInt("TableVersion", 1);
		}
		private set{
			PlayerPrefs.SetInt("TableVersion", value);
			PlayerPrefs.Save();
		}
	}

	public bool isLoad{
		get{
			return table != null;
		}
	}

	public fmDataTable Table{
		get{
			return table;
		}
	}

	public void Load()
	{
		if(isLoad) return;
		try
		{
			Logger.Log ("Load Table...");
			CheckTableFile();
			fmDataTableLoader loader = new fmDataTableLoader();
			table = loader.Load(savedPath);
		}
		catch(Exception e)
		{
			Logger.Log(e);
		}
	}
	
	void CheckTableFile()
	{
		TextAsset asset = Resources.Load ("Binary/fmData") as TextAsset;
		using (FileStream stream = new FileStream(savedPath, FileMode.Create))
		{
			stream.Write(asset.bytes, 0, asset.bytes.Length);
			stream.Flush();
		}
		Version = 1;
	}
	
	public void UpdateTableVersion(int newver, byte[] data)
	{
		if(Version != newver)
		{
			// FileMode.Create truncates any existing file before the new bytes are written.
			using (FileStream stream = new FileStream(savedPath, FileMode.Create))
			{
				stream.Write(data, 0, data.Length);
				stream.Flush();
			}
			Version = newver;
			
			// Parsed again from the new file; Load would keep the table loaded and copy the bundled
			// data over it.
			if(isLoad) table = new fmDataTableLoader().Load(savedPath);
		}
	}
	
	public List<T> GetTable<T>(eFmDataType type) where T : fmData
	{
		Dictionary<int, T> dic = Table.Find<T>(type);
		List<T> list = new List<T>();
		foreach(var pair in dic)
		{
			list.Add(pair.Value);
		}
		return list;
	}
}
