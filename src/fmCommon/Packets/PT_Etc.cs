/*
 * Request and response bodies for mail pages, the rank list, daily missions, the shop and in-app
 * purchases. Most requests are answered by a response of the same name, but the daily counting
 * request has none. Purchases use three requests: prepare, purchase and cancel, each with its own
 * response. The Token field appears in the prepare response and again in the purchase request.
 */
using System.Collections.Generic;

namespace fmCommon
{
    // Mail, rank, mission, shop and store requests.

    public class PT_CG_Archive_GetMailList_RQ : FmPacket
    {
        /// <summary>
        /// Page to fetch; the response's m_nMaxPage gives the last page the client can ask for.
        /// </summary>
        public int m_nPageCnt;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ARCHIVE_GETMAILLIST_RQ; }
    }

    public class PT_CG_Archive_GetMailList_RS : FmPacket
    {
        public List<rdMail> m_mails = new List<rdMail>();
        public int m_nMaxPage;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ARCHIVE_GETMAILLIST_RS; }
    }

    public class PT_CG_Rank_GetList_RQ : FmPacket
    {
        public override PacketType GetPacketType() { return PacketType.PT_CG_RANK_GETLIST_RQ; }
    }

    public class PT_CG_Rank_GetList_RS : FmPacket
    {
        /// <summary>
        /// Held as a long, so code reading it into an int must narrow it.
        /// </summary>
        public long m_nMyRank;
        public List<fmRanker> m_list = new List<fmRanker>();

        public override PacketType GetPacketType() { return PacketType.PT_CG_RANK_GETLIST_RS; }
    }

    public class PT_CG_Mission_GetDailyList_RQ : FmPacket
    {
        public override PacketType GetPacketType() { return PacketType.PT_CG_MISSION_GETDAILYLIST_RQ; }
    }

    public class PT_CG_Mission_GetDailyList_RS : FmPacket
    {
        public List<rdMission> m_list = new List<rdMission>();
        public rdMissionBase m_missionBase;

        public override PacketType GetPacketType() { return PacketType.PT_CG_MISSION_GETDAILYLIST_RS; }
    }

    public class PT_CG_Mission_DailyComplete_RQ : FmPacket
    {
        public int m_nCode;

        public override PacketType GetPacketType() { return PacketType.PT_CG_MISSION_DAILYCOMPLETE_RQ; }
    }

    public class PT_CG_Mission_DailyComplete_RS : FmPacket
    {
        /// <summary>
        /// IsLevelUp comes with refreshed lord info and stats, so a reward that raises the level
        /// arrives in one response.
        /// </summary>
        public bool IsLevelUp;
        public rdLordInfo m_rdLordInfo;
        public rdStat m_stat;

        public override PacketType GetPacketType() { return PacketType.PT_CG_MISSION_DAILYCOMPLETE_RS; }
    }

    public class PT_CG_Mission_Refresh_RQ : FmPacket
    {
        /// <summary>
        /// Formula.RefreshMissionRuby gives 10 rubies for a paid reset. The response returns the
        /// new list along with the mission base and lord info.
        /// </summary>
        public eRefresh m_eType;

        public override PacketType GetPacketType() { return PacketType.PT_CG_MISSION_REFRESH_RQ; }
    }

    public class PT_CG_Mission_Refresh_RS : FmPacket
    {
        public List<rdMission> m_list = new List<rdMission>();
        public rdLordInfo m_rdLordInfo;
        public rdMissionBase m_missionBase;

        public override PacketType GetPacketType() { return PacketType.PT_CG_MISSION_REFRESH_RS; }
    }

    /// <summary>
    /// Fire-and-forget: m_nCondition is the absolute progress; no response.
    /// </summary>
    public class PT_CG_Mission_DailyCounting_RQ : FmPacket
    {
        public int m_nCode;
        /// <summary>
        /// Because the value is absolute, a resent or duplicated request repeats the same state
        /// instead of adding twice.
        /// </summary>
        public int m_nCondition;

        public override PacketType GetPacketType() { return PacketType.PT_CG_MISSION_DAILYCOUNTING_RQ; }
    }

    public class PT_CG_Shop_BuyGood_RQ : FmPacket
    {
        /// <summary>
        /// The product code travels in the body, although FmPacket.Code notes that the header Code
        /// can also hold a shop product code.
        /// </summary>
        public int m_nCode;

        public override PacketType GetPacketType() { return PacketType.PT_CG_SHOP_BUYGOOD_RQ; }
    }

    /// <summary>
    /// m_item may be null or have Slot 0 when the good is not an item.
    /// </summary>
    public class PT_CG_Shop_BuyGood_RS : FmPacket
    {
        public rdItem m_item;
        public rdStat m_stats;
        public rdLordInfo m_rdLordInfo;

        public override PacketType GetPacketType() { return PacketType.PT_CG_SHOP_BUYGOOD_RS; }
    }

    public class PT_CG_IAB_Prepare_RQ : FmPacket
    {
        /// <summary>
        /// Platform of the client, ANDROID (0) or IOS (1).
        /// </summary>
        public eAppOs AppOs;

        public override PacketType GetPacketType() { return PacketType.PT_CG_IAB_PREPARE_RQ; }
    }

    public class PT_CG_IAB_Prepare_RS : FmPacket
    {
        public string Token;

        public override PacketType GetPacketType() { return PacketType.PT_CG_IAB_PREPARE_RS; }
    }

    public class PT_CG_IAB_Purchase_RQ : FmPacket
    {
        /// <summary>
        /// Receipt and signature travel as strings, together with the Token field, which among
        /// these classes only the prepare response also carries.
        /// </summary>
        public string ReceiptData;
        public string SignatureData;
        public string Token;

        public override PacketType GetPacketType() { return PacketType.PT_CG_IAB_PURCHASE_RQ; }
    }

    public class PT_CG_IAB_Purchase_RS : FmPacket
    {
        public rdLordInfo LordInfo;
        public rdItem Item;
        /// <summary>
        /// Returns lord info, an item and a ruby count together.
        /// </summary>
        public int Ruby;

        public override PacketType GetPacketType() { return PacketType.PT_CG_IAB_PURCHASE_RS; }
    }

    public class PT_CG_IAB_Cancel_RQ : FmPacket
    {
        public override PacketType GetPacketType() { return PacketType.PT_CG_IAB_CANCEL_RQ; }
    }

    /// <summary>
    /// No body; answers the cancel so the client's send gate reopens.
    /// </summary>
    public class PT_CG_IAB_Cancel_RS : FmPacket
    {
        public override PacketType GetPacketType() { return PacketType.PT_CG_IAB_CANCEL_RS; }
    }
}
