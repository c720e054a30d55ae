/*
 * Displays one option row as a kind label and a value label taken from InitData; DirtyUpdate
 * applies the text after InitUIData marks the row dirty.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemOptionItem : GameBehaviour {
	
	public class InitData
	{
		/// <summary>
		/// Defaults are comparable on and remelt off; this class reads neither flag.
		/// </summary>
		public InitData()
		{
			isCompareable = true;
			isRemelt = false;
		}

		public bool isCompareable;
		public bool isRemelt;
		
		public string szKind;
		public string szValue;
	}

	Text textKind, textValue;

	InitData data;
	
	protected override void Awake ()
	{
		base.Awake ();

		textKind = FindComponentInChild<Text> ("TextKind");
		textValue = FindComponentInChild<Text> ("TextValue");
	}
	
	public override void InitUIData (object obj)
	{
		data = obj as InitData;
		SetDirty(true);
	}
	
	protected override void DirtyUpdate ()
	{
		textKind.text = data.szKind;
		textValue.text = data.szValue;
	}
}
