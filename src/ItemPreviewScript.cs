/*
 * Popup that shows one item: its name, thumbnail, grade frame, beyond-tier frame, weapon element
 * and option lines. Awake caches child components by name, InitUIData stores the item and sets the
 * dirty flag, and DirtyUpdate rebuilds the whole view from the item after clearing the option
 * lines left from the previous one.
 */
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class ItemPreviewScript : PopupWindow
{
    Text szItemName;
    Image selItemThumb;
    Image selItemFrame;
    Image ancientFrame;
    Image imgElement;
    Transform baseOptContainer;
    CommonScrollList addOptContainer;

    fmCommon.rdItem item;

    protected override void Awake()
    {
        base.Awake();
        szItemName = this.FindComponentInChild<Text>("TextItemName");
        selItemThumb = this.FindComponentInChild<Image>("ItemThumb");
        selItemFrame = this.FindComponentInChild<Image>("ImageBG");
        ancientFrame = this.FindComponentInChild<Image>("ImageAncient");
        imgElement = this.FindComponentInChild<Image>("ImageElement");
        baseOptContainer = this.FindComponentInChild<Transform>("BaseOptContainer");
        addOptContainer = this.FindComponentInChild<CommonScrollList>("AddOptContainer");
    }

    public override void InitUIData(object obj)
    {
        item = obj as fmCommon.rdItem;
        SetDirty(true);
    }

    protected override void DirtyUpdate()
    {
        foreach (Transform t in baseOptContainer)
        {
            // Destroy is deferred to the end of the frame, so the old rows are still children
            // while the new ones are added.
            Destroy(t.gameObject);
        }

        addOptContainer.Clear();

        szItemName.text = item.GetNameString();

        imgElement.enabled = false;
        // Only weapons show the element icon, and they append the element's name on a second line
        // of the title.
        if (item.Parts == fmCommon.eParts.WEAPON)
        {
            imgElement.enabled = true;
            imgElement.sprite = item.GetElement().GetIcon();
            szItemName.text += string.Format("\n{0}", item.GetElement().ToUIString());
        }

        var datas = item.ToBaseOptUIString();
        foreach (var data in datas)
        {
            AddOptionString(baseOptContainer, data);
        }

        datas = item.ToAddOptUIString();
        foreach (var data in datas)
        {
            AddOptionString(data);
        }

        selItemThumb.sprite = SpriteManager.instance.GetUISprite(item.GetImageName());
        selItemThumb.color = Color.white;
        // The frame sprite is named by grade padded to two digits, e.g. grade 3 gives
        // ui_slot_item_03.
        selItemFrame.sprite = SpriteManager.instance.GetUISprite(string.Format("ui_slot_item_{0:D2}", (int)item.Grade));

        ancientFrame.gameObject.SetActive(item.Beyond != fmCommon.eBeyond.NONE);

        // Any non-NONE tier other than ANCIENT or MYTHIC shows the frame with whatever sprite it
        // last held.
        switch (item.Beyond)
        {
            case fmCommon.eBeyond.ANCIENT:
                ancientFrame.sprite = SpriteManager.instance.GetUISprite("slot_ancient");
                break;
            case fmCommon.eBeyond.MYTHIC:
                ancientFrame.sprite = SpriteManager.instance.GetUISprite("slot_mythic");
                break;
        }
    }

    protected void AddOptionString(Transform container, ItemOptionItem.InitData data)
    {
        GameObject obj = this.LoadPrefab("Prefabs/ItemOptionItem", null);
        // SetParent keeps world scale by default, so the local scale is reset to one; SendMessage
        // then calls InitUIData on the new object's components.
        obj.transform.SetParent(container);
        obj.transform.localScale = Vector3.one;
        obj.SendMessage("InitUIData", data);
    }

    protected void AddOptionString(ItemOptionItem.InitData data)
    {
        addOptContainer.AddItem("Prefabs/ItemOptionItem", data);
    }
}
