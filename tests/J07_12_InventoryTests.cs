// J7-J12: the inventory (list, equip, sell, batch sell, lock) and the combine tab.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using fmCommon;

/// <summary>
/// Exercises the inventory screen and the combine tab against the in-process server that Harness
/// drives. Each test logs in its own player and lord, builds the screen from a scene object plus
/// registered prefabs, and runs frames until the rows appear. It then taps rows, buttons and popups
/// like a player would. Results are checked twice: on the client through the Global singleton
/// (items, gold, stone, missions, locks) and on the server through Harness.Lord. A test that needs
/// saved client data logs in again with the same data folder. The combine test seeds the server's
/// random generator so that success and failure are both reproducible.
/// </summary>
public class InventoryTests
{
    /// <summary>
    /// The client's state after a login; the assertions compare it with Harness.Lord, the server's
    /// copy of the same lord.
    /// </summary>
    static Global G { get { return Singleton<Global>.instance; } }

    // Starting items: 1 Normal sword and 2 Normal blessing (equipped), 3/4 Magic, 5/6 Rare (sword, blessing), 7 Epic sword.
    static void RegisterPrefabs()
    {
        Harness.CommonPrefabs();
        // Inventory rows are plain Toggles, combine rows are ToggleCustom, so the combine tab can
        // let two rows be on at once.
        Harness.ItemRow("Prefabs/ItemListItem", typeof(Toggle));
        Harness.ItemRow("Prefabs/ComposeListItem", typeof(ToggleCustom));
        // The confirm popup opened by a locked sale and by a batch sale; PopupText reads its
        // "contents" and "textConfirmBtn" texts, which is why the expected strings end in
        // "\nSell".
        TitleScene.Popup<MessagePopup>("Prefabs/ConfirmMessagePopup", "contents", "textConfirmBtn");
    }

    static InventoryMenuInven Inven()
    {
        RegisterPrefabs();
        // The object stays inactive until every child and listener is in place, so the menu sees a
        // complete hierarchy when it is switched on.
        GameObject root = TitleScene.Inactive("InventoryMenuInven");
        InventoryMenuInven menu = Harness.ItemScreen<InventoryMenuInven>(root, "TextBatchSelGrade", "TextItemOwnCount");
        Toggle lockToggle = TitleScene.Child(root, "ToggleLock", typeof(Toggle), typeof(Image)).GetComponent<Toggle>();
        lockToggle.image = lockToggle.GetComponent<Image>();
        // The lock toggle is wired to OnToggleLock by hand, so later settings of isOn in J9 and
        // J11 reach the menu the way a tap would.
        lockToggle.onValueChanged.AddListener(menu.OnToggleLock);
        root.SetActive(true);
        // Waits for one row per client item, so the list is complete before any slot is read or
        // tapped.
        Harness.RunUntil(delegate { return Rows(menu).Count == G.ItemList.Count; }, "inventory rows");
        Harness.Run(2);
        return menu;
    }

    static List<ItemListItem> Rows(InventoryMenuBase m)
    {
        // Rows come back in hierarchy order, which is the order shown on screen.
        return m.FindComponentInChild<CommonScrollList>("CommonScrollList").GetComponentsInChildren<ItemListItem>().ToList();
    }

    /// <summary>
    /// Each row's data is its item's slot number, so the result is the on-screen order of slots.
    /// </summary>
    static List<int> Slots(InventoryMenuBase m) { return Rows(m).Select(r => (int)r.GetData()).ToList(); }

    static void Select(InventoryMenuInven m, int slot)
    {
        // Find returns null for a slot that is not listed, so selecting a missing slot throws here
        // rather than selecting nothing.
        Rows(m).Find(r => (int)r.GetData() == slot).GetComponent<Toggle>().isOn = true;
        // Gives the detail panel and the lock toggle a few frames to follow the new selection.
        Harness.Run(3);
    }

    static Toggle LockToggle(InventoryMenuInven m) { return m.FindComponentInChild<Toggle>("ToggleLock"); }

    /// <summary>
    /// Server-side slots, in the server's list order; the tests compare them with exact arrays.
    /// </summary>
    static List<int> ServerSlots(string lord) { return Harness.Lord(lord).Items.Select(r => r.Slot).ToList(); }

    /// <summary>
    /// The server's ITEM_SELL mission condition serves as the count of sales; this throws if the
    /// lord has no such mission.
    /// </summary>
    static int SellMission(string lord) { return Harness.Lord(lord).Missions.Find(r => r.Type == eMission.ITEM_SELL).Condition; }

    // The batch grade is static across openings: click until the label shows the grade.
    static void BatchGrade(InventoryMenuInven m, eGrade grade)
    {
        // Built the same way as the screen's label, e.g. Magic gives
        // "~<color=#0076ff>Magic</color>", the colour that J10's popup also shows.
        string label = "~<color=" + ExtensionMethods.fmCommonExtensions.szDicGradeColor[grade] + ">" + grade + "</color>";
        // Each click moves to the next grade. Because the grade carries over between openings, the
        // start depends on earlier tests, so the loop cycles at most seven times and the assert
        // below catches a grade it never reached.
        for (int i = 0; i < 7 && Harness.Text(m, "TextBatchSelGrade") != label; i++)
            m.OnClickSelectGrade();
        Assert.Equal(label, Harness.Text(m, "TextBatchSelGrade"));
    }

    [Fact]
    public void J7_InventoryList()
    {
        Harness.Login("j7-player", "J7Lord");
        InventoryMenuInven menu = Inven();
        // Seven items owned out of a capacity of 100.
        Assert.Equal("(7/100)", Harness.Text(menu, "TextItemOwnCount"));
        List<rdItem> shown = Slots(menu).Select(s => G.ItemList.Find(r => r.Slot == s)).ToList();
        // Expected order: equipped items first, then higher grade, then higher level; sorting the
        // displayed list must leave it unchanged.
        Assert.Equal(shown.OrderByDescending(r => r.Equip).ThenByDescending(r => r.Grade).ThenByDescending(r => r.Lv), shown);
        // The two equipped items (slots 1 and 2) head the list and only they carry the tag.
        Assert.Equal(new[] { true, true, false }, Rows(menu).Take(3).Select(r => r.FindComponentInChild("EquipTag").activeSelf));
        // With nothing selected there is no item to lock, so the toggle is hidden.
        Assert.False(LockToggle(menu).gameObject.activeSelf);

        // the Epic sword (Lv 21, ATK 20~32, critical 5) against the equipped Normal one (ATK 4~8, critical 1)
        Select(menu, 7);
        Assert.StartsWith("<color=#ff0000>Rune Weapon</color>\n<color=red>Lv.21</color>", Harness.Text(menu, "TextItemName"));
        ItemOptionItem[] opts = menu.FindComponentInChild("BaseOptContainer").GetComponentsInChildren<ItemOptionItem>();
        Assert.Equal(2, opts.Length);
        Assert.Equal("ATK", Harness.Text(opts[0], "TextKind"));
        // The bracket is the difference from the equipped sword: 20 - 4 = +16 and 32 - 8 = +24.
        Assert.Equal("20~32 (<color=#50ff2F>+16</color>~<color=#50ff2F>+24</color>)", Harness.Text(opts[0], "TextValue"));
        // Critical 5 against 1 gives +4, shown with two decimals.
        Assert.EndsWith("(<color=#50ff2F>+4.00</color>)", Harness.Text(opts[1], "TextValue"));
        Assert.True(LockToggle(menu).gameObject.activeSelf);
        Assert.False(LockToggle(menu).isOn);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J8_Equip()
    {
        Harness.Login("j8-player", "J8Lord");
        InventoryMenuInven menu = Inven();
        Select(menu, 7);
        // The Epic sword takes the weapon part, so the equipped Normal sword in slot 1 comes off.
        menu.OnClickEquip();
        // After the reply the list is sorted again and the equipped Epic sword, now at the top, is
        // still the selected row.
        Harness.RunUntil(delegate { return Slots(menu)[0] == 7 && Rows(menu)[0].GetComponent<Toggle>().isOn; }, "re-sorted and reselected");
        Assert.True(Harness.Lord("J8Lord").Items.Find(r => r.Slot == 7).Equip);
        Assert.False(Harness.Lord("J8Lord").Items.Find(r => r.Slot == 1).Equip);
        Assert.True(G.ItemList.Find(r => r.Slot == 7).Equip);
        Assert.False(G.ItemList.Find(r => r.Slot == 1).Equip);
        // Slot 7 and the blessing in slot 2 are now the equipped pair at the top.
        Assert.Equal(new[] { 7, 2 }, Slots(menu).Take(2));
        // Slot 1 is now unequipped and of the lowest grade, so it sorts last.
        Assert.Equal(1, Slots(menu).Last());
        Assert.Equal(new[] { true, true, false }, Rows(menu).Take(3).Select(r => r.FindComponentInChild("EquipTag").activeSelf));
        Assert.StartsWith("<color=#ff0000>Rune Weapon</color>", Harness.Text(menu, "TextItemName"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J9_Sell()
    {
        Harness.Login("j9-player", "J9Lord");
        InventoryMenuInven menu = Inven();

        // an unlocked Magic sword (Lv 6): sold at once for 100 x 6 x 2
        Select(menu, 3);
        menu.OnClickSell();
        Harness.RunUntil(delegate { return !Slots(menu).Contains(3); }, "sold");
        // An unlocked item is sold without a confirm popup.
        Assert.Null(Harness.Popup<PopupWindow>());
        Assert.DoesNotContain(3, ServerSlots("J9Lord"));
        Assert.Null(G.ItemList.Find(r => r.Slot == 3));
        // 1,000,000 + 100 x 6 x 2 = 1,001,200.
        Assert.Equal(1001200, G.Gold);
        Assert.Equal(G.Gold, Harness.Lord("J9Lord").Info.Gold);
        Assert.Equal("(6/100)", Harness.Text(menu, "TextItemOwnCount"));
        Harness.RunUntil(delegate { return SellMission("J9Lord") == 1; }, "sell mission counted");

        // a locked Rare sword (Lv 11) asks first; cancel keeps it, confirm sells it for 100 x 11 x 3
        Select(menu, 5);
        // The listener added in Inven runs OnToggleLock, which records the lock on the client.
        LockToggle(menu).isOn = true;
        Assert.True(G.isItemLocked(G.ItemList.Find(r => r.Slot == 5)));
        menu.OnClickSell();
        Assert.Equal("This item is locked. Sell it anyway?\nSell", Harness.PopupText());
        Harness.Popup<MessagePopup>().OnCancel();
        // Ten frames with the sale cancelled; the item must still be there on both sides.
        Harness.Run(10);
        Assert.Contains(5, ServerSlots("J9Lord"));
        Assert.Contains(5, Slots(menu));
        menu.OnClickSell();
        Harness.Popup<MessagePopup>().OnConfirm();
        Harness.RunUntil(delegate { return !Slots(menu).Contains(5); }, "locked item sold");
        Assert.DoesNotContain(5, ServerSlots("J9Lord"));
        // 1,001,200 + 100 x 11 x 3 = 1,004,500.
        Assert.Equal(1004500, G.Gold);
        // A bare item with only slot 5 set is enough for the check, so the lock lookup goes by
        // slot, and the sale cleared it.
        Assert.False(G.isItemLocked(new rdItem() { Slot = 5 }));
        Harness.RunUntil(delegate { return SellMission("J9Lord") == 2; }, "second sale counted");

        // the worn sword: refused, kept on both sides, nothing paid or counted
        Select(menu, 1);
        // Harness.Refused runs the action and expects that refusal, given in English and in
        // Korean.
        Harness.Refused(menu.OnClickSell, "This item is equipped.", "장착 중인 아이템입니다.");
        Assert.Contains(1, ServerSlots("J9Lord"));
        Assert.Contains(1, Slots(menu));
        Assert.NotNull(G.ItemList.Find(r => r.Slot == 1));
        Assert.Equal(1004500, Harness.Lord("J9Lord").Info.Gold);
        Assert.Equal(1004500, G.Gold);
        // The client's counter also stays at the two earlier sales.
        Assert.Equal(2, G.MissionList.Find(r => r.Type == eMission.ITEM_SELL).Condition);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J10_BatchSell()
    {
        Harness.Login("j10-player", "J10Lord");
        InventoryMenuInven menu = Inven();
        BatchGrade(menu, eGrade.Magic);
        menu.OnClickBatchSell();
        // Up to Magic covers the Magic items 3 and 4; the Normal items 1 and 2 are equipped and
        // not counted.
        Assert.Equal("Sell all items up to <color=#0076ff>Magic</color>? (2 items)\nSell", Harness.PopupText());
        // Nothing leaves the server before the confirm.
        Assert.Equal(7, ServerSlots("J10Lord").Count);
        Harness.Popup<MessagePopup>().OnConfirm();
        Harness.RunUntil(delegate { return Rows(menu).Count == 5; }, "batch sold");
        Assert.Equal(new[] { 1, 2, 5, 6, 7 }, ServerSlots("J10Lord"));
        Assert.Equal(new[] { 1, 2, 5, 6, 7 }, G.ItemList.Select(r => r.Slot));
        // 1,000,000 plus 1,200 for slot 3 (as in J9) plus 1,200 for slot 4.
        Assert.Equal(1002400, G.Gold);
        Assert.Equal("(5/100)", Harness.Text(menu, "TextItemOwnCount"));
        // A batch sale counts each item sold, so one batch raises the mission by 2.
        Harness.RunUntil(delegate { return SellMission("J10Lord") == 2; }, "sell mission counted by number sold");
        Assert.Equal(2, G.MissionList.Find(r => r.Type == eMission.ITEM_SELL).Condition);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J11_Lock()
    {
        Harness.Login("j11-player", "J11Lord");
        InventoryMenuInven menu = Inven();
        Select(menu, 3);
        LockToggle(menu).isOn = true;
        // The client lookup goes by slot, so the lock on slot 3 is found through a bare item.
        Assert.True(G.isItemLocked(new rdItem() { Slot = 3 }));

        // the next run (same data folder) keeps the lock; batch sell leaves the locked item
        Harness.Login("j11-player", "J11Lord", null, Harness.DataPath);
        menu = Inven();
        Select(menu, 3);
        Assert.True(LockToggle(menu).isOn);
        BatchGrade(menu, eGrade.Magic);
        menu.OnClickBatchSell();
        // Slot 4 is the only Magic-or-lower item that is neither equipped nor locked.
        Assert.EndsWith("(1 items)\nSell", Harness.PopupText());
        Harness.Popup<MessagePopup>().OnConfirm();
        Harness.RunUntil(delegate { return !Slots(menu).Contains(4); }, "unlocked item sold");
        Assert.Equal(new[] { 1, 2, 3, 5, 6, 7 }, ServerSlots("J11Lord"));
        Assert.Contains(3, Slots(menu));
        Assert.Empty(Engine.Errors);
    }

    // The server rolls rnd.Next(100) against the base grade's rate (10 to 60 %): seed it so the roll is below 10 or at least 60.
    static void SeedCombine(bool success)
    {
        // Below 10 passes against every rate in that range and 60 or more fails against every one.
        Func<int, bool> wanted = success ? (Func<int, bool>)(r => r < 10) : r => r >= 60;
        int seed = 0;
        // System.Random with a fixed seed always gives the same sequence, so the first seed whose
        // first Next(100) matches is found by trial.
        while (!wanted(new System.Random(seed).Next(100)))
            seed++;
        // Swaps the server's private generator for the seeded one, so its next draw is the chosen
        // number, as long as the combine roll is the next use of it.
        typeof(GameServer.Server).GetField("rnd", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Harness.Server, new System.Random(seed));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void J12_Combine(bool success)
    {
        // Each theory case gets its own lord, so the two runs share no items or gold.
        string name = "J12Lord" + success;
        Harness.Login("j12-player-" + success, name);
        RegisterPrefabs();
        GameObject root = TitleScene.Inactive("InventoryMenuCompose");
        ToggleGroupCustom group = root.AddComponent<ToggleGroupCustom>();
        // Two rows may be on at once (base and other), and a row may be switched off again.
        group.allowSwitchOff = true;
        group.allowMultipleSelection = true;
        group.MultipleSelectionLimit = 2;
        InventoryMenuCompose menu = root.AddComponent<InventoryMenuCompose>();
        TitleScene.Child(root, "CommonScrollList", typeof(CommonScrollList));
        Harness.Children(root, typeof(Image), "ItemThumb", "ImageBG", "ImageElement", "ItemThumb2", "ImageBG2", "ImageElement2");
        Harness.Cost(root, "ComposeGoldCost");
        Harness.Cost(root, "ComposeStoneCost");
        root.SetActive(true);
        // The five unequipped items; the equipped slots 1 and 2 cannot be combined.
        Harness.RunUntil(delegate { return Rows(menu).Count == 5; }, "unequipped items listed");

        // the Magic sword (slot 3) as the base, the Rare sword (slot 5) as the other
        foreach (int slot in new[] { 3, 5 })
            Rows(menu).Find(r => (int)r.GetData() == slot).GetComponent<ToggleCustom>().isOn = true;
        Harness.Run(3);
        Assert.Equal("-1000", Harness.Text(menu.FindComponentInChild<ObtainRewardTextItem>("ComposeGoldCost"), "Text"));
        Assert.Equal("-10", Harness.Text(menu.FindComponentInChild<ObtainRewardTextItem>("ComposeStoneCost"), "Text"));
        SeedCombine(success);
        menu.OnClickCompose();
        // Paid whether the roll wins or not: 1,000,000 - 1,000 gold and 1,000 - 10 stone.
        Harness.RunUntil(delegate { return G.Gold == 999000; }, "combine paid");
        GameServer.Lord lord = Harness.Lord(name);
        Assert.Equal(990, G.Stone);
        Assert.Equal(990, lord.Info.Stone);
        Assert.Equal(999000, lord.Info.Gold);
        // Both inputs are consumed either way; a success adds the result as slot 8.
        List<int> left = success ? new List<int> { 1, 2, 4, 6, 7, 8 } : new List<int> { 1, 2, 4, 6, 7 };
        Assert.Equal(left, ServerSlots(name));
        Assert.Equal(left, G.ItemList.Select(r => r.Slot));
        Harness.RunUntil(delegate { return Harness.Slides().Length > 0; }, "sliding message");
        Assert.Equal(success ? "Combine succeeded!" : "Combine failed.", Harness.Slides()[0]);
        // The list leaves out the two equipped items still in the inventory.
        Assert.Equal(left.Count - 2, Rows(menu).Count);
        Assert.DoesNotContain(3, Slots(menu));
        Assert.DoesNotContain(5, Slots(menu));
        if (success)
        {
            rdItem made = G.ItemList.Find(r => r.Slot == 8);
            Assert.Equal(eParts.WEAPON, made.Parts);
            // A success yields a Rare weapon.
            Assert.Equal(eGrade.Rare, made.Grade);
            Assert.Contains(8, Slots(menu));
            Assert.NotNull(Harness.Popup<ItemPreviewScript>());
            Assert.StartsWith("<color=#ffef11>", Harness.PopupText());
        }
        else
        {
            Assert.Null(Harness.Popup<PopupWindow>());

            // the blessings (slots 4 and 6) with 500 gold on the server: refused, nothing spent
            foreach (int slot in new[] { 4, 6 })
                Rows(menu).Find(r => (int)r.GetData() == slot).GetComponent<ToggleCustom>().isOn = true;
            Harness.Run(3);
            // Only the server's gold drops below the 1,000 cost; the client still shows 999,000,
            // so the refusal has to come from the server.
            lord.Info.Gold = 500;
            Harness.Refused(menu.OnClickCompose, "Not enough gold.", "골드가 부족합니다.");
            Assert.Equal(500, lord.Info.Gold);
            Assert.Equal(990, lord.Info.Stone);
            Assert.Equal(left, ServerSlots(name));
            Assert.Equal(left, G.ItemList.Select(r => r.Slot));
            Assert.Equal(999000, G.Gold);
        }
        Assert.Empty(Engine.Errors);
    }
}
