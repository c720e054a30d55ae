/*
 * One equipment slot icon. InitUIData stores an rdItem and calls SetDirty(true). DirtyUpdate draws
 * a filled slot when Slot > 0: grade frame, item thumbnail, and an ancient or mythic overlay.
 * Otherwise it draws an empty frame with a black silhouette of the part given by slotIdx. A click
 * reports slotIdx upward as OnClickEquipSlot, which HomeMenu handles.
 */
using fmCommon;
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class EquipSlot : GameBehaviour {
    Image imgFrame;
    Image imgThumb;
    Image ancientFrame;

    rdItem item;

    /// <summary>
    /// Used as an eParts value: it picks the empty-slot silhouette and is HomeMenu's dictionary key
    /// for this slot.
    /// </summary>
    public int slotIdx = 1;

    protected override void Awake() {
        base.Awake();
        imgFrame = GetComponent<Image>();
        imgThumb = this.FindComponentInChild<Image>("ItemThumb");
        ancientFrame = this.FindComponentInChild<Image>("ImageAncient");
    }

    public override void InitUIData(object obj) {
        item = obj as rdItem;
        SetDirty(true);
    }

    protected override void DirtyUpdate() {
        if (item.Slot > 0) {
            // (int)Grade - 1 + 1 is just the grade number, padded to two digits; grade 3 gives
            // "ui_slot_item_03".
            imgFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite(string.Format("ui_slot_item_{0:D2}", ((int)item.Grade - 1 + 1)));
            imgThumb.sprite = Singleton<SpriteManager>.instance.GetUISprite(item.GetImageName());
            imgThumb.color = Color.white;
    
            // The overlay shows for any Beyond other than NONE. Only ANCIENT and MYTHIC set a
            // sprite; other values keep the previous sprite.
            ancientFrame.gameObject.SetActive(item.Beyond != eBeyond.NONE);

            switch (item.Beyond) {
                case eBeyond.ANCIENT:
                    ancientFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite("slot_ancient");
                    break;
                case eBeyond.MYTHIC:
                    ancientFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite("slot_mythic");
                    break;
            }

        } else {
            imgFrame.sprite = Singleton<SpriteManager>.instance.GetUISprite("ui_slot_item_01");
            // The sprite name is the part's enum name plus "_1". The black tint turns it into a
            // silhouette.
            imgThumb.sprite = Singleton<SpriteManager>.instance.GetUISprite(((eParts)slotIdx).ToString() + "_1");
            imgThumb.color = Color.black;

            ancientFrame.gameObject.SetActive(false);
        }
    }

    public void OnClickCurrent() {
        SendMessageUpwards("OnClickEquipSlot", slotIdx);
    }

    void ChangeEquip(rdItem chItem) {
        // The Equip flag is cleared on the old item only when its Code is positive. The new item
        // is then marked equipped and redrawn.
        if (item.Code > 0) {
            item.Equip = false;
        }
        item = chItem;
        item.Equip = true;
        SetDirty(true);
    }
}
