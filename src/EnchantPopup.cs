/*
 * Popup that lists the enchant options for one item and purpose and returns the player's choice.
 * InitUIData sets the info text for the purpose and clears the scroll list. It then adds one
 * EnchantChooseItem row per option from EnchantOptionListPicker, each row's toggle joining this
 * popup's toggle group. Rows report a selection through onSelectEnchantOption. OnConfirm closes
 * the popup and hands the result to the caller's onConfirmEvent.
 */
using fmCommon;
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class EnchantPopup : PopupWindow {

    public class InitData {
        public EnchantPurpose purpose;
        public rdItem item;
    }

    CommonScrollList scrollList;
    ToggleGroup      toggleGroup;
    Text             textInfo;

    /// <summary>
    /// OnConfirm treats eOption.NONE as "nothing chosen". InitUIData does not reset this field, so
    /// a choice from an earlier fill remains.
    /// </summary>
    eOption choosedOpt;
    InitData data;

    protected override void Awake() {
        base.Awake();
        scrollList = this.FindComponentInChild<CommonScrollList>("CommonScrollList");
        toggleGroup = GetComponent<ToggleGroup>();
        textInfo = this.FindComponentInChild<Text>("TextInfo");
    }


    public override void InitUIData(object obj) {
        data = obj as InitData;

        // Purposes other than these three leave textInfo as it was.
        switch (data.purpose) {
            case EnchantPurpose.Remelt:
                textInfo.text = Singleton<LanguageManager>.instance.Get("token410");
                break;
            case EnchantPurpose.MythicCraft:
                textInfo.text = Singleton<LanguageManager>.instance.Get("token438");
                break;
            case EnchantPurpose.MythicAddOpt:
                textInfo.text = Singleton<LanguageManager>.instance.Get("token439");
                break;
        }

        scrollList.Clear();
        var items = Singleton<EnchantOptionListPicker>.instance.GetOptionList(data.item, data.purpose);

        foreach (var it in items) {
            // Mythic crafting shows the option's base range; every other purpose shows the normal
            // option range for the item.
            var range = data.purpose == EnchantPurpose.MythicCraft ? it.GetBaseOptionRange(data.item) : it.GetOptionRange(data.item);
            GameObject go = scrollList.AddItem("Prefabs/EnchantChooseItem", new EnchantChooseItem.InitData() {
                purpose = data.purpose,
                item = data.item,
                opt = it,
                optVal = range
            });
            // Sharing one ToggleGroup lets at most one row be on at a time.
            go.GetComponent<Toggle>().group = toggleGroup;
        }
    }

    public override void OnConfirm() {
        // Confirm with no choice does nothing, and the popup stays open.
        if (choosedOpt == eOption.NONE) {
            return;
        }
        // The popup is closed before the callback runs.
        OnClosed();
        if (parameters.onConfirmEvent != null) {
            // For weapon mythic crafting the callback gets an eElement instead of an eOption.
            // MythicElement_Water becomes WATER, and any non-element option becomes NONE. Callers
            // must expect either type.
            if (data.purpose == EnchantPurpose.MythicCraft && data.item.Parts == eParts.WEAPON) {

                eElement value;
                switch (choosedOpt) {
                    case eOption.MythicElement_Fire:
                        value = eElement.FIRE;
                        break;
                    case eOption.MythicElement_Water:
                        value = eElement.WATER;
                        break;
                    case eOption.MythicElement_Wind:
                        value = eElement.WIND;
                        break;
                    default:
                        value = eElement.NONE;
                        break;
                }
                parameters.onConfirmEvent(value);
            } else {
                parameters.onConfirmEvent(choosedOpt);
            }
        }
    }

    void onSelectEnchantOption(eOption opt) {
        choosedOpt = opt;
    }
}
