// J17-J20: explore, maze (with PVP), maze ranking and dragon lair battles.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using fmCommon;
using T = TitleScene;

public class BattleTests
{
    static Global G { get { return Singleton<Global>.instance; } }

    // Logs in, changes the lord on the server, logs in again (so the client has it), builds the battle scene.
    static GameServer.Lord Enter(string name, Action<GameServer.Lord> change)
    {
        // The account key is the lord name in lower case plus "-player", so "J18Lord" signs in as
        // "j18lord-player". The first login is the one that gives Harness.Lord a record to change.
        Harness.Login(name.ToLower() + "-player", name);
        GameServer.Lord l = Harness.Lord(name);
        change(l);
        Harness.Login(name.ToLower() + "-player", name, null, Harness.DataPath);
        // The battle scene is built only after the second login, so its menus start from the
        // client's copy of the changed lord.
        Harness.BattleScene();
        return l;
    }

    // Wins every fight in one blow.
    static void Strong(GameServer.Lord l)
    {
        l.Stat.Atk = 500;
    }

    static GameObject Menu(string name)
    {
        // The menu is looked up by name among the children of Harness.Menus. This returns the
        // GameObject whether or not it is active, so tests can assert that a menu is hidden.
        return Harness.Menus.FindChild(name).gameObject;
    }

    static string Text(GameObject go, string name)
    {
        // Passing true includes inactive children, so a hidden menu's labels can still be read.
        // First throws when no Text has that name, which fails the test.
        return go.GetComponentsInChildren<Text>(true).First(t => t.name == name).text;
    }

    static GameObject Result { get { return Menu("BattleResultMenu"); } }

    static string[] Texts(string parent)
    {
        // Unlike Text, this reads only active Text components under the named child. Empty strings
        // stay in the array, which is why WaitResult looks for a non-empty one.
        return Result.transform.FindChild(parent).GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
    }

    // A menu object under Harness.Menus with its component and named children (name or name:Text).
    static C Screen<C>(string name, params string[] children) where C : Component
    {
        // A spec of "TextLevel:Text" makes a child named "TextLevel" with a Text component, while
        // "ButtonToLeft" makes a plain child. The children exist before the component is added,
        // and the root is placed under Harness.Menus last, where Menu and G.ChangeMenu look for
        // it.
        GameObject root = T.Inactive(name);
        foreach (string c in children)
            T.Child(root, c.Split(':')[0], c.EndsWith(":Text") ? new Type[] { typeof(Text) } : new Type[0]);
        C menu = root.AddComponent<C>();
        root.transform.SetParent(Harness.Menus);
        return menu;
    }

    static MazeMenu Maze()
    {
        // Rows of the floor list are made from this prefab, and each one gets a TextFloor label
        // that J18 reads.
        T.Child(T.Prefab("Prefabs/MazeListItem", typeof(MazeListItem)), "TextFloor", typeof(Text));
        MazeMenu menu = Screen<MazeMenu>("MazeMenu");
        T.Child(menu.gameObject, "CommonScrollList", typeof(CommonScrollList));
        // Shows the maze menu through the client's own menu switch, so the menu's data is
        // requested as it would be in play.
        G.ChangeMenu("MazeMenu");
        return menu;
    }

    static void Return()
    {
        // Presses the result screen's return button, then runs two frames so that the menu switch
        // has taken effect before the caller's asserts.
        Result.GetComponentInChildren<BattleResultButtons>().OnClickReturn();
        Harness.Run(2);
    }

    static void WaitResult()
    {
        // The result menu can turn active before its rewards are filled in. Waiting for a
        // non-empty ObtainReward text makes the Victory check and the reward asserts that follow
        // read a finished screen.
        Harness.RunUntil(delegate { return Result.activeSelf && Texts("ObtainReward").Any(t => t.Length > 0); }, "battle result", 6000);
        Assert.Equal("Victory", Text(Result, "TextBattleResult"));
    }

    [Fact]
    public void J17_ExploreBattle()
    {
        Harness.Login("j17-player", "J17Lord");
        GameServer.Lord lord = Harness.Lord("J17Lord");
        // J17 changes the attack after the only login and, unlike Enter, does not log in again.
        Strong(lord);
        Harness.BattleScene();
        // The explore map builds its area flags from this prefab, and the test reads each flag's
        // "Text" label, such as "Lv 1".
        GameObject flag = T.Prefab("Prefabs/MapFlag", typeof(MapFlagScript));
        T.Child(flag, "Image", typeof(Image));
        T.Child(flag, "Text", typeof(Text));
        ExploreMenu explore = Screen<ExploreMenu>("ExploreChooseAreaMenu", "TextLevel:Text", "ButtonToLeft", "ButtonToRight");
        // An empty array means this explore screen has no dungeon buttons.
        explore.indunImg = new Image[0];
        GameObject map = T.Child(explore.gameObject, "MapScrollable", typeof(ScrollSnapRect));
        GameObject area = T.Child(map, "AreaMap1");
        T.Child(area, "ImagePanel");
        // Area map 1 is the map page whose flags the test reads below.
        area.AddComponent<AreaMapScript>().mapnum = 1;
        // an area toggle of the explore map, for area 11
        explore.gameObject.AddComponent<ToggleGroup>();
        // The row is a Toggle whose change event calls OnToggleCurrent on an item for area 11. The
        // last step of the test sets it on to start a search.
        GameObject areaRow = T.Child(T.Child(explore.gameObject, "Areas"), "Area11", typeof(Toggle));
        Harness.Children(areaRow, typeof(Image), "Image", "Background");
        T.Child(areaRow, "Text", typeof(Text));
        ExploreAreaItem areaItem = areaRow.AddComponent<ExploreAreaItem>();
        areaItem.MapIdx = 11;
        areaRow.GetComponent<Toggle>().onValueChanged.AddListener(areaItem.OnToggleCurrent);
        G.ChangeMenu("ExploreChooseAreaMenu");
        Harness.Run(2);
        Assert.Equal("Green Field", Text(explore.gameObject, "TextLevel"));
        MapFlagScript[] flags = explore.GetComponentsInChildren<MapFlagScript>();
        // Flags come back in hierarchy order, so index 0 is the "Lv 1" flag and index 1 the "Lv 3"
        // one.
        Assert.Equal(new[] { "Lv 1", "Lv 3", "Lv 5" }, flags.Select(f => Text(f.gameObject, "Text")));

        flags[1].OnClickFlag();   // area 12 is closed: nothing happens
        Harness.Run(30);
        Assert.True(explore.gameObject.activeSelf);
        // The first flag is open. Tapping it runs a whole battle on the server and shows its
        // result.
        flags[0].OnClickFlag();
        WaitResult();
        GameObject battle = Menu("BattleMenu");
        // Once the result screen is up, the battle menu is hidden, but its labels keep the last
        // fight's values for the checks below.
        Assert.False(battle.activeSelf);
        Assert.Equal("5/5", Text(battle, "TextMenuTitle"));
        Assert.Equal("Green Field", Text(battle, "TextAreaName"));
        // The monster is one of the two the area can field.
        Assert.Contains(Text(battle, "TextMonName"), new[] { "<color=white>Lv.1  Wolf</color>", "<color=white>Lv.3  Boar</color>" });
        // The enemy's HP starts with "0/", so it was killed.
        Assert.StartsWith("0/", Text(battle.transform.FindChild("EnemyChar").gameObject, "TextHP"));
        // The reward shown is the gold gained since the fight began, with the lord holding
        // 1,000,000 before it. A balance of 1,000,120 would have to be shown as "Gold +120".
        Assert.Contains("Gold +" + (lord.Info.Gold - 1000000), Texts("ObtainReward"));
        // One RewardItem is expected for each item beyond the 7 the lord held before the fight.
        Assert.Equal(lord.Items.Count - 7, Result.GetComponentsInChildren<RewardItem>().Length);
        // The finished fight leaves no search pending on the server. Winning opens area 12, and
        // the client's gold, level and items match the server record.
        Assert.Null(lord.Search);
        Assert.True(lord.Maps.Find(m => m.Code == 12).Open);
        Assert.True(G.isMapOpened(12));
        Assert.Equal(lord.Info.Gold, G.Gold);
        Assert.Equal(lord.Info.Lv, G.LordLevel);
        Assert.Equal(lord.Items.Count, G.ItemList.Count);

        Return();
        Assert.True(explore.gameObject.activeSelf);
        Assert.False(Result.activeSelf);

        // a hit while a recovery still runs: the HP ends where the hit leaves it
        GameObject c = T.Inactive("EnemyChar");
        Harness.Children(c, typeof(Image), "ImageChar", "HPBar");
        T.Child(c, "TextHP", typeof(Text));
        BattleCharacter enemy = c.AddComponent<BattleCharacter>();
        c.SetActive(true);
        // Trace of the HP steps below: the bar starts at 100; the first hit leaves 50; the
        // recovery of 10 aims for 60 while it is still running; the second hit of 60 takes it to
        // 0. The label must read "0/100", not a value left over from the recovery.
        enemy.InitUIData(100f);
        enemy.Damaged(50);
        Harness.Run(10);
        enemy.Recover(10);
        Harness.Run(1);
        enemy.Damaged(60);
        Harness.Run(15);
        Assert.Equal("0/100", Text(c, "TextHP"));

        // the area toggle searches its area
        areaRow.GetComponent<Toggle>().isOn = true;
        Harness.RunUntil(delegate { return lord.Search != null; }, "area 11 search");
        Assert.Equal(11, lord.Search.Area);
        // Engine.Errors collects errors logged during the run, and it must stay empty for the
        // whole test.
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J18_MazeBattleAndPvp()
    {
        // The rival lord lives on its own raw connection so the server has a second lord to match
        // against. Disposing it closes that socket at the end of the block.
        using (Raw rival = new Raw("J18Rival"))
        {
            GameServer.Lord other = Harness.Lord("J18Rival");
            // Floor 9 places the rival where the lord's floor-9 fight will meet it. Its 20 points
            // are the base for the -5 checked below.
            other.Info.Floor = 9;
            other.Points = 20;
            // Enter applies these server changes before the second login, so the client starts at
            // floor 9.
            GameServer.Lord lord = Enter("J18Lord", l => { Strong(l); l.Info.Lv = 2; l.Info.Floor = 9; });
            MazeMenu menu = Maze();
            Harness.Run(2);
            MazeListItem[] rows = menu.GetComponentsInChildren<MazeListItem>();
            Assert.Equal(9, rows.Length);   // the floors cleared and floor 9, the next to clear
            Assert.Equal("9 F", Text(rows[0].gameObject, "TextFloor"));

            // The first row is the highest floor, here 9.
            rows[0].OnClickEnter();
            GameObject battle = Menu("BattleMenu");
            Harness.RunUntil(delegate { return battle.activeSelf && battle.transform.FindChild("ImagePVP").gameObject.activeSelf; }, "PVP banner", 6000);
            Harness.RunUntil(delegate { return Text(battle, "TextMonName").Contains("J18Rival"); }, "opponent name");
            WaitResult();
            Assert.Equal("Maze 9F", Text(battle, "TextAreaName"));
            Assert.Equal("3/3", Text(battle, "TextMenuTitle"));
            // the server's replay was played: the rival lord's HP, down to 0
            Assert.Equal("0/" + new fmCommon.Battle.fmAbility(other.Info.Lv, other.Stat, other.Items).DP_HP, Text(battle.transform.FindChild("EnemyChar").gameObject, "TextHP"));
            // The win moves the lord from floor 9 to 10 on both the server and the client, and its
            // points become 10.
            Assert.Equal(10, lord.Info.Floor);
            Assert.Equal(10, G.LastMazeFloor);
            Assert.Equal(10, lord.Points);

            // the defender: its notice, mail and points
            PT_CG_Maze_Pvp_NT nt = rival.Read<PT_CG_Maze_Pvp_NT>();
            Assert.Equal("J18Lord", nt.m_mail.Name);
            Assert.Equal(eBattleResult.WIN, nt.m_mail.Result);
            // The defender's mail carries -5, so its points go from 20 to 15.
            Assert.Equal(-5, nt.m_mail.Point);
            Assert.Equal(15, other.Points);
            Assert.Equal("J18Lord", other.Mails[0].Name);

            Return();
            Assert.True(menu.gameObject.activeSelf);
            // After the win, the list's top row is the newly reached floor 10.
            Assert.Equal("10 F", Text(menu.GetComponentsInChildren<MazeListItem>()[0].gameObject, "TextFloor"));

            // the PVP fight refused: its message, then the battle ends on the result screen
            menu.GetComponentsInChildren<MazeListItem>()[0].OnClickEnter();
            // Clearing the rival on the server between the search and the PVP request makes that
            // request fail. This is the case that shows the refusal message.
            Harness.RunUntil(delegate { return lord.Search != null && lord.Search.Place == 10; }, "floor 10 search");
            lord.Search.Rival = null;
            Harness.RunUntil(delegate { return Harness.Popup<MessagePopup>() != null; }, "refusal message", 6000);
            Harness.Popup<MessagePopup>().OnConfirm();
            // The refused fight ends as a Defeat on the result screen, and the floor stays at 10.
            Harness.RunUntil(delegate { return Result.activeSelf && Text(Result, "TextBattleResult") == "Defeat"; }, "result screen");
            Assert.False(battle.activeSelf);
            Assert.Equal(10, lord.Info.Floor);
            Return();
            Assert.True(menu.gameObject.activeSelf);
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void J18_PvpNoticeShownToDefender()
    {
        // Here the harness client is the defender and the raw connection the attacker, so the
        // notice arrives in the client's UI.
        Harness.Login("j18-defender", "J18Def");
        GameServer.Lord def = Harness.Lord("J18Def");
        def.Info.Floor = 6;
        def.Points = 20;
        using (Raw attacker = new Raw("J18Att"))
        {
            GameServer.Lord att = Harness.Lord("J18Att");
            Strong(att);
            att.Info.Lv = 2;
            att.Info.Floor = 6;
            // The attacker drives the maze protocol by hand: a search, then a PVP request whose
            // reply names the defender found.
            attacker.Ask<PT_CG_Maze_Search_RS>(new PT_CG_Maze_Search_RQ() { m_nFloor = 5 });
            Assert.Equal("J18Def", attacker.Ask<PT_CG_Maze_Pvp_RS>(new PT_CG_Maze_Pvp_RQ()).Name);
        }
        // The attacker's connection is already closed, and the notice still reaches the defender's
        // client as a popup.
        Harness.RunUntil(delegate { return Harness.Popup<MessagePopup>() != null; }, "PVP notice");
        Assert.Contains("J18Att attacked you in the maze: Defeat (-5 points)", Harness.PopupText());
        Assert.Equal(15, def.Points);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J19_MazeRanking()
    {
        using (new Raw("J19Other"))
        {
            GameServer.Lord other = Harness.Lord("J19Other");
            // The other lord is level 7 on floor 41, with only item 1104 equipped and that item
            // set to ANCIENT. The equipment checks below rest on this setup.
            other.Info.Lv = 7;
            other.Info.Floor = 41;
            other.Items.ForEach(i => i.Equip = i.Code == 1104);
            other.Items.Find(i => i.Code == 1104).Beyond = eBeyond.ANCIENT;
            // Floor 40 for the lord against 41 for the other lord puts the other lord ahead in the
            // ranking.
            Enter("J19Lord", l => { l.Info.Lv = 2; l.Info.Floor = 40; });
            MazeMenu maze = Maze();
            GameObject row = T.Prefab("Prefabs/RankListItem", typeof(RankListItem));
            Harness.Children(row, typeof(Text), "TextRank", "TextUserName", "TextFloor");
            MazeRankMenu rank = Screen<MazeRankMenu>("MazeRankMenu", "TextSelUser:Text", "TextRank:Text", "TextUserName:Text", "TextFloor:Text");
            T.Child(rank.gameObject, "CommonScrollList").AddComponent<CommonScrollList>();
            // Two equipment slots, parts 0 and 1, each with a thumbnail and an ancient mark,
            // filled in for whichever lord is selected.
            for (int part = 0; part < 2; part++)
            {
                GameObject slot = T.Child(rank.gameObject, "EquipSlot" + part, typeof(Image));
                T.Child(slot, "ItemThumb", typeof(Image));
                T.Child(slot, "ImageAncient", typeof(Image));
                slot.AddComponent<EquipSlot>().slotIdx = part;
            }
            Harness.Run(2);

            maze.OnClickRank();
            // The ranking counts as loaded once its scroll list holds at least one row.
            Harness.RunUntil(delegate { return rank.gameObject.activeSelf && rank.GetComponentsInChildren<RankListItem>().Length > 0; }, "ranking");
            Harness.Run(2);
            RankListItem[] rows = rank.GetComponentsInChildren<RankListItem>();
            RankListItem mine = rows.First(r => Text(r.gameObject, "TextUserName") == "J19Lord");
            RankListItem theirs = rows.First(r => Text(r.gameObject, "TextUserName") == "J19Other");
            Assert.Equal(Text(mine.gameObject, "TextRank"), Text(rank.gameObject, "TextRank"));
            Assert.Equal("J19Lord", Text(rank.gameObject, "TextUserName"));
            // Floors are shown one below the record: floor 40 reads "39 F" and floor 41 reads "40
            // F".
            Assert.Equal("39 F", Text(rank.gameObject, "TextFloor"));
            Assert.Equal("40 F", Text(theirs.gameObject, "TextFloor"));
            // The lord on the higher floor is listed first.
            Assert.True(Array.IndexOf(rows, theirs) < Array.IndexOf(rows, mine));

            // own gear first, then another lord's with nothing in the second part
            EquipSlot[] slots = rank.GetComponentsInChildren<EquipSlot>();
            mine.OnClickUser();
            Harness.RunUntil(delegate { return Text(rank.gameObject, "TextSelUser") == "J19Lord Lv.2"; }, "own info");
            Harness.Run(2);
            // The lord's own gear fills part 1, whose thumbnail turns white.
            Assert.Equal(Color.white, slots[1].transform.FindChild("ItemThumb").GetComponent<Image>().color);
            theirs.OnClickUser();
            Harness.RunUntil(delegate { return Text(rank.gameObject, "TextSelUser") == "J19Other Lv.7"; }, "lord info");
            Harness.Run(2);
            Assert.Equal(Color.white, slots[0].transform.FindChild("ItemThumb").GetComponent<Image>().color);
            Assert.True(slots[0].transform.FindChild("ImageAncient").gameObject.activeSelf);
            // Part 0 shows the other lord's ancient item, and part 1, empty for that lord, is
            // drawn black.
            Assert.Equal(Color.black, slots[1].transform.FindChild("ItemThumb").GetComponent<Image>().color);

            rank.OnClickBackToMaze();
            Harness.Run(2);
            Assert.True(maze.gameObject.activeSelf);
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void J20_DragonLair()
    {
        // Level 3 with one dragon lair entry left. Strong makes the lord win the Hard fight.
        GameServer.Lord lord = Enter("J20Lord", l => { Strong(l); l.Info.Lv = 3; l.Info.DTombCnt = 1; });
        DragonLairMenu lair = Screen<DragonLairMenu>("DragonLairMenu", "TextCount:Text", "ExtraBtnPage", "TextNeedRuby:Text", "TextFindMagicNormal:Text", "TextFindMagicHard:Text");
        G.ChangeMenu("DragonLairMenu");
        Assert.Equal("Entries 1/3", Text(lair.gameObject, "TextCount"));
        // The extra button page stays hidden while entries remain.
        Assert.False(lair.transform.FindChild("ExtraBtnPage").gameObject.activeSelf);

        lair.OnClickEnter("Hard");
        WaitResult();
        Assert.Equal("Dragon Lair", Text(Menu("BattleMenu"), "TextAreaName"));
        // The Hard win pays 2 rubies, shows no retry button, and uses the last entry, so the count
        // goes from 1 to 0.
        Assert.Contains("Ruby +2", Texts("ObtainReward"));
        Assert.False(Result.transform.FindChild("ExtendButtons").FindChild("ButtonRetry").gameObject.activeSelf);
        Assert.Equal(0, lord.Info.DTombCnt);
        Assert.Equal(lord.Info.Ruby, G.Ruby);
        Return();
        Assert.True(lair.gameObject.activeSelf);
        Assert.Equal("Entries 0/3", Text(lair.gameObject, "TextCount"));
        // With no entries left, the extra button page appears.
        Assert.True(lair.transform.FindChild("ExtraBtnPage").gameObject.activeSelf);

        // no entries left: the error message, no battle
        lair.OnClickEnter("Normal");
        Harness.RunUntil(delegate { return Harness.Popup<MessagePopup>() != null; }, "error message");
        // With 0 entries, the server's error shows as a popup and no battle starts.
        Assert.Equal("No entries left.", Harness.PopupText());
        Assert.False(Menu("BattleMenu").activeSelf);
        Harness.Popup<MessagePopup>().OnConfirm();

        int ruby = lord.Info.Ruby;
        // Refreshing by ruby resets the count to 3 and takes Formula.theFormula.RefreshDTombRuby
        // rubies, and the client's ruby count follows the server.
        lair.OnClickCountRefresh("BY_RUBY");
        Harness.RunUntil(delegate { return Text(lair.gameObject, "TextCount") == "Entries 3/3"; }, "entries refreshed");
        Assert.False(lair.transform.FindChild("ExtraBtnPage").gameObject.activeSelf);
        Assert.Equal(3, lord.Info.DTombCnt);
        Assert.Equal(ruby - Formula.theFormula.RefreshDTombRuby, lord.Info.Ruby);
        Assert.Equal(lord.Info.Ruby, G.Ruby);
        Assert.Empty(Engine.Errors);
    }

    // A second lord on its own game connection (the client holds one session): signs in and creates the lord.
    class Raw : IDisposable
    {
        /// <summary>
        /// Connect replaces both fields, so after the constructor they belong to the game-port
        /// connection.
        /// </summary>
        TcpClient client;
        NetworkStream stream;

        public Raw(string name)
        {
            // The auth port trades the unique key "raw-" plus the name for a token. That
            // connection is then closed, and the game port creates the lord with the token and
            // stays open for Ask and Read.
            Connect(Harness.Server.AuthPort);
            string token = Ask<PT_CA_Auth_Login_RS>(new PT_CA_Auth_Login_RQ() { m_strUniqueKey = "raw-" + name }).m_strToken;
            client.Close();
            Connect(Harness.Server.GamePort);
            Ask<PT_CG_Lord_CreateLord_RS>(new PT_CG_Lord_CreateLord_RQ() { m_strName = name, m_strToken = token });
        }

        void Connect(int port)
        {
            client = new TcpClient(GameServer.Server.Host, port);
            stream = client.GetStream();
            // Reads wait at most 10000 ms. A read that times out throws, so a missing reply fails
            // the test instead of hanging.
            stream.ReadTimeout = 10000;
        }

        public R Ask<R>(FmPacket rq) where R : FmPacket, new()
        {
            // Writes the whole packet, then takes the next packet as the reply. A pushed notice
            // arriving first would fail Read's type check.
            Packet p = new Packet(rq);
            stream.Write(p.GetBuffer(), 0, p.GetPacketLen());
            return Read<R>();
        }

        public R Read<R>() where R : FmPacket, new()
        {
            // The first 4 bytes hold enough of the header for GetPacketLen to give the full
            // length. For a 40-byte packet, 36 more bytes are read starting at offset 4.
            byte[] buf = new byte[10240];
            Fill(buf, 0, 4);
            Fill(buf, 4, buf.GetPacketLen() - 4);
            Packet p = new Packet(buf, 0, buf.GetPacketLen());
            // The packet type must match R's. Any parse error is reported through Assert.Fail.
            Assert.Equal(new R().GetPacketType(), p.GetPacketType());
            return p.Parse<R>((msg, e) => Assert.Fail(msg));
        }

        void Fill(byte[] buf, int at, int n)
        {
            // Read can return fewer bytes than asked for, so the loop continues until n bytes have
            // arrived. A return of 0 or less means the peer closed the connection, and an
            // IOException ends the test.
            while (n > 0)
            {
                int r = stream.Read(buf, at, n);
                if (r <= 0)
                    throw new IOException("closed");
                at += r;
                n -= r;
            }
        }

        public void Dispose()
        {
            // Closing the client also closes its stream.
            client.Close();
        }
    }
}
