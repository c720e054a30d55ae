// J4-J6, J32, J33: the home screen and header, item preview, menus, stat summary, language.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using fmCommon;
using fmCommon.Battle;
using ExtensionMethods;
using T = TitleScene;

public class HomeTests
{
    static Global G { get { return Singleton<Global>.instance; } }
    static LanguageManager Lang { get { return Singleton<LanguageManager>.instance; } }

    // MainScene for the lord (created first if change is given, then changed on the server), with the popups these jobs open.
    static GameServer.Lord Enter(string name, Action<GameServer.Lord> change = null)
    {
        // The account id comes from the name: "J4Lord" gives "j4lord-player". Repeated calls for
        // one name, as in J6, reuse the same account and lord.
        string id = name.ToLower() + "-player";
        // A first login runs only when a change must be made and the lord does not exist yet,
        // because change edits the server's record. J6's second Enter finds the lord and skips it.
        if (change != null && Harness.Lord(name) == null)
            Harness.Login(id, name);
        // Changes go to the server's state before the login below, which loads them into the
        // client.
        if (change != null)
            change(Harness.Lord(name));
        // MainScene is built with these five plain menus, inactive under Harness.Menus. J32 adds
        // LordInfoMenu there itself.
        Harness.Login(id, name, delegate { Harness.MainScene("InventoryRootMenu", "MissionMenu", "MailMenu", "MazeMenu", "DragonLairMenu"); });
        Harness.CommonPrefabs();
        // SettingPopup prefab with a LangPanel toggle group. Each language toggle is wired to
        // OnToggleChild, as the scene would wire it.
        SettingPopup setting = T.Popup<SettingPopup>("Prefabs/SettingPopup");
        GameObject panel = T.Child(setting.gameObject, "LangPanel", typeof(ToggleGroup));
        foreach (string lang in new[] { "English", "Korean" })
        {
            Toggle toggle = T.Child(panel, "Toggle" + lang, typeof(Toggle)).GetComponent<Toggle>();
            // Toggles start off, so joining the group here turns no other toggle off.
            toggle.group = panel.GetComponent<ToggleGroup>();
            toggle.onValueChanged.AddListener(setting.OnToggleChild);
        }
        // A UIText bound to token96. J33 reads it to see each language switch relabel the popup.
        T.Child(setting.gameObject, "TextTitle", typeof(UIText)).GetComponent<UIText>().LocaleToken = "token96";
        // The row prefab the stat summary pages fill, read back through TextKind and TextValue.
        GameObject row = T.Prefab("Prefabs/StatSummaryItem", typeof(StatSummaryItem));
        T.Child(row, "Image", typeof(Image));
        Harness.Children(row, typeof(Text), "TextKind", "TextValue");
        return Harness.Lord(name);
    }

    static void EquipSets(GameServer.Lord l)
    {
        // Equips exactly the items with codes 1104 and 1202 and takes every other item off. J5
        // finds its sword by code 1104.
        foreach (rdItem it in l.Items)
            it.Equip = it.Code == 1104 || it.Code == 1202;
    }

    static List<string> Rows<R>(GameBehaviour c, string container) where R : Component
    {
        // Each row becomes "kind | value" from its TextKind and TextValue texts, in hierarchy
        // order.
        return c.FindComponentInChild(container).GetComponentsInChildren<R>().Select(r => Harness.Text(r, "TextKind") + " | " + Harness.Text(r, "TextValue")).ToList();
    }

    // The menus shown: the home menu and the open menus under Harness.Menus.
    static string Shown()
    {
        List<string> names = new List<string>();
        // The home menu sits outside Harness.Menus, so it is checked on its own.
        if (Harness.Home.gameObject.activeSelf)
            names.Add("HomeMenu");
        foreach (Transform t in Harness.Menus)
            if (t.gameObject.activeSelf && t.name != "StaticBottomMenu")
                names.Add(t.name);
        return string.Join(",", names);
    }

    static RedAlertScript Badge(bool points)
    {
        // Built inactive and activated only after its flags are set, so the badge's Awake and
        // OnEnable run with them.
        GameObject go = T.Inactive("Badge");
        go.transform.SetParent(StaticBottomMenu.instance.transform);
        go.AddComponent<Image>();
        RedAlertScript badge = go.AddComponent<RedAlertScript>();
        // True makes a badge for unspent stat points, false one for completed missions. J4 expects
        // "5" and "2" on them.
        badge.RemainStat = points;
        badge.CompletedMission = !points;
        T.Child(go, "Text", typeof(Text));
        go.SetActive(true);
        return badge;
    }

    [Fact]
    public void J4_HomeAndHeader()
    {
        GameServer.Lord lord = Enter("J4Lord", delegate(GameServer.Lord l)
        {
            // 1234567 gold shows in the header as "1.23M".
            l.Info.Gold = 1234567;
            // 25 exp at level 1 shows as "25%" with the bar filled to 0.25.
            l.Info.Exp = 25;
            // With the item of code 1200 taken off, the assertions expect slot 1 to show in black.
            l.Items.Find(r => r.Code == 1200).Equip = false;
            // With these two missions' Condition at 99, the mission badge shows 2.
            l.Missions[0].Condition = l.Missions[1].Condition = 99;
        });
        RedAlertScript points = Badge(true), missions = Badge(false);
        Harness.Run(2);

        // The expected stats come from the same fmAbility, fed the server's level, stats and
        // items, so no stat value is hard-coded; the next assertion only checks they are positive.
        fmAbility ab = new fmAbility(lord.Info.Lv, lord.Stat, lord.Items);
        Assert.Equal(new[] { ab.DP_DPS, ab.DP_DEF, ab.DP_HP }.Select(v => v.ToString()),
            new[] { "TextValueAtk", "TextValueDef", "TextValueHp" }.Select(n => Harness.Text(Harness.Home, n)));
        Assert.True(ab.DP_DPS > 0 && ab.DP_DEF > 0 && ab.DP_HP > 0);
        EquipSlot[] slots = Harness.Home.GetComponentsInChildren<EquipSlot>();
        Assert.Equal(Color.white, slots[0].FindComponentInChild<Image>("ItemThumb").color);   // the sword
        Assert.Equal(Color.black, slots[1].FindComponentInChild<Image>("ItemThumb").color);   // no blessing: silhouette
        Assert.True(Harness.Home.FindComponentInChild("TextStatAlert").activeSelf);

        ResourcePanel header = (ResourcePanel)UnityEngine.Object.FindObjectOfType(typeof(ResourcePanel));
        // Gold, stone and ruby in the order of TextGold, TextStone and TextRuby. A new lord has
        // 1000 stone and 500 ruby.
        Assert.Equal(new[] { "1.23M", "1000", "500" }, header.resources.Select(r => r.text));
        Assert.Equal("J4Lord", Harness.Text(header, "TextNickname"));
        Assert.Equal("Lv.1", Harness.Text(header, "TextLV"));
        Assert.Equal("25%", Harness.Text(header, "TextExpRate"));
        Assert.Equal(0.25f, header.FindComponentInChild<Image>("ImageExpBar").fillAmount);
        // A new lord's 5 unspent stat points, the same 5 that J32 sees on the server.
        Assert.Equal("5", Harness.Text(points, "Text"));
        Assert.Equal("2", Harness.Text(missions, "Text"));
        Assert.True(missions.GetComponent<Image>().enabled);

        // the sword taken off: its slot shows the silhouette once the home menu shows again
        rdItem sword = G.ItemList.Find(r => r.Equip && r.Parts == eParts.WEAPON);
        // SetEquip changes only the client's item. The slot shows the change once the home menu is
        // switched off and on again, which the next lines do.
        sword.SetEquip(false);
        Assert.False(sword.Equip);
        Harness.Home.gameObject.SetActive(false);
        Harness.Home.gameObject.SetActive(true);
        Harness.Run(2);
        Assert.Equal(Color.black, slots[0].FindComponentInChild<Image>("ItemThumb").color);

        // the short form after a subtraction that empties the top limb, or from a number written
        // with a zero limb in front
        UnlimitedNumber less = new UnlimitedNumber("1000000000000000000") - new UnlimitedNumber("1");
        Assert.Equal("999999999999999999", less.strNumber);
        Assert.Equal("999.99bb", less.ToString());
        // Leading zeros are ignored, and 5 − 7 gives "0" rather than a negative number.
        Assert.Equal("0", (new UnlimitedNumber("0000000000000000000005") - new UnlimitedNumber("7")).strNumber);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J5_ItemPreview()
    {
        GameServer.Lord lord = Enter("J5Lord", EquipSets);
        rdItem sword = lord.Items.Find(r => r.Code == 1104);
        // Tapping slot 0, the sword EquipSets put on, opens the item preview popup after a few
        // frames.
        Harness.Home.GetComponentsInChildren<EquipSlot>()[0].OnClickCurrent();
        Harness.Run(3);
        ItemPreviewScript popup = Harness.Popup<ItemPreviewScript>();
        string name = Harness.Text(popup, "TextItemName");
        // The name text is rich text: colour tags around the name, the level, the grade and, on
        // its last line, the element.
        Assert.Contains("Rune Weapon</color>\n<color=red>Lv.21</color>", name);
        Assert.Contains(">Epic</color>", name);
        Assert.EndsWith("\n<color=#49defd>Water</color>", name);

        List<string> baseRows = Rows<ItemOptionItem>(popup, "BaseOptContainer");
        Assert.Equal(2, baseRows.Count);
        Assert.Equal("ATK | 20~32", baseRows[0]);
        Assert.Matches(">Critical</color> \\| .*>\\+5%</color>", baseRows[1]);

        List<string> added = Rows<ItemOptionItem>(popup, "AddOptContainer");
        // One row per added option plus two more. All but the last option row are checked by kind;
        // the last row and the two extra rows are the set lines.
        Assert.Equal(sword.AddOpts.Count + 2, added.Count);
        for (int i = 0; i < sword.AddOpts.Count - 1; i++)
            Assert.Contains(Lang.Get(sword.AddOpts[i].Kind.ToString()) + "</color>", added[i]);
        // The set heading has an empty value, the 2-item bonus row is green and the 3-item bonus
        // row grey, as the rows read with the two items EquipSets puts on.
        Assert.Equal(new[] { "<color=#50ff2F>Set: Luck</color> | ",
            "<color=green>   2 Set-Set: Luck</color> | <color=green>   5</color>",
            "<color=grey>   3 Set-Set: Luck</color> | <color=grey>   10</color>" }, added.Skip(sword.AddOpts.Count - 1));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J6_Menus()
    {
        // A new lord at level 1, below both level gates checked next.
        Enter("J6Lord");
        MenuDepthController ctrl = G.MenuCtrl;
        StaticBottomMenu bottom = StaticBottomMenu.instance;
        Harness.Home.onClickMenuButton("MazeMenu");
        Assert.Equal("Opens at level 2.", Harness.PopupText());
        Harness.Popup<MessagePopup>().OnConfirm();
        Harness.Home.onClickMenuButton("DragonLairMenu");
        Assert.Equal("Opens at level 3.", Harness.PopupText());
        Harness.Popup<MessagePopup>().OnConfirm();
        // OptionMenu opens SettingPopup instead of a menu. Cancelling it leaves no popup, and the
        // home menu is still shown.
        Harness.Home.onClickMenuButton("OptionMenu");
        Harness.Popup<SettingPopup>().OnCancel();
        Assert.Null(Harness.Popup<PopupWindow>());
        Assert.Equal("HomeMenu", Shown());

        Harness.Home.onClickMenuButton("InventoryRootMenu");
        Assert.Equal("InventoryRootMenu", Shown());
        Assert.True(bottom.gameObject.activeSelf);
        bottom.onClickMenuButton("MissionMenu");
        G.ChangeMenu("MailMenu");
        Assert.Equal("MailMenu", Shown());
        // Back pops only the top menu, so MissionMenu, opened before MailMenu, shows again.
        ctrl.Back();
        Assert.Equal("MissionMenu", Shown());
        ctrl.ChangeMenu("MailMenu");
        ctrl.ChangeMenu("InventoryRootMenu");   // deeper in the stack: back to it
        Assert.Equal("InventoryRootMenu", Shown());
        ctrl.ChangeMenu("MailMenu");
        // BackTo pops every menu above InventoryRootMenu.
        ctrl.BackTo("InventoryRootMenu");
        Assert.Equal("InventoryRootMenu", Shown());
        ctrl.Back();
        Assert.Equal("HomeMenu", Shown());
        bottom.onClickMenuButton("MissionMenu");
        ctrl.ChangeMenu("MailMenu");
        // ReturnHome empties the stack. The Back after the next MailMenu then lands on the home
        // menu, not on MissionMenu.
        bottom.ReturnHome();
        Assert.Equal("HomeMenu", Shown());
        ctrl.ChangeMenu("MailMenu");
        ctrl.Back();
        Assert.Equal("HomeMenu", Shown());

        // from level 3 both gates open
        Enter("J6Lord", l => l.Info.Lv = 3);
        Harness.Home.onClickMenuButton("DragonLairMenu");
        Assert.Equal("DragonLairMenu", Shown());
        Harness.Home.onClickMenuButton("MazeMenu");
        Assert.Equal("MazeMenu", Shown());
        Assert.Null(Harness.Popup<PopupWindow>());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J32_StatSummary()
    {
        GameServer.Lord lord = Enter("J32Lord", EquipSets);
        // LordInfoMenu is built inactive with its three pages and a LordStatMenu child, then
        // parented under Harness.Menus so the bottom menu can open it.
        GameObject info = T.Inactive("LordInfoMenu");
        Harness.Children(info, null, "Page1", "Page2", "Page3");
        GameObject stat = T.Child(info, "LordStatMenu");
        T.Child(stat, "TextRemainPoints", typeof(Text));
        T.Child(stat, "ButtonSaveStat");
        stat.AddComponent<LordStatMenu>();
        LordInfoMenu menu = info.AddComponent<LordInfoMenu>();
        info.transform.SetParent(Harness.Menus);
        StaticBottomMenu.instance.onClickMenuButton("LordInfoMenu");
        Harness.Run(3);

        Dictionary<eOption, fmOption> dic;
        // Expected values come from fmAbility's option dictionary for the same level, stats and
        // items.
        new fmAbility(lord.Info.Lv, lord.Stat, lord.Items).TryGetRefDic(out dic);
        List<string> rows = Rows<StatSummaryItem>(menu, "Page1");
        // Page1 holds all 31 rows: row 0 is min damage, row 12 max HP, rows 14 to 16 the set
        // heading and two blank rows, and row 17 soldiers. Page2 stays empty.
        Assert.Equal(31, rows.Count);
        // Values use one decimal place, so 12.36 shows as "12.4".
        Assert.Equal(string.Format("Min Damage | {0:0.0}", dic[eOption.MINDAMAGE].Value), rows[0]);
        Assert.Equal(string.Format("Max HP | {0:0.0}", dic[eOption.MAXHP].Value), rows[12]);
        Assert.Equal(new[] { "<color=#50ff2F>Set: Luck</color> | +5 Set", " | ", " | " }, rows.Skip(14).Take(3));
        Assert.Equal("Soldiers | 0.0", rows[17]);
        Assert.Empty(Rows<StatSummaryItem>(menu, "Page2"));

        // a pending point shows at once, unsaved
        stat.SendMessage("StatPlus", "ATK");
        Harness.Run(3);
        // The expected stats are the server's with ATK one higher, as the pending point makes them
        // on screen.
        rdStat plus = new rdStat() { Atk = lord.Stat.Atk + 1, Def = lord.Stat.Def, Hp = lord.Stat.Hp };
        new fmAbility(lord.Info.Lv, plus, lord.Items).TryGetRefDic(out dic);
        rows = Rows<StatSummaryItem>(menu, "Page1");
        Assert.Equal(31, rows.Count);
        Assert.Equal(string.Format("Min Damage | {0:0.0}", dic[eOption.MINDAMAGE].Value), rows[0]);
        // 5 unspent points minus the one pending point leaves 4.
        Assert.Equal("Stat Points : 4", Harness.Text(stat.GetComponent<LordStatMenu>(), "TextRemainPoints"));
        Assert.Equal(0, lord.Stat.Atk);
        Assert.Equal(5, lord.Stat.Point);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J33_Language()
    {
        Enter("J33Lord");
        Harness.Home.onClickMenuButton("OptionMenu");
        SettingPopup popup = Harness.Popup<SettingPopup>();
        Toggle en = popup.FindComponentInChild<Toggle>("ToggleEnglish"), ko = popup.FindComponentInChild<Toggle>("ToggleKorean");
        Assert.True(en.isOn);
        Assert.Equal("Attack", Harness.Text(popup, "TextTitle"));
        // Going through the stub's Toggle: the group turns English off, and OnToggleChild switches
        // the language, which relabels TextTitle.
        ko.isOn = true;
        Assert.False(en.isOn);
        Assert.Equal(SystemLanguage.Korean, Lang.CurrentLanguage);
        Assert.Equal("공격력", Harness.Text(popup, "TextTitle"));
        Assert.Empty(Engine.Errors);

        // the default language's file unreadable: no endless retry, the loaded texts stay
        string english = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources/Language/English");
        // With the English language file moved away, switching to English must return without
        // retrying forever. Korean stays current with its texts loaded.
        System.IO.File.Move(english, english + ".off", true);
        try
        {
            Lang.CurrentLanguage = SystemLanguage.English;
        }
        finally
        {
            // The file is put back in finally, so later tests can load English.
            System.IO.File.Move(english + ".off", english);
        }
        Assert.Equal(SystemLanguage.Korean, Lang.CurrentLanguage);
        Assert.Equal("공격력", Lang.Get("token96"));

        // texts read from CSV keep their commas, quotes and backslashes
        LanguageData csv = new LanguageData();
        // Only the first comma separates key from text. The rest of the line, commas, quotes and
        // backslashes included, is kept as written.
        csv.LoadDataFromCSV("token1,Hello, \"Hero\"\ntoken2,C:\\data\n");
        Assert.Equal("Hello, \"Hero\"", csv.FindValue("token1"));
        Assert.Equal("C:\\data", csv.FindValue("token2"));

        // kept: a restart with the same data reads it back; fresh data starts in English
        Harness.Start("j33-player", Harness.DataPath);
        Assert.Equal(SystemLanguage.Korean, Lang.CurrentLanguage);
        Assert.Equal("공격력", Lang.Get("token96"));
        Harness.Start("j33-other");
        Assert.Equal(SystemLanguage.English, Lang.CurrentLanguage);
        Assert.Empty(Engine.Errors);
    }
}
