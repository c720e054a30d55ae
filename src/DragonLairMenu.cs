/*
 * Lets the player enter the dragon lair at a named difficulty and buy more entries. On enable it
 * shows the remaining count out of a fixed 3, and shows the refresh page only when the count is
 * zero. OnClickCountRefresh parses the refresh kind. For a ruby refresh it first plays a video ad
 * if one is ready, then calls RefreshEnterCount. RefreshEnterCount sends the refresh packet; its
 * response updates the global lord data, redraws the count and hides the refresh page.
 */
using fmCommon;
using System;
using UnityEngine;
using UnityEngine.UI;

using ExtensionMethods;

public class DragonLairMenu : AnimationMenuBase {

    Text        textCount;
    /// <summary>
    /// Holds the refresh controls; SetEnableRefresh shows or hides it.
    /// </summary>
    GameObject        extraBtnPage;
    Text        textNeedRuby;
    GameObject  goldRefreshBtn;

    Text textFindMagicNormal;
    Text textFindMagicHard;

    ObtainRewardTextItem    refreshCostGold;
    ObtainRewardTextItem    refreshCostSeal;

    Text textSealCount;

    protected override void Awake() {
        base.Awake();
        textCount = this.FindComponentInChild<Text>("TextCount");
        extraBtnPage = FindComponentInChild("ExtraBtnPage");
        textNeedRuby = this.FindComponentInChild<Text>("TextNeedRuby");
        goldRefreshBtn = FindComponentInChild("ButtonGoldRefresh");
        textFindMagicNormal = this.FindComponentInChild<Text>("TextFindMagicNormal");
        textFindMagicHard = this.FindComponentInChild<Text>("TextFindMagicHard");

        // Both labels use the enum name as the language key and append a fixed bonus, +50% for
        // normal and +250% for hard.
        textFindMagicNormal.text = Singleton<LanguageManager>.instance.Get(eOption.FindMagicalObject.ToString()) + " +50%";
        textFindMagicHard.text = Singleton<LanguageManager>.instance.Get(eOption.FindMagicalObject.ToString()) + " +250%";

        refreshCostGold = this.FindComponentInChild<ObtainRewardTextItem>("ObtainRewardTextItemGold");
        refreshCostSeal = this.FindComponentInChild<ObtainRewardTextItem>("ObtainRewardTextItemSeal");

        textSealCount = this.FindComponentInChild<Text>("TextSealCount");
    }

    protected override void OnEnable() {
        base.OnEnable();
        // token132 is a format string: {0} is the remaining count and {1} the constant maximum 3.
        textCount.text = string.Format(Singleton<LanguageManager>.instance.Get("token132"),Singleton<Global>.instance.DragonLairAvailCount, 3);
        // The refresh page is shown only when the count is exactly 0.
        SetEnableRefresh(Singleton<Global>.instance.DragonLairAvailCount == 0);
    }
    
    public void OnClickEnter(string level) {
        // A count of zero or less raises the error and sends no request.
        if(Singleton<Global>.instance.DragonLairAvailCount <= 0) {
            Immortal<PacketResponseHandler>.instance.OnError(eErrorCode.DTOMB_COUNT_NONE);
            return;
        }
        // level must match an eLevel name exactly, or Enum.Parse throws; the parsed value is sent
        // as an int.
        Immortal<SearchRequest>.instance.Request(eBattleKind.Lair, (int)Enum.Parse(typeof(eLevel), level));
    }

    public void OnClickCountRefresh(string refreshby) {
        // refreshby must match an eRefresh name exactly, or Enum.Parse throws before anything is
        // sent.
        eRefresh rt = (eRefresh)Enum.Parse(typeof(eRefresh), refreshby);

        // Need Watch Ad by Ruby
        if (rt == eRefresh.BY_RUBY && Immortal<VideoAdsManager>.instance.isReady())
        {
            // The ruby refresh is sent from the ad callback rather than at once. When no ad is
            // ready, the ruby refresh goes straight to the request, as the other kinds do.
            Immortal<VideoAdsManager>.instance.ShowAD(() => { RefreshEnterCount(rt); });
        }
        else
        {
            RefreshEnterCount(rt);
        }
    }

    void RefreshEnterCount(eRefresh refreshType) {
        using (PT_CG_DragonTomb_Refresh_RQ pkt = new PT_CG_DragonTomb_Refresh_RQ()) {
            pkt.m_eType = refreshType;
            Immortal<NetworkBehaviour>.instance.Send(pkt, (packet) => {
                // If parsing gives null, the count text and refresh page are left unchanged.
                using (PT_CG_DragonTomb_Refresh_RS rs = packet.Parse<PT_CG_DragonTomb_Refresh_RS>()) {
                    if (rs != null) {
                        // The new lord info must be stored first, because the next line reads
                        // DragonLairAvailCount from Global.
                        Singleton<Global>.instance.SetData(rs.m_rdLordInfo);
                        textCount.text = string.Format(Singleton<LanguageManager>.instance.Get("token132"), Singleton<Global>.instance.DragonLairAvailCount, 3);
                        // After any successful refresh the page is hidden, whatever the new count
                        // is.
                        SetEnableRefresh(false);
                    }
                }
            }, null);
        }
    }

    void SetEnableRefresh(bool bEnable) {
        extraBtnPage.SetActive(bEnable);
        // The ruby cost text is rewritten on every call, even when hiding the page. It gets a
        // minus prefix, so a cost of 50 shows "-50".
        textNeedRuby.text = string.Format("-{0}",Formula.theFormula.RefreshDTombRuby);
    }
}
