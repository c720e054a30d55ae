/*
 * Request and response bodies for the item inventory: listing, equipping, selling, combining,
 * remelting options and raising items to ancient or mythic. Items are named by slot number.
 * Responses return the changed rdItem and refreshed lord info. Failures travel in the header
 * ErrorCode, whose enum has codes such as ITEM_EQUIPPED and REMELT_LIMITED.
 */
using System.Collections.Generic;

namespace fmCommon
{
    // Item requests.

    public class PT_CG_Item_GetList_RQ : FmPacket
    {
        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_GETLIST_RQ; }
    }

    /// <summary>
    /// Sent compressed.
    /// </summary>
    public class PT_CG_Item_GetList_RS : FmPacket
    {
        public List<rdItem> m_rdItems = new List<rdItem>();

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_GETLIST_RS; }
        public override bool IsCompressed() { return true; }
    }

    public class PT_CG_Item_Equip_RQ : FmPacket
    {
        public int m_nSlot;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_EQUIP_RQ; }
    }

    /// <summary>
    /// No body: success or failure is read from the header ErrorCode alone.
    /// </summary>
    public class PT_CG_Item_Equip_RS : FmPacket
    {
        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_EQUIP_RS; }
    }

    public class PT_CG_Item_Sell_RQ : FmPacket
    {
        /// <summary>
        /// Several slots go in one request, and selling gives back only lord info.
        /// </summary>
        public List<int> m_slots = new List<int>();

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_SELL_RQ; }
    }

    public class PT_CG_Item_Sell_RS : FmPacket
    {
        public rdLordInfo m_rdLordInfo;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_SELL_RS; }
    }

    public class PT_CG_Item_UseCombineCube_RQ : FmPacket
    {
        /// <summary>
        /// Formula lists a combine at 1000 gold and 10 stones, with success rates from 60% for
        /// Normal down to 10% for Epic. The response's m_isSuccess reports the roll.
        /// </summary>
        public int m_nBaseItemSlot;
        public int m_nOtherItemSlot;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_USECOMBINECUBE_RQ; }
    }

    public class PT_CG_Item_UseCombineCube_RS : FmPacket
    {
        public rdLordInfo m_rdLordInfo;
        public bool m_isSuccess;
        public rdItem m_rdItem;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_USECOMBINECUBE_RS; }
    }

    public class PT_CG_Item_Remelt_RQ : FmPacket
    {
        public int m_nSlot;
        /// <summary>
        /// m_nOptIndex picks which option of the item to redo, and m_selectOpt names an eOption.
        /// Formula.RemeltRuby prices by level and eBeyond: a level 40 mythic item costs (10 + 4 *
        /// 5) * 3 = 90 rubies.
        /// </summary>
        public int m_nOptIndex;
        public eOption m_selectOpt;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_REMELT_RQ; }
    }

    public class PT_CG_Item_Remelt_RS : FmPacket
    {
        public rdItem m_rdItem;
        public rdLordInfo m_rdLordInfo;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_REMELT_RS; }
    }

    public class PT_CG_Item_RemoveRemelt_RQ : FmPacket
    {
        /// <summary>
        /// Formula.NeedStoneToRemoveRemelt is 50 stones.
        /// </summary>
        public int m_nSlot;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_REMOVEREMELT_RQ; }
    }

    public class PT_CG_Item_RemoveRemelt_RS : FmPacket
    {
        public rdItem m_rdItem;
        public rdLordInfo m_rdLordInfo;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_REMOVEREMELT_RS; }
    }

    public class PT_CG_Item_UpToAncient_RQ : FmPacket
    {
        public int m_nSlot;
        /// <summary>
        /// Also names an in-dungeon by code. Formula lists 100000 gold and 100 stones for raising
        /// an item to ancient.
        /// </summary>
        public int m_nInDunCode;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_UPTOANCIENT_RQ; }
    }

    public class PT_CG_Item_UpToAncient_RS : FmPacket
    {
        public rdLordInfo m_rdLordInfo;
        public rdItem m_rdItem;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_UPTOANCIENT_RS; }
    }

    public class PT_CG_Item_CreateMythic_RQ : FmPacket
    {
        public int m_nItemSlot;
        public int m_nInDunCode;
        /// <summary>
        /// Chosen option and eElement. Formula lists 300000 gold and 300 stones for creating a
        /// mythic item.
        /// </summary>
        public eOption m_selectOpt;
        public eElement m_element;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_CREATEMYTHIC_RQ; }
    }

    public class PT_CG_Item_CreateMythic_RS : FmPacket
    {
        public rdLordInfo m_rdLordInfo;
        public rdItem m_rdItem;

        public override PacketType GetPacketType() { return PacketType.PT_CG_ITEM_CREATEMYTHIC_RS; }
    }
}
