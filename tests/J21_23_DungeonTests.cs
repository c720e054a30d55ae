// J21-J23: an instance dungeon (flags, battles, clears), its reset and its secret door, through the explore menu.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using fmCommon;

public class DungeonTests
{
    static Global G { get { return Singleton<Global>.instance; } }
    /// <summary>
    /// Set by Scene on each Enter. Flags, Key, Forge and Return all read the dungeon through it.
    /// </summary>
    InstanceDungeonMenu dungeon;

    // A lord (made by a first login) with dungeon `code` open, strong enough to win, its progress set; logged in
    // again with the clears saved on the device, the explore menu opened on the dungeon's map, the dungeon entered.
    GameServer.Lord Enter(string name, int code, string saved, Action<rdInDun> progress)
    {
        Harness.Login(name.ToLower(), name);
        GameServer.Lord lord = Harness.Lord(name);
        // The server record is changed between the two logins, so the client only learns of the
        // open dungeon, the stats of 100 and the progress from the second login.
        lord.Maps.Find(r => r.Code == code).Open = true;
        lord.Stat.Atk = lord.Stat.Hp = 100;
        progress(lord.InDuns.Find(r => r.Code == code));
        Harness.Login(name.ToLower(), name);
        // When a string is given, the device's saved clears are replaced before the battle scene
        // is built. Null leaves whatever the login stored.
        if (saved != null)
            PlayerPrefs.SetString("DungeonClear", saved);
        Harness.BattleScene();
        ExploreMenu explore = Scene(code);
        G.ChangeMenu("ExploreChooseAreaMenu");
        // Dungeon codes start at 1001, so 1003 selects map page 2 and dungeon button indunImg[2].
        explore.FindComponentInChild<ScrollSnapRect>("MapScrollable").SetPage(code - 1001);
        explore.OnEnterInstanceDungeon(explore.indunImg[code - 1001].gameObject);
        // Entering plays a transition first. The wait ends when that transition is finished and at
        // least one flag exists.
        Harness.RunUntil(delegate { return !Immortal<TransitionManager>.instance.isPlaying && Flags() != ""; }, "dungeon flags");
        return lord;
    }

    // The explore menu with the world map's dungeon buttons and dungeon `code`; the prefabs the dungeon opens.
    ExploreMenu Scene(int code)
    {
        GameObject go = TitleScene.Inactive("ExploreChooseAreaMenu");
        ExploreMenu explore = go.AddComponent<ExploreMenu>();
        Harness.Children(go, typeof(Text), "TextLevel", "TextSelMapName", "TextBattleCount");
        GameObject map = TitleScene.Child(go, "MapScrollable", typeof(ScrollSnapRect));
        TitleScene.Child(go, "ButtonToLeft");
        TitleScene.Child(go, "ButtonToRight");
        // Five dungeon buttons, InDun1 to InDun5, end up at indices 0 to 4.
        explore.indunImg = Enumerable.Range(1, 5).Select(i => TitleScene.Child(map, "InDun" + i, typeof(Image)).GetComponent<Image>()).ToArray();
        // The dungeon's own panel is InstanceDungeons/InDun3 for code 1003. It starts inactive
        // until the dungeon is entered.
        GameObject dun = TitleScene.Child(TitleScene.Child(go, "InstanceDungeons"), "InDun" + (code - 1000));
        dun.SetActive(false);
        dungeon = dun.AddComponent<InstanceDungeonMenu>();
        dungeon.dungeoncode = code;
        TitleScene.Child(dun, "TextAmount", typeof(Text));
        TitleScene.Child(dun, "ImageOpen");
        go.transform.SetParent(Harness.Menus);

        Harness.InDunFlagPrefab();
        // The reset popup gets its three confirm buttons and gold and ruby cost labels, and the
        // secret door popup gets its cost label and its "no ad" note. J22 and J23 check all of
        // these.
        GameObject reset = TitleScene.Popup<DungeonResetPopup>("Prefabs/DungeonResetPopup").gameObject;
        Harness.Children(reset, null, "ButtonConfirmGold", "ButtonConfirmFree", "ButtonConfirmRuby");
        Harness.Cost(reset, "ObtainRewardTextItemGold");
        Harness.Cost(reset, "ObtainRewardTextItemRuby");
        TitleScene.Child(reset, "Toggle", typeof(Toggle));
        GameObject door = TitleScene.Popup<SecretDoorPopup>("Prefabs/SecretDoorPopup").gameObject;
        TitleScene.Child(door, "TextNotAvailAd");
        Harness.Cost(door, "ObtainRewardTextItem");
        return explore;
    }

    // The dungeon's flags by place, "x" marking a cleared one: "1x 2".
    string Flags()
    {
        // Places are sorted and joined with spaces, with "x" after each cleared one. Place 1
        // cleared and place 2 open gives "1x 2".
        return string.Join(" ", dungeon.GetComponentsInChildren<InDunFlagScript>().OrderBy(f => f.Place).Select(f => f.Place + (f.isClear ? "x" : "")));
    }

    /// <summary>
    /// J23 shows that Key follows the lord's SCKey, and that Forge is whether the ImageOpen child
    /// is active.
    /// </summary>
    string Key { get { return dungeon.FindComponentInChild<Text>("TextAmount").text; } }
    bool Forge { get { return dungeon.FindComponentInChild("ImageOpen").activeSelf; } }

    static bool Slid(string token)
    {
        // Matches the text of any sliding message against the localized string for the token.
        return UnityEngine.Object.FindObjectsOfType<SlidingMsg>().Any(m => m.mMsg.text == Singleton<LanguageManager>.instance.Get(token));
    }

    // Taps the place's flag and plays the battle to its result screen.
    BattleResultMenu Fight(int place)
    {
        // Taps the flag, then waits for a non-empty result title, since the result menu can be
        // active before its title is set. Every caller expects a win in the Fire Pit Dungeon.
        dungeon.GetComponentsInChildren<InDunFlagScript>().First(f => f.Place == place).OnClickFlag();
        BattleResultMenu result = Harness.Menus.FindChild("BattleResultMenu").GetComponent<BattleResultMenu>();
        Text title = result.FindComponentInChild<Text>("TextBattleResult");
        Harness.RunUntil(delegate { return result.gameObject.activeSelf && title.text != ""; }, "battle result, place " + place);
        Assert.Equal("Victory", title.text);
        Assert.Equal("Fire Pit Dungeon", Harness.Menus.FindChild("BattleMenu").GetComponent<BattleMenu>().FindComponentInChild<Text>("TextAreaName").text);
        return result;
    }

    void Return(BattleResultMenu result)
    {
        result.GetComponentInChildren<BattleResultButtons>().OnClickReturn();
        // Returns once the dungeon panel is active again under its parents.
        Harness.RunUntil(delegate { return dungeon.gameObject.activeInHierarchy; }, "back in the dungeon");
    }

    [Fact]
    public void J21_InstanceDungeon()
    {
        // Place 1 is cleared, and the saved clears agree with the server's progress.
        GameServer.Lord lord = Enter("J21Lord", 1003, "1003,1,1", d => { d.CurPlace = 1; d.Killed = 1; });
        rdInDun dun = lord.InDuns.Find(r => r.Code == 1003);
        Assert.Equal("1x 2", Flags());
        Assert.False(Forge);
        Assert.Contains(Enumerable.Range(0, 50).Select(i => G.RandomRange(-5, 5)), v => v < 0);   // flags drop faster or slower
        // The message controller is moved up before the messages slide in, and their local
        // positions are checked later.
        Immortal<SlidingMsgController>.instance.transform.position = new Vector3(0f, 300f, 0f);

        // Clearing place 2 moves CurPlace to 2 and brings out place 3, while map 41 stays closed.
        Return(Fight(2));
        Assert.Equal(2, dun.CurPlace);
        Assert.Equal("1x 2x 3", Flags());
        Assert.False(G.isMapOpened(41));

        BattleResultMenu result = Fight(3);
        bool unlocked = false, forge = false;
        // The flags are ORed on each check, so a message seen on any frame counts even if it has
        // slid away by the time the other appears.
        Harness.RunUntil(delegate { unlocked |= Slid("token426"); forge |= Slid("token442"); return unlocked && forge; }, "unlock and forge messages");
        Assert.All(UnityEngine.Object.FindObjectsOfType<SlidingMsg>(), m => Assert.True(m.transform.localPosition.y >= 0f));   // from the bottom slot up
        Assert.True(G.isMapOpened(41));
        Assert.True(lord.Maps.Find(r => r.Code == 41).Open);
        Assert.Equal(3, dun.CurPlace);
        Assert.Equal(3, G.GetInDunState(1003).CurPlace);
        Assert.Equal(lord.Info.Gold, G.Gold);
        Return(result);
        Assert.Equal("1x 2x 3x", Flags());
        // Clearing place 3 turns on the forge image, and the key count reads "4", one more than
        // the 3 shown at the start of J23.
        Assert.True(Forge);
        Assert.Equal("4", Key);
        Assert.Empty(Engine.Errors);
    }

    [Theory]
    [InlineData("FREE", 0, 0)]
    [InlineData("GOLD", 15000, 0)]
    [InlineData("RUBY", 0, 30)]
    public void J22_DungeonReset(string type, long gold, int ruby)
    {
        bool free = type == "FREE";
        // FREE starts with no progress and no saved clears. The paid types start with places 1 and
        // 2 cleared. Shortcut 1 is set in every case, which is why FREE's flags are "1 3".
        GameServer.Lord lord = Enter("J22" + type, 1003, free ? null : "1003,1,1,2,1", d => { d.CurPlace = free ? 0 : 2; d.Killed = free ? 0 : 2; d.Shortcut = 1; });
        rdInDun dun = lord.InDuns.Find(r => r.Code == 1003);
        long gold0 = lord.Info.Gold;
        int ruby0 = lord.Info.Ruby;
        Assert.Equal(free ? "1 3" : "1x 2x 3", Flags());

        if (type == "RUBY")
        {
            // 5 rubies on the server: refused, nothing reset or paid
            lord.Info.Ruby = 5;
            Harness.Refused(delegate
            {
                dungeon.OnClickReset();
                Harness.Run(2);
                Harness.Popup<DungeonResetPopup>().OnClickReset(type);
            }, "Not enough rubies.", "루비가 부족합니다.");
            Assert.Equal(5, lord.Info.Ruby);
            Assert.Equal(gold0, lord.Info.Gold);
            Assert.Equal(new int[] { 2, 2, 1 }, new int[] { dun.CurPlace, dun.Killed, dun.Shortcut });
            Assert.Equal("1x 2x 3", Flags());
            lord.Info.Ruby = ruby0;
        }

        dungeon.OnClickReset();
        Harness.Run(2);
        DungeonResetPopup popup = Harness.Popup<DungeonResetPopup>();
        // Only the free button shows with no progress. With progress, the gold and ruby buttons
        // show, with costs "-15000" and "-30".
        Assert.Equal(new bool[] { free, !free, !free }, new string[] { "ButtonConfirmFree", "ButtonConfirmGold", "ButtonConfirmRuby" }.Select(n => popup.FindComponentInChild(n).activeSelf));
        Assert.Equal(free ? "" : "-15000\n-30", Harness.PopupText());
        popup.OnClickReset(type);
        // After the reset, only place 1 remains. Exactly the expected gold or rubies are taken,
        // CurPlace, Killed and Shortcut all return to 0, and the saved clear of place 1 is
        // removed.
        Harness.RunUntil(delegate { return Flags() == "1"; }, "place 1 alone");
        Assert.Null(Harness.Popup<DungeonResetPopup>());
        Assert.Equal(gold0 - gold, lord.Info.Gold);
        Assert.Equal(ruby0 - ruby, lord.Info.Ruby);
        Assert.Equal(lord.Info.Gold, G.Gold);
        Assert.Equal(lord.Info.Ruby, G.Ruby);
        Assert.Equal(new int[] { 0, 0, 0 }, new int[] { dun.CurPlace, dun.Killed, dun.Shortcut });
        Assert.Equal(0, G.GetInDunState(1003).Shortcut);
        Assert.False(Singleton<DungeonClearData>.instance.isClear(1003, 1));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J23_SecretDoor()
    {
        // Three keys and no shortcut at the start, so the flags read "1x 2".
        GameServer.Lord lord = Enter("J23Lord", 1003, "1003,1,1", d => { d.CurPlace = 1; d.Killed = 1; });
        Assert.Equal("1x 2", Flags());
        Assert.Equal("3", Key);

        // no key on the server: refused, the door stays shut
        lord.Info.SCKey = 0;
        Harness.Refused(delegate
        {
            dungeon.OnClickSecretDoor();
            Harness.Run(2);
            Harness.Popup<SecretDoorPopup>().OnClickRefresh("FREE");
        }, "No secret key.", "비밀 열쇠가 없습니다.");
        Assert.Equal(0, lord.InDuns.Find(r => r.Code == 1003).Shortcut);
        Assert.Equal("1x 2", Flags());
        lord.Info.SCKey = 3;

        dungeon.OnClickSecretDoor();
        Harness.Run(2);
        // Opening the door costs one key, shown as "-1".
        Assert.Equal("-1", Harness.PopupText());
        Assert.True(Harness.Popup<SecretDoorPopup>().FindComponentInChild("TextNotAvailAd").activeSelf);   // no video ad ready
        Harness.Popup<SecretDoorPopup>().OnClickRefresh("FREE");
        // The shortcut brings out place 3 while place 2 is still open. Keys go from 3 to 2, and
        // Shortcut becomes 1 on the server and the client.
        Harness.RunUntil(delegate { return Flags() == "1x 2 3"; }, "boss flag");
        Assert.Null(Harness.Popup<SecretDoorPopup>());
        Assert.Equal(2, lord.Info.SCKey);
        Assert.Equal("2", Key);
        Assert.Equal(1, lord.InDuns.Find(r => r.Code == 1003).Shortcut);
        Assert.Equal(1, G.GetInDunState(1003).Shortcut);

        // place 2, then its result screen's forward button: on to place 3, the place it opens
        BattleResultMenu result = Fight(2);
        // The forward button leaves the result screen and starts the next place's battle. The
        // result then comes back for place 3, and CurPlace is 3.
        result.GetComponentInChildren<BattleResultButtons>().OnClickForward1();
        Harness.RunUntil(delegate { return !result.gameObject.activeSelf; }, "battle of place 3");
        Harness.RunUntil(delegate { return result.gameObject.activeSelf; }, "battle result, place 3", 6000);
        Assert.Equal("Victory", result.FindComponentInChild<Text>("TextBattleResult").text);
        Assert.Equal(3, lord.InDuns.Find(r => r.Code == 1003).CurPlace);
        Assert.Empty(Engine.Errors);
    }
}
