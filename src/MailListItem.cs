/*
 * Scroll-list row for one mail. InitUIData stores the mail and marks the row dirty. The redraw
 * writes the mail's JSON string form into the text, and GetData returns the same mail.
 */
using UnityEngine;
using fmCommon;
using UnityEngine.UI;
using ExtensionMethods;

public class MailListItem : GameBehaviour, IScrollListItem {
	rdMail mail;

	Text contents;

	public MailListItem() {
	}

	protected override void Awake() {
		base.Awake();
		contents = FindComponentInChild<Text>("TextContents");
	}

	public override void InitUIData(object obj) {
		mail = obj as rdMail;

		SetDirty(true);
	}

	protected override void DirtyUpdate() {
		contents.text = mail.ToJsonString();
	}

	public object GetData() {
		return mail;
	}

	public void SetSelect() {
	}

	public void onSelect() {
	}
}
