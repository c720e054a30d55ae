/*
 * List entry that shows one monster's image and full name. Awake finds the ImageMon and TextName
 * children, InitUIData stores the monster and marks the entry dirty, and DirtyUpdate then fills
 * both fields.
 */
using ExtensionMethods;
using fmCommon;
using UnityEngine;
using UnityEngine.UI;

//==================================================================
//
// 출격했을 때 나타나는 몬스터 리스트용
//
//==================================================================

public class AppearMonItem : GameBehaviour
{
	private Image imgMon;
	private Text textName;

	private fmDataMonster mon;

	protected override void Awake() {
		base.Awake();

		imgMon = FindComponentInChild <Image >("ImageMon");
		textName  = FindComponentInChild <Text >("TextName");
	}

	public override void InitUIData(object obj) {
		mon = obj as fmDataMonster;
		SetDirty (true);
	}

	protected override void DirtyUpdate() {
		imgMon.sprite = mon.GetImage();
		textName.text = mon.GetFullName();
	}
}
