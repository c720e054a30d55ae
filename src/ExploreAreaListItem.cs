/*
 * Scroll-list row for one explore region. InitUIData takes an fmDataExplore, checks whether the
 * region is open and loads its saved round from Global.RegionBattleRound. DirtyUpdate shows the
 * description and round for an open region, and hides the enter button and counter for a locked
 * one. Plus and minus cycle the round within 1 to MAX_ROUND. Enter writes the round back to the
 * dictionary before sending onEnterArea. SetSelect turns the row's toggle on at the next redraw.
 */
using UnityEngine;
using UnityEngine.UI;
using EM.MISC;
using fmCommon;
using ExtensionMethods;


public class ExploreAreaListItem : GameBehaviour, IScrollListItem {

    bool isOpen {
        get; set;
    }

    fmDataExplore regionInfo;
    Text szDesc;
    Text szRound;
    /// <summary>
    /// Loaded only for open regions; a locked row keeps its earlier value, but the counter is
    /// hidden.
    /// </summary>
    int round;

    const int MAX_ROUND = 10;
    GameObject enterBtn;
    GameObject countPanel;

    protected override void Awake() {
        base.Awake();
        szRound = this.FindComponentInChild<Text>("TextRound");
        szDesc = this.FindComponentInChild<Text>("TextDesc");
        enterBtn = FindComponentInChild("Button");
        countPanel = FindComponentInChild("CountPanel");
    }

    public override void InitUIData(object obj) {
        regionInfo = obj as fmDataExplore;
        isOpen = Singleton<Global>.instance.isMapOpened(regionInfo.Code);
        
        if (isOpen) {
            // TryGetValue writes 0 on a miss, so round 1 is set after it for a missing entry.
            if (!Singleton<Global>.instance.RegionBattleRound.TryGetValue(regionInfo.Code, out round))
                round = 1;
        }
        SetDirty(true);
    }

    protected override void DirtyUpdate() {
        if (isOpen) {
            szDesc.text = regionInfo.ToJsonString();
            szRound.text = round.ToString();
        } else {
            szDesc.text = "Unknown Area";
        }

        enterBtn.SetActive(isOpen);
        countPanel.SetActive(isOpen);
		// Applies a selection requested by SetSelect after this redraw.
		onSelect();
    }

    public void onClickEnter() {
        // Stores the chosen round so the next InitUIData for this region starts from it.
        Singleton<Global>.instance.RegionBattleRound[regionInfo.Code] = round;
        SendMessageUpwards("onEnterArea", regionInfo);
    }

    public void OnClickMinus() {
        --round;
        // Wraps downward: minus at 1 gives MAX_ROUND, 10.
        if (round <= 0) {
            round = MAX_ROUND;
        }
        SetDirty(true);
    }

    public void OnClickPlus() {
        ++round;
        // Wraps upward: plus at 10 gives 1.
        if (round > MAX_ROUND) {
            round = 1;
        }
        SetDirty(true);
    }

    public object GetData() {
        // This row returns no data to the scroll list.
        return null;
    }

    bool selectTrigger {
        get; set;
    }

    public void SetSelect() {
        selectTrigger = true;
        SetDirty(true);
    }

    public void onSelect() {
        if (selectTrigger) {
            Toggle toggle = GetComponent<Toggle>();
            // Without a Toggle, the pending selection is kept and retried on the next redraw.
            if (toggle != null) {
                toggle.isOn = true;
                selectTrigger = false;
            }
        }
    }
}
