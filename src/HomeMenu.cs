/*
 * Home screen. It shows the lord's attack, defense and HP, the equipped items in the EquipSlot
 * children keyed by slotIdx, and an alert when stat points are unspent. Menu buttons are routed
 * here: maze and dragon lair are gated by lord level and show a message popup when it is too low,
 * options opens the settings popup, and every other name goes to StaticBottomMenu. Clicking a slot
 * opens a preview of the item equipped in that part.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using fmCommon;
using fmCommon.Battle;
using ExtensionMethods;

public class HomeMenu : AnimationMenuBase {
    Text textAtk;           // 공격력
    Text textDef;           // 방어력
    Text textHp;            // Hp

    Text textTip;

    /// <summary>
    /// If two slots share a slotIdx, the later child found replaces the earlier one.
    /// </summary>
    Dictionary<int, EquipSlot> dicEquipSlot = new Dictionary<int, EquipSlot>();

    GameObject statAlert;

    int SelectedEquipSlotIdx {
        get; set;
    }

    protected override void Awake() {
        base.Awake();
        textAtk = this.FindComponentInChild<Text>("TextValueAtk");
        textDef = this.FindComponentInChild<Text>("TextValueDef");
        textHp = this.FindComponentInChild<Text>("TextValueHp");

        textTip = this.FindComponentInChild<Text>("TipText");
        statAlert = FindComponentInChild("TextStatAlert");
        dicEquipSlot.Clear();

        foreach (var it in GetComponentsInChildren<EquipSlot>()) {
            dicEquipSlot[it.slotIdx] = it;
            it.InitUIData(new rdItem());
        }

        // Flips the full-screen transition and deactivates it in the callback, once per Awake.
        Immortal<TransitionManager>.instance.FlipFullTransition(() => {
            Immortal<TransitionManager>.instance.InActiveTransition();
        });
    }

    protected override void OnEnable() {
        base.OnEnable();

        fmAbility ability = Singleton<Global>.instance.LordAbility;
        // DP_DPS is the value shown as attack.
        textAtk.text = ability.DP_DPS.ToString();
        textDef.text = ability.DP_DEF.ToString();
        textHp.text = ability.DP_HP.ToString();

        // Each slot is first reset with an empty rdItem.
        var equipList = Singleton<Global>.instance.ItemList.FindAll(r => r.Equip);

        // Every slot is emptied first, so a part with nothing equipped no longer shows its old item.
        foreach (var slot in dicEquipSlot.Values) {
            slot.InitUIData(new rdItem());
        }

        foreach (var item in equipList) {
            // The key is the part from the item's table row. An equipped part with no matching
            // slot makes the dictionary indexer throw KeyNotFoundException.
            var part = (int)item.GetTable<fmDataItem>().m_eParts;

            dicEquipSlot[part].SendMessage("InitUIData", item);
        }

        // The alert shows only when unspent points are above zero.
        if (Singleton<Global>.instance.LordStat.Point > 0) {
            statAlert.SetActive(true);
        } else {
            statAlert.SetActive(false);
        }
    }

    public void onClickMenuButton(string changeTo) {
        // The maze, dragon lair and option names are handled here; every other name is passed to
        // the bottom menu unchanged.
        if (changeTo.Equals("MazeMenu")) {
            EnterMaze();
            return;
        } else if (changeTo.Equals("DragonLairMenu")) {
            EnterDragonLair();
            return;
        }

        if (changeTo.Equals("OptionMenu")) {
            Immortal<PopupManager>.instance.Open("Prefabs/SettingPopup", PopupManager.EmptyParam);
            return;
        }

        StaticBottomMenu.instance.ChangeMenu(changeTo);
    }

    void EnterMaze() {
        if (Singleton<Global>.instance.LordLevel < Singleton<Global>.instance.GameConst.MazeEnterLv) {
            PopupManager.PopupWindowParams pp = PopupManager.EmptyParam;
            pp.contents = string.Format(Singleton<LanguageManager>.instance.Get("eErrorCode." + eErrorCode.MAZE_LEVEL_NOT_ENOUGH.ToString()), Singleton<Global>.instance.GameConst.MazeEnterLv);
            Immortal<PopupManager>.instance.Open("Prefabs/MessagePopup", pp);
            return;
        }

        Singleton<Global>.instance.ChangeMenu("MazeMenu");
    }

    void EnterDragonLair() {
        if (Singleton<Global>.instance.LordLevel < Singleton<Global>.instance.GameConst.DTombEnterLv) {
            PopupManager.PopupWindowParams pp = PopupManager.EmptyParam;
            // Both gates use the MAZE_LEVEL_NOT_ENOUGH message, formatted here with the dragon
            // lair's required level.
            pp.contents = string.Format(Singleton<LanguageManager>.instance.Get("eErrorCode." + eErrorCode.MAZE_LEVEL_NOT_ENOUGH.ToString()), Singleton<Global>.instance.GameConst.DTombEnterLv);
            Immortal<PopupManager>.instance.Open("Prefabs/MessagePopup", pp);
            return;
        }

        Singleton<Global>.instance.ChangeMenu("DragonLairMenu");
    }

    public void OnClickEquipSlot(int idx) {
        var selPart = (eParts)idx;
        // Takes the first equipped item whose Parts matches the slot; if none is found, nothing
        // opens.
        var equipedItem = Singleton<Global>.instance.ItemList.Find(r => r.Parts == selPart && r.Equip);

        if (equipedItem != null) {
            Immortal<PopupManager>.instance.Open("Prefabs/ItemPreviewPopup", equipedItem);
        }
    }


}
