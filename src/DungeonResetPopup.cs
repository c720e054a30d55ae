/*
 * Dungeon reset popup: InitUIData works out the gold and ruby costs for the dungeon code.
 * DirtyUpdate then shows either a free button, or the gold button with cost labels plus a ruby
 * button when the ruby cost is positive. Pressing a button sends the refresh type and the
 * double-round toggle to the confirm callback, then closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using fmCommon;

public class DungeonResetPopup : PopupWindow
{
    public class InitData
    {
        public int dunCode;
        public bool isFree;
    }

    public class ResultData
    {
        public string refreshType;
        public bool doubleRound;
    }

    private GameObject btnGoldRefresh;
    private GameObject btnFreeRefresh;
    private GameObject btnRubyRefresh;
    private ObtainRewardTextItem goldCost;
    private ObtainRewardTextItem rubyCost;
    private Toggle toggleDblRound;

    private InitData data;

    private ResultData rData = null;

    private int nGoldCost
    {
        get;
        set;
    }

    private int nRubyCost
    {
        get;
        set;
    }

    protected override void Awake()
    {
        base.Awake();
        btnGoldRefresh = FindComponentInChild("ButtonConfirmGold");
        btnFreeRefresh = FindComponentInChild("ButtonConfirmFree");
        btnRubyRefresh = FindComponentInChild("ButtonConfirmRuby");
        goldCost = this.FindComponentInChild<ObtainRewardTextItem>("ObtainRewardTextItemGold");
        rubyCost = this.FindComponentInChild<ObtainRewardTextItem>("ObtainRewardTextItemRuby");
        toggleDblRound = this.FindComponentInChild<Toggle>("Toggle");
    }

    public override void InitUIData(object obj)
    {
        // obj must be an InitData; any other type leaves data null, and the next line throws.
        data = obj as InitData;

        nGoldCost = Formula.theFormula.RefreshInDunGold(data.dunCode);
        nRubyCost = Formula.theFormula.RefreshInDunRuby(data.dunCode);
        SetDirty();
    }

    protected override void DirtyUpdate()
    {
        btnGoldRefresh.SetActive(!data.isFree);
        // Example: a paid reset with a ruby cost of 0 shows only the gold button.
        btnRubyRefresh.SetActive(!data.isFree && nRubyCost > 0);
        btnFreeRefresh.SetActive(data.isFree);

        // Cost labels are filled only for paid resets; in the free case they are left as they
        // were.
        if (!data.isFree)
        {
            goldCost.InitUIData(new ObtainRewardTextItem.InitData() { type = eReward.GOLD, value = nGoldCost, curMenu = "Dungeon"});
            rubyCost.InitUIData(new ObtainRewardTextItem.InitData() { type = eReward.RUBY, value = nRubyCost, curMenu = "Dungeon" });
        }
    }

    /// <summary>
    /// byRefresh is passed through unchanged as refreshType, so it carries whatever string the
    /// button supplies.
    /// </summary>
    public void OnClickReset(string byRefresh)
    {
        if (parameters.onConfirmEvent != null)
        {
            rData = new ResultData() { refreshType = byRefresh, doubleRound = toggleDblRound.isOn };

            parameters.onConfirmEvent.Invoke(rData);
        }

        // The popup closes even when no confirm callback is set, and then nothing is reported.
        Close();
       
    }
}
