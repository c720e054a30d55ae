// The shared test harness. Tests run one at a time: the engine stand-in and the game's singletons are static.
// One server stand-in serves the whole run, so each test uses its own player ids and lord names.
//   Harness.Server                      the server stand-in (started once, free loopback ports); Server.FindLord(name)
//   Harness.Lord(name)                  the server's state of a lord (GameServer.Lord), or null
//   Harness.Start(playerId[, dataPath]) engine reset, settings (new temp data folder unless given), title prefabs,
//                                       title scene built and awake; returns its TitleMenu (also Harness.Title)
//   Harness.TouchToStart()              runs until the touch-to-start panel shows (closing the auth notice), taps it
//   Harness.EnterNickname(name)         runs until the nickname popup opens, types the name and confirms
//   Harness.Login(playerId, nickname[, mainScene, dataPath])  the whole title flow: Start, touch to start, the
//                                       nickname if asked, MainScene loaded (built by mainScene if given), chat connected
//   Harness.DataPath                    the data folder of the last Start (pass it again to keep PlayerPrefs and files)
//   Harness.Run(frames) / Harness.RunUntil(done, what[, maxFrames])  frames; RunUntil fails the test at the limit
//   Harness.Popup<T>() / Harness.PopupText()  the open popup on top if it is a T (else null); the texts it shows
//   Harness.Refused(tap, english, korean)  a refused request's message, in English and after the switch in Korean
//   Harness.Log                         what the game (and the server) wrote to the console since Start
//   Harness.CommonPrefabs() / ItemRow / InDunFlagPrefab / NotifyMsgPrefab  prefabs several jobs open (see each)
//   Harness.ItemScreen<T>(go, texts...) / ItemDetail(go) / Cost(parent, name) / Children(parent, type, names...)  children screens share
//   Harness.Text(component, name)       the text of its named Text child
// Prefabs for other screens: TitleScene.Popup<T>(path, fieldNames...), TitleScene.Prefab(path, types...),
// TitleScene.Child(parent, name, types...), TitleScene.Fields(component, fieldNames...) (examples/Title/TitleScene.cs).
using System;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Harness
{
    static GameServer.Server server;
    static StringWriter log = new StringWriter();
    static TextWriter console = TextWriter.Synchronized(log);
    static string root = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
    static int runs;
    static Type text = typeof(UnityEngine.UI.Text), image = typeof(UnityEngine.UI.Image);

    public static TitleMenu Title;
    public static string DataPath;

    public static GameServer.Server Server
    {
        get
        {
            if (server == null)
            {
                Console.SetOut(console);
                AppDomain.CurrentDomain.ProcessExit += delegate { if (Directory.Exists(root)) Directory.Delete(root, true); };
                server = new GameServer.Server(0, 0, 0, "");
                server.Start();
            }
            return server;
        }
    }

    public static GameServer.Lord Lord(string name)
    {
        return Server.FindLord(name);
    }

    public static string Log
    {
        get { lock (console) return log.ToString(); }
    }

    public static TitleMenu Start(string playerId, string dataPath = null)
    {
        int port = Server.AuthPort;
        Engine.Reset();
        lock (console) log.GetStringBuilder().Clear();
        DataPath = dataPath != null ? dataPath : Path.Combine(root, (++runs).ToString());
        TitleScene.Settings(DataPath, GameServer.Server.Host, port, playerId);
        TitleScene.RegisterPrefabs();
        Title = TitleScene.Build();
        return Title;
    }

    public static void TouchToStart()
    {
        GameObject panel = Title.FindComponentInChild("TouchToStartPanel");
        RunUntil(delegate
        {
            PopupWindow notice = Popup<PopupWindow>();
            if (notice != null && notice.name.StartsWith("NoticePopup"))
                notice.OnConfirm();
            return panel.activeSelf;
        }, "touch-to-start panel");
        Title.OnClickGameStart();
    }

    public static void EnterNickname(string name)
    {
        RunUntil(delegate { return Popup<CreateNickPopup>() != null; }, "nickname popup");
        CreateNickPopup popup = Popup<CreateNickPopup>();
        popup.inputField.text = name;
        popup.OnConfirm();
    }

    public static void Login(string playerId, string nickname, Action mainScene = null, string dataPath = null)
    {
        Start(playerId, dataPath);
        Engine.RegisterScene("MainScene", mainScene != null ? mainScene : delegate { });
        TouchToStart();
        RunUntil(delegate { return Application.loadedLevelName == "MainScene" || Popup<CreateNickPopup>() != null; }, "enter world");
        if (Application.loadedLevelName != "MainScene")
            EnterNickname(nickname);
        RunUntil(delegate { return Application.loadedLevelName == "MainScene" && Immortal<NetworkBehaviour>.instance.isConnectedChat; }, "MainScene and chat");
    }

    public static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.RunFrame();
            Thread.Sleep(1);
        }
    }

    // The part of MainScene the battle jobs use (call after Login): the MenuDepthController with a plain home menu,
    // menus found under Harness.Menus (put a job's menu there, built inactive; Global.ChangeMenu opens it),
    // BattleMenu and BattleResultMenu with the children their code looks up, and the prefabs a battle opens.
    public static Transform Menus;

    public static void BattleScene()
    {
        GameObject root = TitleScene.Inactive("MenuDepthController");
        MenuDepthController ctrl = root.AddComponent<MenuDepthController>();
        ctrl.homeMenu = TitleScene.Child(root, "HomeMenu", typeof(AnimationMenuBase));
        Menus = TitleScene.Child(root, "Menus").transform;
        ctrl.findRoots = new Transform[] { Menus };

        GameObject battle = TitleScene.Inactive("BattleMenu");
        Children(battle, text, "TextMenuTitle", "TextAreaName", "TextMonName", "TextMyElement", "TextMonElement", "TextGameTip");
        Children(battle, image, "ImageBG", "ImageMyElement", "ImageMonElement");
        TitleScene.Child(battle, "ImagePVP");
        foreach (string name in new string[] { "MyChar", "EnemyChar" })
        {
            GameObject c = TitleScene.Child(battle, name);
            TitleScene.Child(c, "ImageChar", image);
            TitleScene.Child(c, "HPBar", image);
            TitleScene.Child(c, "TextHP", text);
            c.AddComponent<BattleCharacter>();
        }
        battle.AddComponent<BattleMenu>();
        battle.transform.SetParent(Menus);

        GameObject result = TitleScene.Inactive("BattleResultMenu");
        Children(result, text, "TextBattleResult", "ObtainText", "FailText");
        TitleScene.Child(result, "ObtainReward");
        TitleScene.Child(result, "ObtainRewardItem");
        GameObject buttons = TitleScene.Child(result, "ExtendButtons");
        TitleScene.Child(buttons, "ButtonRetry");
        buttons.AddComponent<BattleResultButtons>();
        result.AddComponent<BattleResultMenu>();
        result.transform.SetParent(Menus);
        root.SetActive(true);

        TitleScene.Prefab("Prefabs/DamageText", text);
        TitleScene.Prefab("Intuos3/Hit_01");
        GameObject row = TitleScene.Prefab("Prefabs/RewardItem", typeof(RewardItem));
        TitleScene.Child(row, "Background", image);
        TitleScene.Child(row, "ItemThumb", image);
        row = TitleScene.Prefab("Prefabs/ObtainRewardTextItem", typeof(ObtainRewardTextItem));
        TitleScene.Child(row, "Image", image);
        TitleScene.Child(row, "Text", text);
        CommonPrefabs();
    }

    // Prefabs many screens open (call after Login): the sliding message, the item preview popup and its option rows.
    public static void CommonPrefabs()
    {
        TitleScene.Fields(TitleScene.Prefab("Prefabs/Common/SlidingMsg", typeof(SlidingMsg)).GetComponent<SlidingMsg>(), "mMsg");
        Children(TitleScene.Prefab("Prefabs/ItemOptionItem", typeof(ItemOptionItem)), text, "TextKind", "TextValue");
        ItemDetail(TitleScene.Popup<ItemPreviewScript>("Prefabs/ItemPreviewPopup").gameObject);
    }

    // The item detail of the item screens and the preview popup.
    public static void ItemDetail(GameObject go)
    {
        TitleScene.Child(go, "TextItemName", text);
        Children(go, image, "ItemThumb", "ImageBG", "ImageElement", "ImageAncient");
        TitleScene.Child(go, "BaseOptContainer", typeof(UnityEngine.UI.GridLayoutGroup));
        TitleScene.Child(go, "AddOptContainer", typeof(CommonScrollList));
    }

    // An item screen on go (inactive): its ToggleGroup, list, item detail and these Text children, then its component.
    public static T ItemScreen<T>(GameObject go, params string[] texts) where T : InventoryMenuBase
    {
        go.AddComponent<UnityEngine.UI.ToggleGroup>();
        TitleScene.Child(go, "CommonScrollList", typeof(CommonScrollList));
        ItemDetail(go);
        Children(go, text, texts);
        return go.AddComponent<T>();
    }

    // An item list row prefab (Prefabs/ItemListItem with a Toggle, Prefabs/ComposeListItem with a ToggleCustom) wired to OnClickItem.
    public static void ItemRow(string path, Type toggle)
    {
        GameObject row = TitleScene.Prefab(path, toggle, typeof(ItemListItem));
        Children(row, image, "Background", "ItemThumb", "ImageElement", "ImageAncient");
        Children(row, null, "EquipTag", "ImageNew");
        Action<bool> click = row.GetComponent<ItemListItem>().OnClickItem;
        if (toggle == typeof(UnityEngine.UI.Toggle)) row.GetComponent<UnityEngine.UI.Toggle>().onValueChanged.AddListener(click);
        else row.GetComponent<UnityEngine.UI.ToggleCustom>().onValueChanged.AddListener(click);
    }

    public static void InDunFlagPrefab()
    {
        TitleScene.Child(TitleScene.Prefab("Prefabs/InDunFlag", typeof(InDunFlagScript), typeof(Animator)), "Image", image);
    }

    public static void NotifyMsgPrefab()
    {
        TitleScene.Child(TitleScene.Prefab("Prefabs/Common/NotifyMsg", typeof(NotifyMsg)), "Text", text);
    }

    // A cost or reward: an ObtainRewardTextItem with its Image and Text.
    public static void Cost(GameObject parent, string name)
    {
        GameObject go = TitleScene.Child(parent, name, typeof(ObtainRewardTextItem));
        TitleScene.Child(go, "Image", image);
        TitleScene.Child(go, "Text", text);
    }

    // A child per name, with a component of that type (none if null).
    public static void Children(GameObject parent, Type type, params string[] names)
    {
        foreach (string n in names)
            TitleScene.Child(parent, n, type == null ? Type.EmptyTypes : new Type[] { type });
    }

    // The text of a GameBehaviour's named Text child.
    public static string Text(Component c, string name)
    {
        return ((GameBehaviour)c).FindComponentInChild<UnityEngine.UI.Text>(name).text;
    }

    // MainScene's frame (Login's mainScene: delegate { Harness.MainScene("MailMenu"); }): under "MainCanvas" the
    // MenuDepthController with the HomeMenu (Harness.Home: stat texts, stat alert, equip slots 0 and 1), Harness.Menus (its
    // find root) with the StaticBottomMenu and a plain inactive menu per name (add a job's real menu there, built inactive),
    // and the ResourcePanel.
    public static HomeMenu Home;

    public static void MainScene(params string[] menus)
    {
        GameObject canvas = TitleScene.Inactive("MainCanvas");
        canvas.AddComponent<CanvasGroup>();
        GameObject root = TitleScene.Child(canvas, "MenuDepthController");
        GameObject home = TitleScene.Child(root, "HomeMenu");
        Children(home, text, "TextValueAtk", "TextValueDef", "TextValueHp");
        TitleScene.Child(home, "TextStatAlert");
        for (int i = 0; i < 2; i++)
        {
            GameObject slot = TitleScene.Child(home, "EquipSlot" + i, image);
            TitleScene.Child(slot, "ItemThumb", image);
            TitleScene.Child(slot, "ImageAncient", image);
            slot.AddComponent<EquipSlot>().slotIdx = i;
        }
        Home = home.AddComponent<HomeMenu>();
        Menus = TitleScene.Child(root, "Menus").transform;
        TitleScene.Child(Menus.gameObject, "StaticBottomMenu", typeof(StaticBottomMenu));
        foreach (string name in menus)
            TitleScene.Child(Menus.gameObject, name, typeof(AnimationMenuBase)).SetActive(false);
        MenuDepthController ctrl = root.AddComponent<MenuDepthController>();
        ctrl.homeMenu = home;
        ctrl.findRoots = new Transform[] { Menus };

        GameObject panel = TitleScene.Child(canvas, "ResourcePanel");
        ResourcePanel header = panel.AddComponent<ResourcePanel>();
        header.resources = new UnityEngine.UI.Text[3];
        string[] res = { "TextGold", "TextStone", "TextRuby" };
        for (int i = 0; i < 3; i++)
            header.resources[i] = TitleScene.Child(panel, res[i], text).GetComponent<UnityEngine.UI.Text>();
        Children(panel, text, "TextNickname", "TextLV", "TextExpRate");
        TitleScene.Child(panel, "ImageExpBar", image);
        canvas.SetActive(true);
    }

    // The texts of the sliding messages on screen, oldest first.
    public static string[] Slides()
    {
        return Array.ConvertAll(Immortal<SlidingMsgController>.instance.GetComponentsInChildren<SlidingMsg>(), m => m.mMsg.text);
    }

    public static void RunUntil(Func<bool> done, string what, int maxFrames = 3000)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (done())
                return;
            Engine.RunFrame();
            Thread.Sleep(1);
        }
        if (done())
            return;
        StringBuilder errors = new StringBuilder();
        foreach (Exception e in Engine.Errors)
            errors.AppendLine(e.ToString());
        string text = Log;
        Assert.Fail("not reached in " + maxFrames + " frames: " + what + "\n" + errors + text.Substring(Math.Max(0, text.Length - 3000)));
    }

    // A request the server refuses: tap() sends it and the message popup shows the English text; closed, the
    // language switched to Korean, tap() again shows the Korean text. Closes the popups, switches back to English.
    public static void Refused(Action tap, string english, string korean)
    {
        LanguageManager lang = Singleton<LanguageManager>.instance;
        try
        {
            foreach (string expected in new[] { english, korean })
            {
                tap();
                RunUntil(delegate { return Popup<MessagePopup>() != null && !string.IsNullOrEmpty(PopupText()); }, "refusal message");
                Assert.Equal(expected, PopupText());
                Popup<MessagePopup>().OnConfirm();
                Run(2);
                lang.CurrentLanguage = SystemLanguage.Korean;
            }
        }
        finally
        {
            lang.CurrentLanguage = SystemLanguage.English;
        }
    }

    public static T Popup<T>() where T : PopupWindow
    {
        return TitleScene.TopPopup() as T;
    }

    public static string PopupText()
    {
        PopupWindow popup = TitleScene.TopPopup();
        return popup != null ? TitleScene.PopupText(popup) : null;
    }
}
