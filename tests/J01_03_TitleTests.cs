// J1-J3: the title scene, from start-up to MainScene.
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using fmCommon;

public class J01_03_TitleTests
{
    /// <summary>
    /// Shortcut to the Global singleton that the title flow fills in: the token, player id,
    /// nickname, gold and the lists checked below.
    /// </summary>
    static Global G { get { return Singleton<Global>.instance; } }

    [Fact]
    public void J1_StartAndSignIn()
    {
        Harness.Server.Notice = "Welcome, J1";
        try
        {
            TitleMenu title = Harness.Start("j1-player");
            Assert.Contains("Log start", Harness.Log);
            Assert.NotNull(Object.FindObjectOfType(typeof(VideoAdsManager)));
            Assert.False(Immortal<VideoAdsManager>.instance.isReady());
            Assert.Equal(SystemLanguage.English, Singleton<LanguageManager>.instance.CurrentLanguage);
            // J2 expects this same English text when a taken nickname is refused.
            Assert.Equal("That name is already taken.", Singleton<LanguageManager>.instance.Get("eErrorCode.Lord_AlreadyExistName"));
            Assert.Equal(G.DpAppVersion, title.textVer.text);
            Harness.Run(1);
            Assert.True(title.objCanvas.blocksRaycasts);   // the popups cleared: input given back

            // the auth server's notice, after sign-in and connect
            Harness.RunUntil(delegate { return Harness.Popup<MessagePopup>() != null; }, "notice popup");
            Assert.True(Singleton<DataTable>.instance.isLoad);
            // a new table version replaces the loaded table
            DataTable tables = Singleton<DataTable>.instance;
            // The bundled table file in the test output folder. The patch below edits only an
            // in-memory copy of its text.
            string bundled = Path.Combine(System.AppContext.BaseDirectory, "Resources/Binary/fmData");
            try
            {
                // Every "m_nEnterLv":1, becomes 2, so explore entry 11, which is 1 in the bundled
                // file, reads 2 once version 2 is loaded.
                tables.UpdateTableVersion(2, Encoding.UTF8.GetBytes(File.ReadAllText(bundled).Replace("\"m_nEnterLv\":1,", "\"m_nEnterLv\":2,")));
                Assert.Equal(2, tables.Version);
                Assert.Equal(2, tables.Table.Find<fmDataExplore>(11).m_nEnterLv);
            }
            finally
            {
                // Reloading the untouched bytes as version 1 keeps the patched table out of
                // everything that follows, even when an assertion above fails.
                tables.UpdateTableVersion(1, File.ReadAllBytes(bundled));
            }
            Assert.Equal(1, tables.Table.Find<fmDataExplore>(11).m_nEnterLv);
            Assert.NotNull(Object.FindObjectOfType(typeof(AdsMobManager)));
            // The expected name keeps its trailing space, and Assert.Equal compares it character
            // for character.
            Assert.Equal("ruby_100 ", Immortal<IAPWrapper>.instance.GetName("ruby_100"));
            Assert.Equal("j1-player", G.GoogleID);
            Assert.Contains("Trying Connect To Auth...127.0.0.1:" + Harness.Server.AuthPort, Harness.Log);
            Assert.Equal("Welcome, J1", Harness.PopupText());
            Assert.StartsWith("NoticePopup", Harness.Popup<MessagePopup>().name);

            // closing it logs in: token, touch to start, then the game server of the reply
            Harness.TouchToStart();
            // Touch to start signs in to the auth server, and the reply carries the token.
            Assert.False(string.IsNullOrEmpty(G.Token));
            Assert.False(title.FindComponentInChild("ServerSelectPanel").activeSelf);
            // Waits for both the game-server connection and the title canvas fully faded in,
            // because the checks after it rely on both.
            Harness.RunUntil(delegate { return Immortal<NetworkBehaviour>.instance.isConnectedGame && title.objCanvas.alpha == 1f; }, "game server, title shown");
            Assert.Equal("Login to Auth...", GameObject.Find("ProcessText").GetComponent<Text>().text);
            Assert.True(title.objCanvas.interactable);
            Assert.Contains("Trying Connect To Game...127.0.0.1:" + Harness.Server.GamePort, Harness.Log);
            // Engine.Errors collects exceptions thrown while frames ran. Empty means none of the
            // game's code failed during the whole flow.
            Assert.Empty(Engine.Errors);
        }
        finally
        {
            Harness.Server.Notice = "";
        }
    }

    [Fact]
    public void J2_CreateLord()
    {
        // A first player takes the name J2Taken, so it already exists on the shared server when
        // j2-player asks for it.
        Harness.Login("j2-rival", "J2Taken");

        // Start resets the engine and uses a new data folder, so j2-player begins on a fresh title
        // scene.
        Harness.Start("j2-player");
        Harness.TouchToStart();
        Harness.EnterNickname("J2Taken");
        Harness.RunUntil(delegate { return Harness.Popup<MessagePopup>() != null; }, "name taken message");
        Assert.Equal("That name is already taken.", Harness.PopupText());
        // EnterNickname then waits for the nickname popup again before typing the second name.
        Harness.Popup<MessagePopup>().OnConfirm();

        Harness.EnterNickname("J2Lord");
        Harness.RunUntil(delegate { return Application.loadedLevelName == "MainScene"; }, "MainScene");
        // The server's record of the new lord. The client's gold and item count must match what
        // the server sent at login.
        GameServer.Lord lord = Harness.Lord("J2Lord");
        Assert.NotNull(lord);
        Assert.Equal("J2Lord", G.Nickname);
        Assert.Equal(1, G.LordLevel);
        Assert.Equal(lord.Info.Gold, G.Gold);
        Assert.Equal(lord.Items.Count, G.ItemList.Count);
        Assert.Equal(Harness.Server.ChatPort, G.GameConst.ChatSvrPort);
        Harness.RunUntil(delegate { return Immortal<NetworkBehaviour>.instance.isConnectedChat; }, "chat");
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void J3_EnterWorld()
    {
        // Login creates the lord. The edits below change only the server's record, so the second
        // sign-in has to carry them to the client.
        Harness.Login("j3-player", "J3Lord");
        GameServer.Lord lord = Harness.Lord("J3Lord");
        lord.Info.Gold = 777;
        lord.Stat.Point = 9;
        // Flipped rather than set, so the check holds whatever the new lord's first map starts as.
        lord.Maps[0].Open = !lord.Maps[0].Open;
        lord.InDuns[0].CurPlace = 2;

        // Without a data path, Start makes a fresh folder, so nothing read here can come from
        // files the first login wrote.
        Harness.Start("j3-player");
        Harness.TouchToStart();
        Harness.RunUntil(delegate
        {
            // Asserting inside the predicate fails the test on any frame where the nickname popup
            // shows, since a lord that already exists must not be asked for a name.
            Assert.Null(Harness.Popup<CreateNickPopup>());
            return Application.loadedLevelName == "MainScene";
        }, "MainScene");
        Assert.Equal("J3Lord", G.Nickname);
        Assert.Equal(777, G.Gold);
        Assert.Equal(9, G.LordStat.Point);
        Assert.Equal(lord.Maps[0].Open, G.isMapOpened(lord.Maps[0].Code));
        Assert.Equal(2, G.GetInDunState(lord.InDuns[0].Code).CurPlace);
        // Missions, and items below, are compared code by code in order, not just by count.
        Assert.Equal(lord.Missions.Select(r => r.Code), G.MissionList.Select(r => r.Code));
        Assert.Equal(Harness.Server.Const.MazeEnterLv, G.GameConst.MazeEnterLv);
        Assert.Equal(lord.Items.Select(r => r.Code), G.ItemList.Select(r => r.Code));
        Assert.Empty(Engine.Errors);
    }
}
