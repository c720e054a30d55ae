/*
 * Toggle row for one item option in the remelt view, showing the option's kind and value.
 * InitUIData copies the index and flags, then marks the row dirty. The redraw turns the toggle on
 * for remelted rows past index 0. For locked rows it disables the toggle and, if the row is not
 * remelted, hides the icon and shifts the kind text. Turning the toggle on sends its index upward.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemeltItem : GameBehaviour {
  public class InitData {
    public int idx;
		public bool bRemelt;
		public bool bLock;
		public ItemOptionItem.InitData opt;
	}

  Text szKind;
  Text szValue;
  Image icon;
  Toggle toggle;

  public RemeltItem() {
  }

  int index {get;set;}
  bool isRemelted {get;set;}
	bool isLocked { get; set; }

  InitData data;

	protected override void Awake() {
		base.Awake();
		icon = FindComponentInChild<Image>("Image");
		szKind = FindComponentInChild<Text>("szKind");
		szValue = FindComponentInChild<Text>("szValue");
		toggle = GetComponent<Toggle>();
	}

  public override void InitUIData(object obj) {
    data = obj as InitData;
    index = data.idx;
    isRemelted = data.bRemelt;
		isLocked = data.bLock;
    SetDirty(true);
  }
	
	protected override void DirtyUpdate() {
    szKind.text = data.opt.szKind;
    szValue.text = data.opt.szValue;
    
		// Index 0 is not switched on here, even when remelted.
		if(isRemelted && index > 0) {
      toggle.isOn = true;
    }

		if(isLocked) {
			toggle.enabled = false;
			if(!isRemelted) {
				icon.enabled = false;
				szKind.rectTransform.anchoredPosition = new Vector2(71f, 0f);
			}
		}
  }

  public void OnToggleCurrent(bool check) {
    if(check) {
      // Only switching on sends the index; switching off sends nothing.
      SendMessageUpwards("onSelectRemeltIndex", index);
    }
  }
}
