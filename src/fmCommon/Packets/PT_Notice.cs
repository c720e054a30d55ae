using System.Collections.Generic;

namespace fmCommon
{
    // Notices the servers push without a request.

    /// <summary>
    /// Sent compressed under PT_CG_BROADCAST_PUBLIC_NT; m_strContents is the JSON of an rdItem.
    /// </summary>
    public class PT_GC_Broadcast_Public_NT : FmPacket
    {
        public string m_strName;
        public string m_strContents;

        public override PacketType GetPacketType() { return PacketType.PT_CG_BROADCAST_PUBLIC_NT; }
        public override bool IsCompressed() { return true; }
    }

    public class PT_CG_Explore_NextLevel_NT : FmPacket
    {
        public eLevel Level;

        public override PacketType GetPacketType() { return PacketType.PT_CG_EXPLORE_NEXTLEVEL_NT; }
    }

    public class PT_CG_Maze_Pvp_NT : FmPacket
    {
        public rdLordInfo m_lordInfo;
        public rdMail m_mail;

        public override PacketType GetPacketType() { return PacketType.PT_CG_MAZE_PVP_NT; }
    }

    public class PT_OC_Broadcast_Public_NT : FmPacket
    {
        public string m_strContents;

        public override PacketType GetPacketType() { return PacketType.PT_OC_BROADCAST_PUBLIC_NT; }
    }

    public class PT_OC_Broadcast_Private_NT : FmPacket
    {
        public List<fmOpInfo> ModiInfos = new List<fmOpInfo>();

        public override PacketType GetPacketType() { return PacketType.PT_OC_BROADCAST_PRIVATE_NT; }
    }
}
