/*
 * Raid popup list entry for one monster, filled the same way as the plain entry but with three
 * text lines for level, full name and element.
 */
using System;
using ExtensionMethods;
using fmCommon;
using UnityEngine;
using UnityEngine.UI;

//==================================================================
//
// 레이드 팝업에서 나타나는 몬스터 리스트용
//
//==================================================================

public class AppearMonItemEx : GameBehaviour
{
	private Image imgMon;
	private Text textInfo;

	private fmDataMonster mon;

	protected override void Awake() {
		base.Awake();

		imgMon = FindComponentInChild <Image >("ImageMon");
		textInfo  = FindComponentInChild <Text >("TextInfo");
	}

	public override void InitUIData(object obj) {
		mon = obj as fmDataMonster;
		SetDirty (true);
	}

	protected override void DirtyUpdate() {
		imgMon.sprite = mon.GetImage();
		// Sizes the image to the sprite's own pixel size instead of the prefab's rect.
		imgMon.SetNativeSize();
		// A level 12 monster shows "Lv.12" on the first line, its full name on the second and its
		// element on the third.
		textInfo.text = String.Format("Lv.{0}\n{1}\n{2}", 
		                              mon.m_nLv, 
		                              mon.GetFullName(), 
		                              mon.m_eElement.ToUIString());
	}
}
