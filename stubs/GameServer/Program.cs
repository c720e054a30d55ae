// Stand-in for the game's auth, game and chat servers: the console program.
//   GameServer [--auth-port N] [--game-port N] [--chat-port N] [--notice TEXT]
// Console commands: notice <text> | gift <lord> <finance> <amount> | quit
using System;
using System.Threading;
using fmCommon;

namespace GameServer
{
    static class Program
    {
        public static void Main(string[] args)
        {
            int auth = 18920, game = 18921, chat = 18922;
            string notice = string.Empty;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--auth-port": auth = int.Parse(args[i + 1]); break;
                    case "--game-port": game = int.Parse(args[i + 1]); break;
                    case "--chat-port": chat = int.Parse(args[i + 1]); break;
                    case "--notice": notice = args[i + 1]; break;
                    default: Console.WriteLine("unknown option " + args[i]); return;
                }
            }

            Server server = new Server(auth, game, chat, notice);
            server.Start();
            Console.WriteLine(string.Format("auth {0}:{1}, game {0}:{2}, chat {0}:{3}", Server.Host, server.AuthPort, server.GamePort, server.ChatPort));
            Console.WriteLine("commands: notice <text> | gift <lord> <finance> <amount> | quit");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                string[] words = line.Split(' ');
                if (words[0] == "quit")
                {
                    server.Stop();
                    return;
                }
                else if (words[0] == "notice" && words.Length > 1)
                {
                    server.SendNotice(line.Substring(7));
                }
                else if (words[0] == "gift" && words.Length == 4)
                {
                    try
                    {
                        eFinance finance = (eFinance)Enum.Parse(typeof(eFinance), words[2]);
                        Console.WriteLine(server.Gift(words[1], finance, int.Parse(words[3])) ? "sent" : "no such lord or finance");
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
                else if (line.Length > 0)
                {
                    Console.WriteLine("commands: notice <text> | gift <lord> <finance> <amount> | quit");
                }
            }
            // no console (started in the background): keep serving
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
