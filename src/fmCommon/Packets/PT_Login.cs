using System.Collections.Generic;
using UnityEngine;

namespace fmCommon
{
    // Auth server, and the game server's login chain and lord requests.

    public class PT_CA_Broadcast_GetNotice_RQ : FmPacket
    {
        public SystemLanguage m_eLanguage;

        public override PacketType GetPacketType() { return PacketType.PT_CA_BROADCAST_GETNOTICE_RQ; }
    }

    /// <summary>
    /// Always answered without error; empty contents means no notice.
    /// </summary>
    public class PT_CA_Broadcast_GetNotice_RS : FmPacket
    {
        public string m_strContents;

        public override PacketType GetPacketType() { return PacketType.PT_CA_BROADCAST_GETNOTICE_RS; }
    }

    public class PT_CA_Auth_Login_RQ : FmPacket
    {
        public string m_strUniqueKey;
        public int m_nAppos;
        public string m_strCver;
        public string m_strSver;

        public override PacketType GetPacketType() { return PacketType.PT_CA_AUTH_LOGIN_RQ; }
    }

    public class PT_CA_Auth_Login_RS : FmPacket
    {
        public string m_strToken;
        public string m_strIP;
        public int m_nPort;

        public override PacketType GetPacketType() { return PacketType.PT_CA_AUTH_LOGIN_RS; }
    }

    public class PT_CG_Lord_EnterWorld_RQ : FmPacket
    {
        public string m_strToken;

        public override PacketType GetPacketType() { return PacketType.PT_CG_LORD_ENTERWORLD_RQ; }
    }

    public class PT_CG_Lord_EnterWorld_RS : FmPacket
    {
        public rdLordInfo m_rdLordInfo;
        public rdStat m_rdStat;
        public List<rdMap> m_rdMaps = new List<rdMap>();
        public List<rdMission> m_rdMission = new List<rdMission>();
        public List<rdInDun> m_rdInDuns = new List<rdInDun>();
        public rdMissionBase m_missionBase;

        public override PacketType GetPacketType() { return PacketType.PT_CG_LORD_ENTERWORLD_RS; }
    }

    public class PT_CG_Lord_CreateLord_RQ : FmPacket
    {
        public string m_strName;
        public string m_strToken;

        public override PacketType GetPacketType() { return PacketType.PT_CG_LORD_CREATELORD_RQ; }
    }

    public class PT_CG_Lord_CreateLord_RS : FmPacket
    {
        public rdLordInfo m_rdLordInfo;
        public rdStat m_rdStat;
        public List<rdMap> m_rdMaps = new List<rdMap>();
        public List<rdMission> m_rdMission = new List<rdMission>();
        public List<rdInDun> m_rdInDuns = new List<rdInDun>();
        public rdMissionBase m_missionBase;

        public override PacketType GetPacketType() { return PacketType.PT_CG_LORD_CREATELORD_RS; }
    }

    public class PT_CG_Auth_GetConstant_RQ : FmPacket
    {
        public override PacketType GetPacketType() { return PacketType.PT_CG_AUTH_GETCONSTANT_RQ; }
    }

    public class PT_CG_Auth_GetConstant_RS : FmPacket
    {
        public fmGameConst m_gameconst;

        public override PacketType GetPacketType() { return PacketType.PT_CG_AUTH_GETCONSTANT_RS; }
    }

    public class PT_CG_Lord_SetStat_RQ : FmPacket
    {
        public int m_nAtkPoint;
        public int m_nDefPoint;
        public int m_nHpPoint;

        public override PacketType GetPacketType() { return PacketType.PT_CG_LORD_SETSTAT_RQ; }
    }

    public class PT_CG_Lord_SetStat_RS : FmPacket
    {
        public rdStat m_rdStat;

        public override PacketType GetPacketType() { return PacketType.PT_CG_LORD_SETSTAT_RS; }
    }

    public class PT_CG_Lord_GetLord_RQ : FmPacket
    {
        public string Name;

        public override PacketType GetPacketType() { return PacketType.PT_CG_LORD_GETLORD_RQ; }
    }

    public class PT_CG_Lord_GetLord_RS : FmPacket
    {
        public int Lv;
        public List<rdItem> Items = new List<rdItem>();

        public override PacketType GetPacketType() { return PacketType.PT_CG_LORD_GETLORD_RS; }
    }
}
