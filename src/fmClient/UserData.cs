/*
 * Holds the static login token and the dispatcher that maps incoming packet types to handlers. The
 * dispatcher keeps two tables: one-shot response handlers, registered per request and removed when
 * used, and fixed handlers for server notifications, which stay for its whole life. The fixed
 * handlers decode notifications into chat messages or popup windows.
 */
using System;
using System.Collections.Generic;
using fmCommon;
using ExtensionMethods;

namespace fmClient
{
    public class UserData
    {
        public static string Token = string.Empty;
    }

	public class OnPacketDispacher : PacketDispacherBase
	{

	}
	
	public class PacketDispacherBase
	{
        /// <summary>
        /// One-shot handlers keyed by response type; at most one waits per type.
        /// </summary>
        protected Dictionary<PacketType, OnPacket> m_dicOnFunc = new Dictionary<PacketType, OnPacket>();
        /// <summary>
        /// Fixed notification handlers, filled once in the constructor; Reset leaves them in place.
        /// </summary>
        protected Dictionary<PacketType, OnPacket> m_dicStaicFunc = new Dictionary<PacketType, OnPacket>();

		/// <summary>
		/// The fixed table is filled at construction, so notifications are handled from the first
		/// packet.
		/// </summary>
		public PacketDispacherBase()
        {
            InitStaticFunc();
		}

        private void InitStaticFunc()
        {
            m_dicStaicFunc.Add(PacketType.PT_CG_BROADCAST_PUBLIC_NT, On_PT_CG_Broadcast_Public_NT);
            m_dicStaicFunc.Add(PacketType.PT_CG_EXPLORE_NEXTLEVEL_NT, On_PT_CG_Explore_NextLevel_NT);
            m_dicStaicFunc.Add(PacketType.PT_CG_MAZE_PVP_NT, On_PT_CG_Maze_Pvp_NT);
            m_dicStaicFunc.Add(PacketType.PT_OC_BROADCAST_PUBLIC_NT, On_PT_OC_Broadcast_Public_NT);
            m_dicStaicFunc.Add(PacketType.PT_OC_BROADCAST_PRIVATE_NT, On_PT_OC_Broadcast_Private_NT);
        }

        /// <summary>
        /// The one-shot table is tried first, and its entry is removed on a hit. Example: a handler
        /// added for type T+1 runs for the first T+1 reply, and a second T+1 then falls to the
        /// fixed table or finds nothing.
        /// </summary>
        public bool TryGetFunc(PacketType key, out OnPacket fnOnPacket)
        {
            bool result = m_dicOnFunc.TryGetValue(key, out fnOnPacket);

            if (!result)
            {
                return m_dicStaicFunc.TryGetValue(key, out fnOnPacket);
            }
            else
            {
                m_dicOnFunc.Remove(key);
            }

            return result;
        }

        public void Add(PacketType type, OnPacket onPacket)
        {
            // A handler already waiting for this type is kept, and the new one is ignored until
            // the first is used or Reset runs.
            if (!m_dicOnFunc.ContainsKey(type))
            {
                m_dicOnFunc[type] = onPacket;
            }
        }

        public void Reset()
        {
            m_dicOnFunc.Clear();
        }

        private void On_PT_CG_Broadcast_Public_NT(Packet packet)
        {
            // 압축을 푼 패킷으로 교체
            packet = packet.Decompress();

            using (PT_GC_Broadcast_Public_NT rs = new PT_GC_Broadcast_Public_NT())
            {
                rs.Deserialize(packet);

                // Messages under the player's own nickname are not shown again.
                if (!rs.m_strName.Equals(Singleton<Global>.instance.Nickname))
                {
                    NotifyMsg.InitData data = new NotifyMsg.InitData()
                    {
                        name = rs.m_strName,
                        contents = rs.m_strContents,
                    };

                    Immortal<NotifyMsgController>.instance.AddMsg(data);
                }
            }
        }

        private void On_PT_CG_Explore_NextLevel_NT(Packet packet)
        {
            using (PT_CG_Explore_NextLevel_NT rs = new PT_CG_Explore_NextLevel_NT())
            {
                rs.Deserialize(packet);

                PopupManager.PopupWindowParams param = new PopupManager.PopupWindowParams();
                // The level is formatted with ToUIString and placed into the localized template.
                param.contents = string.Format(Singleton<LanguageManager>.instance.Get("token236"), rs.Level.ToUIString());
                Immortal<PopupManager>.instance.Open("Prefabs/MessagePopup", param);
            }
        }

        private void On_PT_CG_Maze_Pvp_NT(Packet packet)
        {
            using (PT_CG_Maze_Pvp_NT rs = new PT_CG_Maze_Pvp_NT())
            {
                rs.Deserialize(packet);

                Singleton<Global>.instance.SetData(rs.m_lordInfo);

                // The result text uses one localized string for WIN and another for every other
                // result.
                string result = Singleton<LanguageManager>.instance.Get(rs.m_mail.Result == eBattleResult.WIN ? "token242" : "token243");

                // The template receives the mail's name, the chosen result text and the point
                // value, in that order.
                string contents = string.Format(Singleton<LanguageManager>.instance.Get("token241"), rs.m_mail.Name, result, rs.m_mail.Point);

                PopupManager.PopupWindowParams param = new PopupManager.PopupWindowParams();
                param.contents = contents;
                Immortal<PopupManager>.instance.Open("Prefabs/MessagePopup", param);
            }
        }

        private void On_PT_OC_Broadcast_Public_NT(Packet packet)
        {
            using (PT_OC_Broadcast_Public_NT rs = new PT_OC_Broadcast_Public_NT())
            {
                rs.Deserialize(packet);

                PopupManager.PopupWindowParams param = new PopupManager.PopupWindowParams();
                param.contents = rs.m_strContents;
                Immortal<PopupManager>.instance.Open("Prefabs/MessagePopup", param);
            }
        }

        private void On_PT_OC_Broadcast_Private_NT(Packet packet)
        {
            using (PT_OC_Broadcast_Private_NT rs = new PT_OC_Broadcast_Private_NT())
            {
                rs.Deserialize(packet);

                string strGetParam = "<color=yellow>Received from System</color>" + "\n";
                
                // Adds one line per entry: the localized name of the finance type, then its amount
                // after a plus sign.
                foreach (fmOpInfo info in rs.ModiInfos)
                {
                     strGetParam += string.Format("{0} +{1}\n", Singleton<LanguageManager>.instance.Get(info.Finance.ToString()), info.Amount);
                }

                PopupManager.PopupWindowParams param = new PopupManager.PopupWindowParams();
                param.contents = strGetParam;
                Immortal<PopupManager>.instance.Open("Prefabs/MessagePopup", param);
            }
        }
	}
}
