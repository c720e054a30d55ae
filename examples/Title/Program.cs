// The start: the title scene (TitleScene.cs) run frame by frame, with the user's taps, until MainScene is loaded.
//   Title [--ip 127.0.0.1] [--port 18920] [--player ID] [--nick NAME] [--data FOLDER]
using System;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string ip = "127.0.0.1", player = "player1", nick = "Hero";
        string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PersistentData");
        int port = 18920;
        // Options are read in pairs, so a last option with no value after it is skipped, and
        // int.Parse throws if the port is not a number.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--ip": ip = args[i + 1]; break;
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--player": player = args[i + 1]; break;
                case "--nick": nick = args[i + 1]; break;
                case "--data": data = args[i + 1]; break;
                // Exit code 2 marks a bad option, apart from the 1 and 0 set after the run.
                default: Console.WriteLine("unknown option " + args[i]); return 2;
            }
        }

        // The settings have to be in place before Build, because Build wakes the TitleMenu.
        TitleScene.Settings(data, ip, port, player);
        TitleScene.RegisterPrefabs();
        Engine.RegisterScene("MainScene", delegate { });
        TitleMenu title = TitleScene.Build();

        string result = "timed out";
        bool started = false, named = false;
        // The loop runs at most 3000 frames with a 10 ms sleep after each, so about 30 seconds
        // plus frame time, and stops as soon as MainScene is loaded.
        for (int frame = 0; frame < 3000 && Application.loadedLevelName != "MainScene"; frame++)
        {
            Engine.RunFrame();
            Thread.Sleep(10);
            if (title == null)
                continue;

            // touch to start, as the panel's button would
            if (!started && title.FindComponentInChild("TouchToStartPanel").activeSelf)
            {
                started = true;
                title.OnClickGameStart();
            }

            PopupWindow popup = TitleScene.TopPopup();
            CreateNickPopup nickPopup = popup as CreateNickPopup;
            // The first nickname popup gets the name and is confirmed, and the named flag records
            // this.
            if (nickPopup != null)
            {
                // asked again: the name was refused
                if (named)
                {
                    result = "the nickname " + nick + " is taken";
                    break;
                }
                named = true;
                nickPopup.inputField.text = nick;
                nickPopup.OnConfirm();
            }
            else if (popup != null)
            {
                Console.WriteLine("[popup] " + TitleScene.PopupText(popup));
                popup.OnConfirm();
            }
        }

        // the chat connection is made as the main scene loads
        for (int frame = 0; frame < 100 && Application.loadedLevelName == "MainScene" && !Immortal<NetworkBehaviour>.instance.isConnectedChat; frame++)
        {
            Engine.RunFrame();
            Thread.Sleep(10);
        }

        int code = 1;
        if (Application.loadedLevelName == "MainScene")
        {
            Global g = Singleton<Global>.instance;
            Console.WriteLine(string.Format("MainScene loaded. Lord {0}: level {1}, exp {2}, gold {3}, ruby {4}, stone {5}, items {6}, chat {7}",
                g.Nickname, g.LordLevel, g.LordExp, g.Gold, g.Ruby, g.Stone, g.ItemList.Count,
                Immortal<NetworkBehaviour>.instance.isConnectedChat ? "connected" : "not connected"));
            code = 0;
        }
        else
        {
            Console.WriteLine("Error: " + result);
        }
        // Engine errors are printed whatever the result, before the final Engine.Reset.
        foreach (Exception e in Engine.Errors)
            Console.WriteLine("Game error: " + e.Message);

        Engine.Reset();
        return code;
    }
}
