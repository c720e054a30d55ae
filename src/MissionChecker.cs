/*
 * Counts progress on the player's unfinished missions and reports it to the game server.
 * InitCheckable builds the working list from the global mission list, and it must run before Hash.
 * Hash takes type/value pairs and raises each matching mission's Condition through DidIt.
 * SendMissionProcess then packs one counting request per changed mission into a shared buffer,
 * sends them in a single write, and drops the missions that reached their target.
 */
using System;
using System.Collections.Generic;
using fmClient;
using fmCommon;
using ExtensionMethods;

public class MissionChecker : Immortal<MissionChecker>
{
    /// <summary>
    /// Holds the missions still below their target; entries leave only in CheckFinish or when
    /// InitCheckable rebuilds the list.
    /// </summary>
    private List<MCData> checkable = new List<MCData>();
    /// <summary>
    /// For the types listed here, Hash reads the paired value as a count; the value is unboxed with
    /// a cast, so it must be a boxed int.
    /// </summary>
    private Dictionary<eMission, Action<object>> dicHashCallback = new Dictionary<eMission, Action<object>>();

    /// <summary>
    /// Reused for every batch; the packets from one Hash call must fit in its 1024 bytes, or
    /// Array.Copy throws.
    /// </summary>
    private byte[] intergratedBuff = new byte[1024];

    public class MCData
    {
        public eMission key;
        public rdMission value;
        /// <summary>
        /// Set when DidIt counts this mission, and cleared by CheckFinish after the batch is sent.
        /// </summary>
        public bool bModify;
    }

    public void InitCheckable()
    {
        dicHashCallback.Clear();
        dicHashCallback.Add(eMission.LOOT_ITEM, o => LootItem((int)o));
        dicHashCallback.Add(eMission.ITEM_SELL, o => ItemSell((int)o));
        checkable.Clear();

        foreach (rdMission mission in Singleton<Global>.instance.MissionList)
        {
            if (!mission.Complete && mission.Condition < mission.GetTable().m_nCondition)
            {
                checkable.Add(new MCData()
                {
                    key = mission.Type,
                    value = mission,
                });
            }
        }
    }

    private bool ContainsKey(eMission type)
    {
        return checkable.Exists(r => r.key == type);
    }

    private List<MCData> GetMissionList(eMission type)
    {
        // Missions already at their target are left out, so one call counting several steps stops
        // at the goal.
        return checkable.FindAll(r => r.key == type && !r.value.Complete && r.value.Condition < r.value.GetTable().m_nCondition);
    }

    private List<MCData> GetModifiedList()
    {
        return checkable.FindAll(r => r.bModify && !r.value.Complete);
    }

    private void CheckFinish()
    {
        checkable.RemoveAll(r => r.value.Condition >= r.value.GetTable().m_nCondition);

        foreach (MCData data in checkable)
        {
            data.bModify = false;
        }
    }

    private void DidIt(eMission missionType)
    {
        if (ContainsKey(missionType))
        {
            foreach (MCData data in GetMissionList(missionType))
            {
                data.value.Condition++;
                data.bModify = true;

                // Equality marks the step that reaches the target: for a target of 5, the notice
                // shows when Condition goes from 4 to 5.
                if (data.value.Condition == data.value.GetTable().m_nCondition)
                {
                    Immortal<SlidingMsgController>.instance.AddMsg(Singleton<LanguageManager>.instance.Get("token217"));

                    var obj = UnityEngine.GameObject.Find("StaticBottomMenu");
                    if (obj != null)
                    {
                        obj.BroadcastMessage("UpdateMissionState");
                    }
                }
            }
        }
    }

    public void Hash(params object[] param)
    {
        // Arguments come in type/value pairs, so Hash(LOOT_ITEM, 3, ITEM_SELL, 2) counts three
        // loot steps and two sales; a type with no callback counts once, and its value is not
        // read.
        for (int i = 0; i < param.Length; i += 2)
        {
            Action<object> func;
            if (dicHashCallback.TryGetValue((eMission)param[i], out func))
            {
                func((int)param[i + 1]);
            }
            else
            {
                DidIt((eMission)param[i]);
            }
        }

        SendMissionProcess();
    }

    private void ItemSell(int count)
    {
        for (int i = 0; i < count; i++)
        {
            DidIt(eMission.ITEM_SELL);
        }
    }

    private void LootItem(int count)
    {
        for (int i = 0; i < count; i++)
        {
            DidIt(eMission.LOOT_ITEM);
        }
    }

    private void SendMissionProcess()
    {
        List<MCData> dataList = GetModifiedList();
        int length = 0;

        foreach (MCData data in dataList)
        {
            using (PT_CG_Mission_DailyCounting_RQ rq = new PT_CG_Mission_DailyCounting_RQ())
            {
                rq.m_nCode = data.value.Code;
                rq.m_nCondition = data.value.Condition;

                Packet packet = new Packet(rq);

                Array.Copy(packet.GetBuffer(), 0, intergratedBuff, length, packet.GetPacketLen());

                length += packet.GetPacketLen();
            }
        }

        if (length > 0)
        {
            // send to server
            Immortal<NetworkBehaviour>.instance.SendBuf(intergratedBuff, length);
        }

        CheckFinish();
    }

}
