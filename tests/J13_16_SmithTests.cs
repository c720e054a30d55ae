// J13-J16, J37: the smith (remelt an option, release the lock), the dungeon forge (ancient, mythic)
// and the older remelt menu.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using fmCommon;
using ExtensionMethods;
using S = TitleScene;

/// <summary>
/// Exercises the smith's option remelt and its lock release, the dungeon forge that raises an item
/// to Ancient or Mythic, and the older remelt menu, all against the in-process server. Prefabs
/// registers the rows and popups these screens create; Smith and Forge build the screens
/// themselves. A test taps an item row, then an option row or a choice in a popup, confirms, and
/// waits until the client reflects the server's reply. Gold, stone, ruby and item options are then
/// compared between Global and the server's lord. Where a test needs the server in a given state,
/// it edits the lord and logs in again so the client loads the edited data.
/// </summary>
public class SmithTests
{
    /// <summary>
    /// The client's state; Harness.Lord gives the server's side for comparison.
    /// </summary>
    static Global G { get { return Singleton<Global>.instance; } }

    // A list row: its component and a Toggle wired to its handler, as the scene wires it.
    static GameObject Row<T>(string path, Func<T, Action<bool>> handler, params string[] texts) where T : Component
    {
        GameObject go = S.Prefab(path, typeof(Toggle), typeof(T));
        // The handler is taken from the row's own component, so toggling the row calls that row's
        // method.
        go.GetComponent<Toggle>().onValueChanged.AddListener(handler(go.GetComponent<T>()));
        Harness.Children(go, typeof(Text), texts);
        return go;
    }

    static void Prefabs()
    {
        Harness.CommonPrefabs();
        Harness.ItemRow("Prefabs/ItemListItem", typeof(Toggle));
        Harness.Children(Row<RemeltItem>("Prefabs/RemeltItem", r => r.OnToggleCurrent, "szKind", "szValue"), typeof(Image), "Image");
        Row<EnchantChooseItem>("Prefabs/EnchantChooseItem", r => r.OnToggleCurrent, "szKind", "szValue");
        GameObject enchant = S.Popup<EnchantPopup>("Prefabs/EnchantPopup").gameObject;
        // The popup's toggle group keeps one option choice on at a time.
        enchant.AddComponent<ToggleGroup>();
        S.Child(enchant, "CommonScrollList", typeof(CommonScrollList));
        Harness.Children(enchant, typeof(Text), "TextInfo");
        Harness.Cost(S.Popup<RemeltReleasePopup>("Prefabs/RemeltReleasePopup").gameObject, "ObtainRewardTextItem");
        Harness.NotifyMsgPrefab();
        Harness.InDunFlagPrefab();
        // Both forges share the AncientCraftPopup component and differ in the craft screen placed
        // under their "Craft" child.
        GameObject ancient = S.Child(S.Popup<AncientCraftPopup>("Prefabs/AncientCraftPopup").gameObject, "Craft");
        Harness.ItemScreen<InventoryMenuCraft>(ancient);
        GameObject mythic = S.Child(S.Popup<AncientCraftPopup>("Prefabs/MythicCraftPopup").gameObject, "Craft");
        Harness.ItemScreen<InventoryMenuCraftMythic>(mythic, "TextInfo", "TextButton");
        foreach (GameObject craft in new[] { ancient, mythic })
        {
            Harness.Cost(craft, "CostGold");
            Harness.Cost(craft, "CostStone");
        }
    }

    // The item row of that slot tapped.
    static void Select(Component screen, int slot)
    {
        // First throws if the slot is not listed.
        screen.GetComponentsInChildren<ItemListItem>().First(r => (int)r.GetData() == slot).GetComponent<Toggle>().isOn = true;
        Harness.Run(2);
    }

    static void Choose<T>(Component parent, int index) where T : Component
    {
        // Index into the rows in hierarchy order. No frames are run here, so callers run some or
        // confirm afterwards.
        parent.GetComponentsInChildren<T>()[index].GetComponent<Toggle>().isOn = true;
    }

    static int[] Slots(Component screen)
    {
        // Sorted by slot, so the assertions ignore display order.
        return screen.GetComponentsInChildren<ItemListItem>().Select(r => (int)r.GetData()).OrderBy(s => s).ToArray();
    }

    static string Shown(GameBehaviour row)
    {
        // What a row shows: its kind and value texts joined.
        return Harness.Text(row, "szKind") + Harness.Text(row, "szValue");
    }

    static rdItem Item(int slot)
    {
        return G.ItemList.Find(r => r.Slot == slot);
    }

    static InventoryMenuSmith Smith()
    {
        // Stays inactive until the children exist, so the menu finds them when it is enabled.
        GameObject go = S.Inactive("InventoryMenuSmith");
        InventoryMenuSmith smith = Harness.ItemScreen<InventoryMenuSmith>(go, "TextInfo");
        S.Child(go, "ImageAddOpt", typeof(ToggleGroup));
        S.Child(go, "ButtonActionReset");
        Harness.Cost(go, "ObtainRewardTextItem");
        go.SetActive(true);
        Harness.Run(2);
        return smith;
    }

    [Fact]
    public void J13_RemeltOption()
    {
        Harness.Login("j13-player", "J13Lord");
        Prefabs();
        InventoryMenuSmith smith = Smith();
        rdItem epic = G.ItemList.Find(r => r.Code == 1104);
        Select(smith, epic.Slot);
        Choose<RemeltItem>(smith, 1);   // the option at index 2
        smith.OnClickRemelt("Ruby");
        Harness.Run(2);
        Assert.Contains("Choose the new option.", Harness.PopupText());
        EnchantPopup popup = Harness.Popup<EnchantPopup>();
        Choose<EnchantChooseItem>(popup, 1);   // the epic options FullPowerS, BackTriple
        popup.OnConfirm();

        // The lord starts with 500 ruby and pays the formula's price for the item's level and
        // tier.
        int ruby = 500 - Formula.theFormula.RemeltRuby(epic.Lv, epic.Beyond);
        Harness.RunUntil(() => G.Ruby == ruby, "remelt reply");
        // More frames, so the rows and the message can redraw after the reply.
        Harness.Run(12);
        GameServer.Lord lord = Harness.Lord("J13Lord");
        Assert.Equal(ruby, lord.Info.Ruby);
        foreach (rdItem it in new[] { lord.Items.Find(r => r.Slot == epic.Slot), Item(epic.Slot) })
        {
            Assert.Equal(eOption.BackTriple, it.AddOpts[1].Kind);
            // Only the replaced option carries the remelt limit.
            Assert.Equal(new[] { false, true, false, false, false }, it.AddOpts.Select(o => o.Remelt));
        }
        // limited: the rows locked, the remelted one on, the release button instead of the hint
        RemeltItem[] rows = smith.GetComponentsInChildren<RemeltItem>();
        Assert.Equal(4, rows.Length);
        Assert.All(rows, r => Assert.False(r.GetComponent<Toggle>().enabled));
        Assert.True(rows[1].GetComponent<Toggle>().isOn);
        Assert.Contains("Triple Strike", Shown(rows[1]));
        // The release button takes the place of the hint text.
        Assert.True(smith.FindComponentInChild("ButtonActionReset").activeSelf);
        Assert.False(smith.FindComponentInChild("TextInfo").activeSelf);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<SlidingMsg>(), m => m.mMsg.text == "Option remelted!");

        // another item, then back: shown as it is now, limited with its new option
        Select(smith, G.ItemList.Find(r => r.Code == 1102).Slot);
        // Switching away and back rebuilds the rows from the current item data.
        Select(smith, epic.Slot);
        rows = smith.GetComponentsInChildren<RemeltItem>();
        Assert.Contains("Triple Strike", Shown(rows[1]));
        Assert.All(rows, r => Assert.False(r.GetComponent<Toggle>().enabled));
        Assert.True(smith.FindComponentInChild("ButtonActionReset").activeSelf);

        // remelt again: refused as limited, nothing paid or changed
        Harness.Refused(delegate
        {
            smith.OnClickRemelt("Ruby");
            Harness.Run(2);
            Choose<EnchantChooseItem>(Harness.Popup<EnchantPopup>(), 0);
            Harness.Popup<EnchantPopup>().OnConfirm();
        }, "This item has already been remelted.", "이미 재련한 아이템입니다.");
        // The refused request costs no ruby on either side.
        Assert.Equal(ruby, lord.Info.Ruby);
        Assert.Equal(ruby, G.Ruby);
        Assert.Equal(eOption.BackTriple, lord.Items.Find(r => r.Slot == epic.Slot).AddOpts[1].Kind);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J14_ReleaseRemeltLock()
    {
        Harness.Login("j14-player", "J14Lord");
        GameServer.Lord lord = Harness.Lord("J14Lord");
        rdItem epic = lord.Items.Find(r => r.Code == 1104);
        // The flag is set on the server's item, and the second login brings it to the client, so
        // the screen opens in the limited state.
        epic.AddOpts[1].Remelt = true;
        Harness.Login("j14-player", "J14Lord");
        Prefabs();
        InventoryMenuSmith smith = Smith();
        Select(smith, epic.Slot);
        Assert.True(smith.FindComponentInChild("ButtonActionReset").activeSelf);

        // not limited on the server: the release is refused, no stone taken
        epic.AddOpts[1].Remelt = false;
        Harness.Refused(delegate
        {
            smith.OnClickReleaseRemeltLock();
            Harness.Run(2);
            Harness.Popup<RemeltReleasePopup>().OnClickConfirm();
        }, "This item has no remelt limit.", "재련 제한이 없는 아이템입니다.");
        Assert.Equal(1000, lord.Info.Stone);
        Assert.Equal(1000, G.Stone);
        // The flag is restored so the next release is accepted.
        epic.AddOpts[1].Remelt = true;

        smith.OnClickReleaseRemeltLock();
        Harness.Run(2);
        int stone = Formula.theFormula.NeedStoneToRemoveRemelt;
        // The popup shows the stone price as a negative amount.
        Assert.Equal("-" + stone, Harness.PopupText());
        Harness.Popup<RemeltReleasePopup>().OnClickConfirm();

        // The lord starts with 1,000 stone.
        Harness.RunUntil(() => G.Stone == 1000 - stone, "release reply");
        Harness.Run(2);
        Assert.Equal(1000 - stone, lord.Info.Stone);
        Assert.DoesNotContain(epic.AddOpts, o => o.Remelt);
        Assert.DoesNotContain(Item(epic.Slot).AddOpts, o => o.Remelt);
        Assert.False(smith.FindComponentInChild("ButtonActionReset").activeSelf);
        Assert.True(smith.FindComponentInChild("TextInfo").activeSelf);
        Assert.All(smith.GetComponentsInChildren<RemeltItem>(), r => Assert.True(r.GetComponent<Toggle>().enabled));

        // another item, then back: no longer shown as limited
        Select(smith, G.ItemList.Find(r => r.Code == 1102).Slot);
        Select(smith, epic.Slot);
        Assert.False(smith.FindComponentInChild("ButtonActionReset").activeSelf);
        Assert.All(smith.GetComponentsInChildren<RemeltItem>(), r => Assert.True(r.GetComponent<Toggle>().enabled));
        Assert.Empty(Engine.Errors);
    }

    // Logs in with the dungeon's last place cleared (the server's progress, the client's clear record)
    // after changing the lord, opens the dungeon and taps its forge.
    static InstanceDungeonMenu Forge(string player, string name, int dungeon, Action<GameServer.Lord> change)
    {
        // The first login creates the lord; the second loads the edited progress and whatever
        // change made.
        Harness.Login(player, name);
        GameServer.Lord lord = Harness.Lord(name);
        // Place 3 is the dungeon's last place, which the forge requires.
        lord.InDuns.Find(r => r.Code == dungeon).CurPlace = 3;
        change(lord);
        Harness.Login(player, name);
        Prefabs();
        // The clear record is loaded first, so setting places 1 to 3 adds to the saved record
        // rather than replacing it.
        Singleton<DungeonClearData>.instance.Load();
        for (int place = 1; place <= 3; place++)
            Singleton<DungeonClearData>.instance.SetClear(dungeon, place, true);

        GameObject go = S.Inactive("InstanceDungeonMenu");
        InstanceDungeonMenu menu = go.AddComponent<InstanceDungeonMenu>();
        menu.dungeoncode = dungeon;
        S.Child(go, "TextAmount", typeof(Text));
        S.Child(go, "ImageOpen");
        go.SetActive(true);
        Harness.Run(2);
        // The open mark means the forge can still be used.
        Assert.True(menu.FindComponentInChild("ImageOpen").activeSelf);
        menu.OnClickForge();
        Harness.Run(2);
        return menu;
    }

    // What a forge gives: the item's tier on both sides, the forge used, the costs paid, the preview.
    static void Forged(InstanceDungeonMenu menu, string name, int slot, eBeyond tier, long gold, int stone)
    {
        Harness.RunUntil(() => Item(slot).Beyond == tier, "forge reply");
        Harness.Run(2);
        GameServer.Lord lord = Harness.Lord(name);
        Assert.Equal(tier, lord.Items.Find(r => r.Slot == slot).Beyond);
        // One use recorded on both sides.
        Assert.Equal(1, lord.InDuns.Find(r => r.Code == menu.dungeoncode).Forge);
        Assert.Equal(1, G.GetInDunState(menu.dungeoncode).Forge);
        // After use the open mark is hidden.
        Assert.False(menu.FindComponentInChild("ImageOpen").activeSelf);
        Assert.Equal(gold, G.Gold);
        Assert.Equal(stone, G.Stone);
        Assert.Equal(gold, lord.Info.Gold);
        Assert.Equal(stone, lord.Info.Stone);
        Assert.NotNull(Harness.Popup<ItemPreviewScript>());
        Assert.Contains(tier == eBeyond.ANCIENT ? "Ancient" : "Mythic", Harness.PopupText());
    }

    [Fact]
    public void J15_ForgeAncient()
    {
        InstanceDungeonMenu menu = Forge("j15-player", "J15Lord", 1003, l => { });
        rdItem epic = G.ItemList.Find(r => r.Code == 1104);
        AncientCraftPopup popup = Harness.Popup<AncientCraftPopup>();
        Assert.Equal(new[] { epic.Slot }, Slots(popup));   // the only unequipped Epic+ item
        Select(popup, epic.Slot);
        Assert.Contains("-" + Formula.theFormula.NeedGoldUpToAncient, Harness.PopupText());
        // One unequipped Epic-or-better item is listed, and it is the one selected.
        popup.GetComponentInChildren<InventoryMenuCraft>().OnClickCraft();

        // The expected gold and stone are evaluated before the reply arrives, so they are the
        // balances before the forge minus its cost.
        Forged(menu, "J15Lord", epic.Slot, eBeyond.ANCIENT, G.Gold - Formula.theFormula.NeedGoldUpToAncient, G.Stone - Formula.theFormula.NeedStoneUpToAncient);
        // Ancient adds one added option.
        Assert.Equal(epic.AddOpts.Count + 1, Item(epic.Slot).AddOpts.Count);
        Assert.Empty(Engine.Errors);
    }

    [Theory]
    [InlineData(1104, 2, eOption.ELEMENT, eElement.WIND)]   // a weapon takes the chosen element
    [InlineData(1202, 3, eOption.MAGDEF, eElement.NONE)]    // another part the chosen base option
    public void J16_ForgeMythic(int code, int choice, eOption kind, eElement element)
    {
        string name = "J16Lord" + code;
        // Sets the item to Ancient on the server before the second login, so the mythic forge has
        // an item to list.
        InstanceDungeonMenu menu = Forge("j16-player" + code, name, 1005, l => l.Items.Find(r => r.Code == code).Beyond = eBeyond.ANCIENT);
        rdItem ancient = G.ItemList.Find(r => r.Code == code);
        AncientCraftPopup craft = Harness.Popup<AncientCraftPopup>();
        // The popup object is an instance of the mythic prefab, not the ancient one.
        Assert.StartsWith("MythicCraftPopup", craft.name);
        Assert.Equal(new[] { ancient.Slot }, Slots(craft));
        Select(craft, ancient.Slot);
        // Executing opens the option choice instead of sending straight away.
        craft.GetComponentInChildren<InventoryMenuCraftMythic>().OnExecute();
        Harness.Run(2);
        Assert.Contains("Choose the mythic option.", Harness.PopupText());
        EnchantPopup popup = Harness.Popup<EnchantPopup>();
        Choose<EnchantChooseItem>(popup, choice);
        popup.OnConfirm();

        // As in J15, the expected balances are taken before the reply.
        Forged(menu, name, ancient.Slot, eBeyond.MYTHIC, G.Gold - Formula.theFormula.NeedGoldToCreateMythic, G.Stone - Formula.theFormula.NeedStoneToCreateMythic);
        Assert.Contains(Item(ancient.Slot).BaseOpt, o => o.Kind == kind);
        // The weapon case checks the chosen element; the other part checks that its element stays
        // NONE.
        Assert.Equal(element, Item(ancient.Slot).GetElement());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J37_RemeltMenuOlder()
    {
        // The callback builds the main scene, whose ResourcePanel shows the ruby checked below.
        Harness.Login("j37-player", "J37Lord", delegate { Harness.MainScene(); });
        Prefabs();
        GameObject go = S.Inactive("ItemRemeltMenu");
        go.AddComponent<ToggleGroup>();
        ItemRemeltMenu menu = go.AddComponent<ItemRemeltMenu>();
        S.Child(go, "CommonScrollList", typeof(CommonScrollList));
        Harness.Children(go, typeof(Text), "TextDesc", "TextButton");
        Harness.Children(go, typeof(Image), "ItemThumb", "ImageBG");
        S.Child(go, "TextContainer", typeof(ToggleGroup));
        S.Child(go, "Tab");
        go.SetActive(true);
        Harness.Run(2);
        // Every item with an added option is listed, five in this lord's data.
        Assert.Equal(G.ItemList.Where(r => r.AddOpts.Count > 0).Select(r => r.Slot).OrderBy(s => s), Slots(menu));
        Assert.Equal(5, Slots(menu).Length);

        rdItem rare = G.ItemList.Find(r => r.Code == 1102);
        Select(menu, rare.Slot);
        RemeltItem[] rows = menu.GetComponentsInChildren<RemeltItem>();
        // One row per added option, in the item's order.
        Assert.Equal(rare.AddOpts.Select(o => o.ToUIStringData().szKind + o.ToUIStringData().szValue), rows.Select(Shown));
        Choose<RemeltItem>(menu, 1);
        menu.OnClickRemelt();

        // Waits for the client copy of option 1 to carry the remelt flag.
        Harness.RunUntil(() => Item(rare.Slot).AddOpts[1].Remelt, "remelt reply");
        Harness.Run(2);
        GameServer.Lord lord = Harness.Lord("J37Lord");
        rdOption opt = lord.Items.Find(r => r.Slot == rare.Slot).AddOpts[1];
        Assert.True(opt.Remelt);
        // Ruby is charged at the formula's price from a start of 500.
        Assert.Equal(500 - Formula.theFormula.RemeltRuby(rare.Lv, rare.Beyond), lord.Info.Ruby);
        rows = menu.GetComponentsInChildren<RemeltItem>();
        Assert.Equal(opt.ToUIStringData().szKind + opt.ToUIStringData().szValue, Shown(rows[1]));
        Assert.All(rows, r => Assert.False(r.GetComponent<Toggle>().enabled));
        Assert.True(rows[1].GetComponent<Toggle>().isOn);
        Assert.Equal(lord.Info.Ruby, G.Ruby);
        // The panel's third resource text shows the client's ruby.
        Assert.Equal(lord.Info.Ruby.ToString(), ((ResourcePanel)UnityEngine.Object.FindObjectOfType(typeof(ResourcePanel))).resources[2].text);

        // another item: nothing is sent until one of its rows is picked
        rdItem epic = G.ItemList.Find(r => r.Code == 1104);
        Select(menu, epic.Slot);
        menu.OnClickRemelt();
        // With no row chosen for the new item, twenty frames pass and nothing reaches the server.
        Harness.Run(20);
        Assert.DoesNotContain(lord.Items.Find(r => r.Slot == epic.Slot).AddOpts, o => o.Remelt);
        Assert.Equal(G.Ruby, lord.Info.Ruby);
        Assert.Empty(Engine.Errors);
    }
}
