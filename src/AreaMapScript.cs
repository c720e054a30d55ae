/*
 * Puts a flag on the area map for each explore entry of this map. Awake reads the whole explore
 * table, keeps the entries that match mapnum and are not dungeon links, and creates a MapFlag at
 * each entry's stored position.
 */
using System.Collections.Generic;
using fmCommon;
using UnityEngine;
using UnityEngine.UI;
 
public class AreaMapScript : GameBehaviour
{
	/// <summary>
	/// Read in Awake, so its serialized value decides which flags appear.
	/// </summary>
	public int mapnum;
	private Transform imgPanel;

	protected override void Awake() {
		base.Awake();
		imgPanel = FindComponentInChild<Transform> ("ImagePanel");

		Dictionary<int, fmDataExplore> source = Singleton<DataTable>.instance.Table.Find<fmDataExplore> (eFmDataType.DATA_EXPLORE);
		List<fmDataExplore> table = new List<fmDataExplore>();
		foreach (var kv in source) {
			table.Add(kv.Value);
		}
		List<fmDataExplore> findResult = table.FindAll (r => (r.m_nMapCode == mapnum && r.m_nLinkCode<1000));			// 1000이 넘는 것은 던전으로 가는 버튼.

			foreach(fmDataExplore item in findResult)
			{
				GameObject mapFlag = Instantiate(Resources.Load("Prefabs/MapFlag")) as GameObject;
				mapFlag.transform.SetParent(imgPanel);
				// SetParent keeps world scale by default, so the local scale is reset to match the
				// panel.
				mapFlag.transform.localScale = Vector3.one;					
				mapFlag.GetComponent <RectTransform >().anchoredPosition = new Vector2 (item.m_xPos, item.m_yPos);
				mapFlag.SendMessage("InitUIData", item);
			}
	}
}
