// J34-J36: server notices, item broadcasts, network loss.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using fmCommon;

public class NoticeTests
{
    static Global G { get { return Singleton<Global>.instance; } }
    static NetworkBehaviour Net { get { return Immortal<NetworkBehaviour>.instance; } }

    // Runs until a MessagePopup shows; returns its text and closes it.
    static string Message(string what)
    {
        Harness.RunUntil(delegate { return Harness.Popup<MessagePopup>() != null; }, what);
        string text = Harness.PopupText();
        Harness.Popup<MessagePopup>().OnConfirm();
        return text;
    }

    // A request through the game's network layer, run until its answer.
    static T Ask<T>(FmPacket rq) where T : FmPacket, new()
    {
        T rs = null;
        Net.Send(rq, p => rs = p.Parse<T>());
        Harness.RunUntil(delegate { return rs != null; }, rq.GetPacketType().ToString());
        return rs;
    }

    // A request and its answer over a plain socket: another device.
    static T Raw<T>(TcpClient c, FmPacket rq) where T : FmPacket, new()
    {
        Packet p = new Packet(rq);
        c.GetStream().Write(p.GetBuffer(), 0, p.GetPacketLen());
        BinaryReader r = new BinaryReader(c.GetStream());
        byte[] head = r.ReadBytes(4);
        byte[] all = head.Concat(r.ReadBytes(head.GetPacketLen() - 4)).ToArray();
        return new Packet(all, 0, all.Length).Parse<T>(delegate(string m, eErrorCode e) { Assert.Fail(m); });
    }

    // The lord on that connection forges its Epic sword ancient (the server broadcasts it).
    static void Forge(TcpClient c, string lord)
    {
        int slot = Harness.Lord(lord).Items.Find(r => r.Code == 1104).Slot;
        Raw<PT_CG_Item_UpToAncient_RS>(c, new PT_CG_Item_UpToAncient_RQ() { m_nSlot = slot, m_nInDunCode = 1003 });
    }

    static string Shown(Transform notices, int i)
    {
        return notices.GetChild(i).GetComponentInChildren<Text>().text;
    }

    [Fact]
    public void J34_ServerNotices()
    {
        Harness.Login("j34-player", "J34Lord");
        GameServer.Lord lord = Harness.Lord("J34Lord");

        Harness.Server.SendNotice("Maintenance at 6");
        Assert.Equal("Maintenance at 6", Message("operator notice"));

        int ruby = lord.Info.Ruby;
        Assert.True(Harness.Server.Gift("J34Lord", eFinance.ruby, 50));
        Assert.Equal("<color=yellow>Received from System</color>\nRuby +50\n", Message("operator gift"));
        Assert.Equal(ruby + 50, lord.Info.Ruby);

        // the boss of dungeon 1005 ends the explore chain: the server tells the next level
        lord.Maps.Find(m => m.Code == 1005).Open = true;
        PT_CG_InDun_Search_RS search = Ask<PT_CG_InDun_Search_RS>(new PT_CG_InDun_Search_RQ() { m_nInDunCode = 1005, m_nPlace = 3 });
        Ask<PT_CG_InDun_Clear_RS>(new PT_CG_InDun_Clear_RQ() { Code = search.Code });
        Assert.Equal("Explore level is now <color=yellow>Hard</color>!", Message("next explore level"));
        Assert.Equal(eLevel.Hard, lord.ExploreLevel);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J35_ItemBroadcasts()
    {
        Harness.Login("j35-player", "J35Lord");
        Harness.BattleScene();
        Harness.NotifyMsgPrefab();
        Transform notices = Immortal<NotifyMsgController>.instance.transform;

        // own: an Epic item among a won battle's drops
        List<rdItem> drops = new List<rdItem>() { G.ItemList.Find(r => r.Code == 1100), G.ItemList.Find(r => r.Code == 1104) };
        G.ChangeMenu("BattleResultMenu", new BattleResultMenu.InitData() { result = eBattleResult.WIN, areaCode = 11, items = drops });
        Harness.RunUntil(delegate { return notices.childCount == 1 && Shown(notices, 0) != ""; }, "own notice");
        Assert.Equal("J35Lord obtained <color=#ff0000><color=#ff0000>Rune Weapon</color></color>!", Shown(notices, 0));

        // others, through the chat server: this lord's own broadcast (from another device) is skipped, a second lord's shown
        using (TcpClient auth = new TcpClient(GameServer.Server.Host, Harness.Server.AuthPort))
        using (TcpClient game = new TcpClient(GameServer.Server.Host, Harness.Server.GamePort))
        {
            string token = Raw<PT_CA_Auth_Login_RS>(auth, new PT_CA_Auth_Login_RQ() { m_strUniqueKey = "j35-other" }).m_strToken;
            Raw<PT_CG_Lord_CreateLord_RS>(game, new PT_CG_Lord_CreateLord_RQ() { m_strName = "J35Other", m_strToken = token });
            Raw<PT_CG_Lord_EnterWorld_RS>(game, new PT_CG_Lord_EnterWorld_RQ() { m_strToken = G.Token });
            Forge(game, "J35Lord");
            Raw<PT_CG_Lord_EnterWorld_RS>(game, new PT_CG_Lord_EnterWorld_RQ() { m_strToken = token });
            Forge(game, "J35Other");
        }
        Harness.RunUntil(delegate { return notices.childCount == 2 && Shown(notices, 1) != ""; }, "other lord's notice");
        Harness.Run(5);
        Assert.Equal(2, notices.childCount);
        Assert.Equal("J35Other obtained <color=#ff0000><color=#fd63ff>Ancient</color> <color=#ff0000>Rune Weapon</color></color>!", Shown(notices, 1));
        Assert.Equal(eBeyond.ANCIENT, Harness.Lord("J35Other").Items.Find(r => r.Code == 1104).Beyond);

        Harness.Run(300);
        Assert.Equal(0, notices.childCount);
        Assert.Empty(Engine.Errors);
    }

    // A reset is not noticed until the next request; an orderly close is (disconnected, state reset). Either way
    // the next request ends in the message, with the loading overlay closed and no answer.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void J36_NetworkLoss(bool reset)
    {
        string name = "J36Lord" + (reset ? "R" : "C");
        Harness.Login(name.ToLower(), name);
        Harness.Server.Drop(name, reset);
        Harness.RunUntil(delegate { return !Net.isConnectedGame; }, "connection lost");
        Assert.Equal(!reset, Harness.Log.Contains(":" + Harness.Server.GamePort + " has disconnected"));

        bool answered = false;
        Net.Send(new PT_CG_Item_GetList_RQ(), p => answered = true);
        Assert.Equal("Connection to the server was lost.", Message("error message"));
        Assert.Contains("Network Error", Harness.Log);
        // asked again: not held back by the first try, the message again
        Net.Send(new PT_CG_Item_GetList_RQ(), p => answered = true);
        Assert.Equal("Connection to the server was lost.", Message("error message again"));
        Assert.False(Immortal<LoadIndicator>.instance.gameObject.activeSelf);
        Harness.Run(10);
        Assert.False(answered);
        Assert.Empty(Engine.Errors);
    }
}
