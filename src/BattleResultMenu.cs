/*
 * Shows a battle's outcome. InitUIData takes an InitData, passes it to the child button bar and
 * calls SetDirty(true). DirtyUpdate then rebuilds the screen: it removes the old reward rows, sets
 * the win or lose title, adds a text row for each discovery reward with a positive value, and on a
 * win adds one RewardItem prefab per item. ReturnExplore uses areaCode to pick the menu to go back
 * to. The frame-rate cap is set to 30 while the menu is enabled.
 */
using System.Collections.Generic;
using fmCommon;
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class BattleResultMenu : AnimationMenuBase {
    Text       textResult;
    Transform  rewardContainer;  // 아이템 리스트
    Transform  rewardTextContainer;
    Text       obtainText;
    Text       failText;
    BattleResultButtons buttons;
    /// <summary>
    /// Set only by InitUIData. DirtyUpdate and ReturnExplore read it without a null check, so
    /// InitUIData must have run with an InitData; the as-cast leaves null for any other object.
    /// </summary>
    InitData   data;

    /// <summary>
    /// kind is not read in this class; the whole object is passed to the button bar.
    /// </summary>
    public class InitData {
        public eBattleKind      kind;
        public eBattleResult    result;
        public int              areaCode;
        public int              place; // 현재 스테이지
        public List<rdItem>     items;
        public fmDiscoveryRs    rewards;
    }

    protected override void Awake() {
        base.Awake();
        textResult          = this.FindComponentInChild<Text>("TextBattleResult");
        rewardTextContainer = this.FindComponentInChild<Transform>("ObtainReward");
        rewardContainer     = this.FindComponentInChild<Transform>("ObtainRewardItem");
        obtainText          = this.FindComponentInChild<Text>("ObtainText");
        failText            = this.FindComponentInChild<Text>("FailText");
        buttons             = this.FindComponentInChild<BattleResultButtons>("ExtendButtons");
    }

    protected override void OnEnable() {
        base.OnEnable();
        // Sets the application-wide frame-rate cap each time the menu is enabled; nothing here
        // restores the previous value.
        Application.targetFrameRate = 30;
    }

    public override void InitUIData(object obj) {
        data = obj as InitData;
        buttons.InitUIData(data);
        SetDirty(true);
    }


    protected override void DirtyUpdate() {
        // The old rows are destroyed first so that a second redraw does not stack rows. Unity's
        // Destroy takes effect at the end of the frame, so the old children still exist during
        // this call.
        foreach(Transform child in rewardTextContainer) {
            Destroy(child.gameObject);
        }

        foreach(Transform child in rewardContainer) {
            Destroy(child.gameObject);
        }

        // Only eBattleResult.WIN gets the victory key; every other result gets the loss key.
        textResult.text = Singleton<LanguageManager>.instance.Get( data.result == eBattleResult.WIN ? "token243" : "token242" );

        
        // rewards may be null, and then no text rows are added. Entries with a value of zero or
        // less are skipped, so a 0 gold reward shows no row.
        if(data.rewards != null) {
            foreach(var item in data.rewards.ToInitDataList()) {
                if(item.value > 0) {
                    AddRewardText(item);
                }
            }
        }

        if(data.result == eBattleResult.WIN) {
            obtainText.text = Singleton<LanguageManager>.instance.Get("token111");
            failText.text = string.Empty;

            // On a win, items must be non-null. Each item gets its own prefab under
            // rewardContainer. The local scale is reset to one because SetParent keeps the world
            // transform by default.
            foreach(var item in data.items) {
                GameObject instance = Instantiate(Resources.Load("Prefabs/RewardItem")) as GameObject;
                instance.transform.SetParent(rewardContainer);
                instance.transform.localScale = Vector3.one;
                instance.SendMessage("InitUIData", item);
            }

            data.items.SetItemBroadcast();
        } else {
            // On a loss, the fail text is five localized strings joined in order, failtxt1 through
            // failtxt5, with nothing added between them.
            obtainText.text = Singleton<LanguageManager>.instance.Get("token423");
            failText.text = Singleton<LanguageManager>.instance.Get("failtxt1");
            failText.text += Singleton<LanguageManager>.instance.Get("failtxt2");
            failText.text += Singleton<LanguageManager>.instance.Get("failtxt3");
            failText.text += Singleton<LanguageManager>.instance.Get("failtxt4");
            failText.text += Singleton<LanguageManager>.instance.Get("failtxt5");
        }
    }

    void AddRewardText(ObtainRewardTextItem.InitData reward) {
        GameObject go = this.LoadPrefab("Prefabs/ObtainRewardTextItem", rewardTextContainer);
        go.SendMessage("InitUIData", reward);
    }

    /// <summary>
    /// An areaCode of -1 returns to the maze and -2 to the dragon lair. Any other value, including
    /// real area codes, returns to the area selection menu.
    /// </summary>
    public void ReturnExplore()
    {
        switch (data.areaCode)
        {
            case -1:
                Singleton<Global>.instance.BackToMenu("MazeMenu");
                break;
            case -2:
                Singleton<Global>.instance.BackToMenu("DragonLairMenu");
                break;
            default:
                Singleton<Global>.instance.BackToMenu("ExploreChooseAreaMenu");
                break;
        }
   
    }
}
