// J24-J31: daily missions, mail, shop and store, stat points.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using fmCommon;
using ExtensionMethods;
using T = TitleScene;

/// <summary>
/// Each test logs in a lord through Harness, builds the screen under test from bare GameObjects
/// carrying the children the screen looks up by name, drives it through its click handlers and
/// Harness.Run or RunUntil frames, then checks the client's Global state against the server-side
/// GameServer.Lord.
/// </summary>
public class MissionShopTests
{
    /// <summary>
    /// Shortcut to the Global singleton; the tests read the client's copy of lord state through it
    /// and compare it with the server's.
    /// </summary>
    static Global G { get { return Singleton<Global>.instance; } }

    // A logged-in lord with the prefabs these screens open registered; returns its server state.
    static GameServer.Lord Login(string name)
    {
        // The login key is the lowered name plus "-player", e.g. "J24Lord" gives "j24lord-player".
        Harness.Login(name.ToLower() + "-player", name);
        Harness.CommonPrefabs();
        // Registers the mission row prefab with the children the row and the tests read by name:
        // ButtonComplete, TextContents, TextProcess and a reward cost child.
        GameObject row = T.Prefab("Prefabs/MissionListItem", typeof(MissionListItem));
        T.Child(row, "ButtonComplete", typeof(Image), typeof(Button));
        T.Child(row, "TextContents", typeof(Text));
        T.Child(row, "TextProcess", typeof(Text));
        Harness.Cost(row, "ObtainRewardTextItemReward");
        Harness.Cost(T.Popup<MissionCompletePopup>("Prefabs/MissionCompletePopup").gameObject, "ObtainRewardTextItem");
        T.Child(T.Prefab("Prefabs/MailListItem", typeof(MailListItem)), "TextContents", typeof(Text));
        // Both shop prefabs use ShopListItem with the same image and text children, so ShopRow
        // finds a row in either shop.
        foreach (string path in new[] { "Prefabs/PointShopListItem", "Prefabs/GoodsShopListItem" })
        {
            row = T.Prefab(path, typeof(ShopListItem));
            Harness.Children(row, typeof(Image), "ImageFrame", "ImageThumb", "ImageIcon", "ImageGoods");
            Harness.Children(row, typeof(Text), "TextName", "TextPrice");
        }
        // Harness.Lord returns the server-side lord, which the tests edit directly to set up a
        // case and read back to check what the server stored.
        return Harness.Lord(name);
    }

    // A screen root with its component and named children (name or name:Type), activated.
    static C Screen<C>(params string[] children) where C : Component
    {
        // The root starts inactive so that the component's Awake and OnEnable run only at the
        // SetActive(true) below, after every named child exists.
        GameObject root = T.Inactive(typeof(C).Name);
        C c = root.AddComponent<C>();
        foreach (string child in children)
        {
            // A child spec such as "TextSealCount:Text" splits into a name and a type: "List" adds
            // CommonScrollList, "Text" adds Text, any other suffix adds Image, and a spec with no
            // colon gives a bare child.
            string[] p = child.Split(':');
            GameObject go = T.Child(root, p[0]);
            if (p.Length > 1)
                go.AddComponent(p[1] == "List" ? typeof(CommonScrollList) : p[1] == "Text" ? typeof(Text) : typeof(Image));
        }
        root.SetActive(true);
        return c;
    }

    // The bottom menu with a mission badge (RedAlertScript), as MissionMenu and MissionChecker find it.
    static RedAlertScript Badge()
    {
        // Built inactive and activated only after the badge and its Text child exist, so the
        // badge's activation code finds them.
        GameObject bottom = T.Inactive("StaticBottomMenu");
        GameObject badge = T.Child(bottom, "MissionBadge", typeof(Image), typeof(RedAlertScript));
        badge.GetComponent<RedAlertScript>().CompletedMission = true;
        T.Child(badge, "Text", typeof(Text));
        bottom.SetActive(true);
        return badge.GetComponent<RedAlertScript>();
    }

    /// <summary>
    /// Rows come back in hierarchy order, which is why J24 and J25 can check which mission sits
    /// last.
    /// </summary>
    static List<MissionListItem> Rows(MissionMenu menu) { return menu.GetComponentsInChildren<MissionListItem>().ToList(); }

    /// <summary>
    /// Matches on the rdMission code held by the row; List.Find returns null when no row has that
    /// code.
    /// </summary>
    static MissionListItem Row(MissionMenu menu, int code) { return Rows(menu).Find(r => ((rdMission)r.GetData()).Code == code); }

    /// <summary>
    /// Uses First, so a missing shop code throws instead of returning null.
    /// </summary>
    static ShopListItem ShopRow(ShopMenu menu, int code) { return menu.GetComponentsInChildren<ShopListItem>().First(r => ((fmDataShop)r.GetData()).Code == code); }

    static ShopMenu Shop()
    {
        // Fills the menu with every row of the shop data table, opens it at shop index 1, and runs
        // 3 frames so the list rows get built before the test reads them.
        ShopMenu menu = Screen<ShopMenu>("Tab", "CommonScrollList:List", "SealShop", "TextSealCount:Text");
        List<fmDataShop> list = Singleton<DataTable>.instance.Table.Find<fmDataShop>(eFmDataType.shop).Values.ToList();
        menu.InitUIData(new ShopMenu.InitData { initShopIdx = 1, shop = list });
        Harness.Run(3);
        return menu;
    }

    /// <summary>
    /// The menu gets no init data here; it builds its list itself on activation, so callers run
    /// frames before reading rows.
    /// </summary>
    static MissionMenu Missions() { return Screen<MissionMenu>("CommonScrollList:List", "TextNeedRuby:Text", "TextNotAvailAds:Text"); }

    [Fact]
    public void J24_MissionList()
    {
        // The first login only raises the server lord to Lv 3; logging in again makes the client
        // start from that level, which the +180 reward below relies on.
        Login("J24Lord").Info.Lv = 3;
        GameServer.Lord lord = Login("J24Lord");
        // These are server-side counters only, so the first list still shows "0/3" for mission 1
        // until the client fetches again.
        lord.Missions.Find(r => r.Code == 1).Condition = 2;
        lord.Missions.Find(r => r.Code == 4).Condition = 1;
        lord.Missions.Find(r => r.Code == 9).Complete = true;

        // refresh time left: the list the client has
        MissionMenu menu = Missions();
        Harness.Run(3);
        Assert.Equal(9, Rows(menu).Count);
        Assert.Equal("0/3", Harness.Text(Row(menu, 1), "TextProcess"));
        Assert.Equal("-10", Harness.Text(menu, "TextNeedRuby"));
        Assert.StartsWith("Refreshes 3/3, next in 23h 5", Harness.Text(menu, "TextNotAvailAds"));

        // refresh time passed: fetched again
        menu.gameObject.SetActive(false);
        // With the menu inactive, zero seconds left is forced on the client; reactivating the menu
        // then makes it fetch, and the server's Condition 2 shows up as "2/3".
        G.MissionBase = new rdMissionBase() { RemainSec = 0, RefreshCnt = 3 };
        menu.gameObject.SetActive(true);
        Harness.RunUntil(() => Rows(menu).Count == 9 && Harness.Text(Row(menu, 1), "TextProcess") == "2/3", "fetched list");
        MissionListItem explore = Row(menu, 3), maze = Row(menu, 4);
        Assert.Equal("Win 3 explore battles", Harness.Text(explore, "TextContents"));
        Assert.Equal(" +180", Harness.Text(explore, "Text"));   // LEVELPER 20% of Lv 3's 900 EXP
        // Explore has count 0, so its complete button stays hidden, while maze's count of 1 shows
        // it; completed mission 9 is sorted to the last row.
        Assert.False(explore.FindComponentInChild("ButtonComplete").activeSelf);
        Assert.Equal(" +5", Harness.Text(maze, "Text"));
        Assert.True(maze.FindComponentInChild("ButtonComplete").activeSelf);
        Assert.Equal(9, ((rdMission)Rows(menu).Last().GetData()).Code);
        Assert.True(G.MissionRefreshRemainTime.TotalHours > 23);

        // under a second left of the server's day: the time left is rounded up, never 0 with the old list
        lord.MissionReset = DateTime.Now.AddMilliseconds(900);
        menu.gameObject.SetActive(false);
        G.MissionBase = new rdMissionBase() { RemainSec = 0, RefreshCnt = 3 };
        // Keeps the object that was sent, so the wait below ends on a new MissionBase object
        // arriving rather than on a field changing.
        rdMissionBase asked = G.MissionBase;
        menu.gameObject.SetActive(true);
        Harness.RunUntil(() => G.MissionBase != asked, "fetched again");
        Assert.NotEqual(0, G.MissionBase.RemainSec);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J25_CompleteMission()
    {
        GameServer.Lord lord = Login("J25Lord");
        lord.Info.Exp = 400;   // +100 EXP: Lv 1 -> 3
        lord.Missions.Find(r => r.Code == 6).Condition = 1;
        // Set on both the server and the client list, so the badge counts 1 reached mission and
        // the server accepts the completion.
        G.MissionList.Find(r => r.Code == 6).Condition = 1;
        RedAlertScript badge = Badge();
        Assert.Equal("1", Harness.Text(badge, "Text"));

        MissionMenu menu = Missions();
        Harness.Run(3);
        // Completing gives +100 EXP on top of 400, raising the lord to Lv 3. The mission moves to
        // the last row with its button disabled, the badge hides because nothing reached is left,
        // and one "Level up!" slide shows for each of the two levels gained.
        Row(menu, 6).OnClickComplete();
        Harness.RunUntil(() => Harness.Popup<MissionCompletePopup>() != null, "mission complete popup");
        Harness.Run(2);
        Assert.Equal(" +100", Harness.PopupText());
        Assert.Equal(3, G.LordLevel);
        Assert.Equal(3, lord.Info.Lv);
        Assert.Equal(11, G.LordStat.Point);
        Assert.True(lord.Missions.Find(r => r.Code == 6).Complete);
        MissionListItem last = Rows(menu).Last();
        Assert.Equal(6, ((rdMission)last.GetData()).Code);
        Assert.False(last.FindComponentInChild<Button>("ButtonComplete").interactable);
        Assert.False(badge.GetComponent<Image>().enabled);
        Harness.RunUntil(() => Harness.Slides().Length == 2, "two level-up messages");
        Assert.All(Harness.Slides(), s => Assert.Equal("Level up!", s));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J26_RefreshMissions()
    {
        GameServer.Lord lord = Login("J26Lord");
        // Only the client's count changes; the free refresh below replaces the list, so mission 1
        // reads "0/3" again.
        G.MissionList.Find(r => r.Code == 1).Condition = 2;
        MissionMenu menu = Missions();
        Harness.Run(3);
        Assert.Equal("2/3", Harness.Text(Row(menu, 1), "TextProcess"));

        menu.OnClickRefresh("Free");
        // A free refresh lowers the count from 3 to 2 and leaves rubies at 500; the ruby refresh
        // after it costs 10 (500 to 490) and leaves the free count at 2.
        Harness.RunUntil(() => G.MissionBase.RefreshCnt == 2 && Rows(menu).Count == 9, "free refresh");
        Harness.Run(2);
        Assert.Equal("0/3", Harness.Text(Row(menu, 1), "TextProcess"));
        Assert.Equal(2, lord.RefreshCnt);
        Assert.Equal(500, G.Ruby);

        menu.OnClickRefresh("Ruby");
        Harness.RunUntil(() => G.Ruby == 490, "ruby refresh");
        Assert.Equal(490, lord.Info.Ruby);
        Assert.Equal(2, lord.RefreshCnt);
        Assert.Equal(9, Rows(menu).Count);
        Assert.StartsWith("Refreshes 2/3", Harness.Text(menu, "TextNotAvailAds"));

        // no free refresh left on the server: refused, the list and rubies kept
        lord.RefreshCnt = 0;
        List<rdMission> missions = lord.Missions;
        Harness.Refused(delegate { menu.OnClickRefresh("Free"); }, "No free refreshes left.", "무료 새로고침 횟수가 없습니다.");
        Assert.Equal(0, lord.RefreshCnt);
        Assert.Equal(490, lord.Info.Ruby);
        Assert.Equal(2, G.MissionBase.RefreshCnt);
        Assert.Same(missions, lord.Missions);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J27_MissionCounting()
    {
        GameServer.Lord lord = Login("J27Lord");
        RedAlertScript badge = Badge();
        // Read a mission's Condition by code from the server's list and from the client's list.
        Func<int, int> server = code => lord.Missions.Find(r => r.Code == code).Condition;
        Func<int, int> client = code => G.MissionList.Find(r => r.Code == code).Condition;

        // combine (target 1), sell 2 (target 2), explore (target 3): two reached
        Immortal<MissionChecker>.instance.Hash(eMission.Combine, 0, eMission.ITEM_SELL, 2, eMission.ExploreClear, 0);
        // The client counts at once: mission 7 reaches 1, mission 2 reaches 2 and mission 3
        // reaches 1, so the badge shows the two reached missions, and the server catches up over
        // later frames.
        Assert.Equal(new[] { 1, 2, 1 }, new[] { client(7), client(2), client(3) });
        Assert.Equal("2", Harness.Text(badge, "Text"));
        Harness.RunUntil(() => server(7) == 1 && server(2) == 2 && server(3) == 1, "server keeps the counters");
        Harness.RunUntil(() => Harness.Slides().Length == 2, "mission complete messages");
        Assert.All(Harness.Slides(), s => Assert.Equal("Mission complete!", s));

        // a reached mission is not counted again
        Immortal<MissionChecker>.instance.Hash(eMission.Combine, 0, eMission.ExploreClear, 0);
        Assert.Equal(1, client(7));
        Harness.RunUntil(() => server(3) == 2, "second count");
        Assert.Equal(1, server(7));
        Assert.True(Immortal<NetworkBehaviour>.instance.isConnectedGame);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J28_Mail()
    {
        GameServer.Lord lord = Login("J28Lord");
        // Each Insert at index 0 goes in front, so J28Other comes first; a row shows its mail as
        // JSON, with Result as a number.
        lord.Mails.Insert(0, new rdMail() { Name = "J28Rival", Result = eBattleResult.WIN, Point = 10 });
        lord.Mails.Insert(0, new rdMail() { Name = "J28Other", Result = eBattleResult.LOSE, Point = -5 });

        MailMenu menu = Screen<MailMenu>("CommonScrollList:List");
        Harness.RunUntil(() => menu.GetComponentsInChildren<MailListItem>().Length == 2, "mail rows");
        Harness.Run(2);
        MailListItem[] rows = menu.GetComponentsInChildren<MailListItem>();
        Assert.Equal("{\"Name\":\"J28Other\",\"Result\":0,\"Point\":-5}", Harness.Text(rows[0], "TextContents"));
        Assert.Contains("\"Name\":\"J28Rival\"", Harness.Text(rows[1], "TextContents"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J29_Shop()
    {
        GameServer.Lord lord = Login("J29Lord");
        // The point box costs 10, so 15 points buys it once and leaves 5, which is too few for the
        // refused second try.
        lord.Points = 15;
        ShopMenu menu = Shop();
        Assert.Equal(5, menu.GetComponentsInChildren<ShopListItem>().Length);

        // gold pack for 10 rubies
        ShopListItem gold = ShopRow(menu, 5);
        Assert.Equal("10000 Gold Pack", Harness.Text(gold, "TextName"));
        Assert.Equal("10", Harness.Text(gold, "TextPrice"));
        // Costs 10 rubies (500 to 490) and adds 10000 gold, taking 1000000 to 1010000 on both
        // client and server.
        gold.OnClickPurchase();
        Harness.RunUntil(() => G.Ruby == 490, "gold pack");
        Assert.Equal(1010000, G.Gold);
        Assert.Equal(1010000, lord.Info.Gold);
        Assert.Equal(490, lord.Info.Ruby);

        // point box for 10 maze points: an item
        int items = G.ItemList.Count;
        ShopRow(menu, 4).OnClickPurchase();
        Harness.RunUntil(() => Harness.Popup<ItemPreviewScript>() != null, "item preview");
        Harness.Run(2);
        Assert.Equal(5, lord.Points);
        Assert.Equal(items + 1, G.ItemList.Count);
        Assert.Equal(items + 1, lord.Items.Count);
        rdItem item = G.ItemList.Last();
        Assert.Equal(1101, item.Code);
        Assert.Equal(eGrade.Rare, item.Grade);
        Assert.Contains(item.GetNameString(), Harness.PopupText());
        Harness.RunUntil(() => Harness.Slides().Length == 2, "purchase messages");
        // The two slides come in this order, the gold pack's message first.
        Assert.Equal(new[] { "Gold Pack purchased!", "Purchase complete!" }, Harness.Slides());

        // the box again with 5 points: refused, nothing paid or granted
        Harness.Refused(ShopRow(menu, 4).OnClickPurchase, "Not enough points.", "포인트가 부족합니다.");
        Assert.Equal(5, lord.Points);
        Assert.Equal(items + 1, lord.Items.Count);
        Assert.Equal(items + 1, G.ItemList.Count);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J30_StorePurchase()
    {
        GameServer.Lord lord = Login("J30Lord");
        ShopMenu menu = Shop();
        // The ruby tab lists 2 rows; row code 1 shows the store product id and its store price.
        menu.OnToggleRubyShop(true);
        Harness.Run(3);
        ShopListItem ruby = ShopRow(menu, 1);
        Assert.Equal(2, menu.GetComponentsInChildren<ShopListItem>().Length);
        Assert.Equal("ruby_100 ", Harness.Text(ruby, "TextName"));
        Assert.Equal("USD 1.00", Harness.Text(ruby, "TextPrice"));

        // not paid: the store's error and a cancel
        lord.IabToken = "stale";
        ruby.OnClickPurchase();
        Harness.RunUntil(() => lord.IabToken == null, "cancel");
        Assert.Equal("Purchase not paid(1)", Harness.PopupText());
        Harness.Popup<MessagePopup>().OnConfirm();
        Assert.Equal(500, G.Ruby);

        // GoogleIAB.paid is static, so the finally resets it and later tests see an unpaid store
        // again.
        try
        {
            Prime31.GoogleIAB.paid = true;
            ruby.OnClickPurchase();
            Harness.RunUntil(() => Harness.Popup<MessagePopup>() != null, "purchase message");
        }
        finally
        {
            Prime31.GoogleIAB.paid = false;
        }
        // A paid purchase adds 100 rubies (500 to 600), marks the lord as a payer, clears the
        // token and logs the product's consumption.
        Assert.Equal("100 루비 구매 완료!", Harness.PopupText());
        Assert.Equal(600, G.Ruby);
        Assert.Equal(600, lord.Info.Ruby);
        Assert.True(lord.Info.Payment);
        Assert.Null(lord.IabToken);
        Assert.Contains("Consume Product : ruby_100", Harness.Log);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J31_StatPoints()
    {
        GameServer.Lord lord = Login("J31Lord");
        // Built inactive with each StatPointItem's szStatKind set before activation, so the rows
        // know their stat when the menu first fills them.
        GameObject root = T.Inactive("LordStatMenu");
        LordStatMenu menu = root.AddComponent<LordStatMenu>();
        T.Child(root, "TextRemainPoints", typeof(Text));
        T.Child(root, "ButtonSaveStat");
        Dictionary<string, StatPointItem> rows = new Dictionary<string, StatPointItem>();
        foreach (string kind in new[] { "ATK", "DEF", "HP" })
        {
            GameObject go = T.Child(root, "Stat" + kind);
            T.Child(go, "TextStatLV", typeof(Text));
            T.Child(go, "ButtonMinus");
            T.Child(go, "ButtonPlus");
            rows[kind] = go.AddComponent<StatPointItem>();
            rows[kind].szStatKind = kind;
        }
        root.SetActive(true);
        Harness.Run(2);
        Assert.Equal("Stat Points : 5", Harness.Text(menu, "TextRemainPoints"));

        // A minus with nothing added does nothing; plus, plus, minus leaves ATK at 1 and HP gets
        // 1, so 5 - 2 = 3 points remain, and ATK's minus button shows while the addition is
        // unsaved.
        rows["ATK"].OnClickMinus();   // nothing added yet: no effect
        rows["ATK"].OnClickPlus();
        rows["ATK"].OnClickPlus();
        rows["ATK"].OnClickMinus();
        rows["HP"].OnClickPlus();
        Harness.Run(2);
        Assert.Equal("Stat Points : 3", Harness.Text(menu, "TextRemainPoints"));
        Assert.Equal("1", Harness.Text(rows["ATK"], "TextStatLV"));
        Assert.True(rows["ATK"].FindComponentInChild("ButtonMinus").activeSelf);

        // After saving, the server holds ATK 1, DEF 0, HP 1 and 3 points; HP's minus hides because
        // nothing is pending, and the save button stays visible.
        menu.OnClickSave();
        Harness.RunUntil(() => G.LordStat.Point == 3, "stat saved");
        Assert.Equal(new[] { 1, 0, 1, 3 }, new[] { lord.Stat.Atk, lord.Stat.Def, lord.Stat.Hp, lord.Stat.Point });
        Assert.Equal(1, G.LordStat.Atk);
        Assert.Equal(1, G.LordStat.Hp);
        Assert.Equal("1", Harness.Text(rows["HP"], "TextStatLV"));
        Assert.False(rows["HP"].FindComponentInChild("ButtonMinus").activeSelf);
        Assert.True(menu.FindComponentInChild("ButtonSaveStat").activeSelf);
        Assert.Empty(Engine.Errors);
    }
}
