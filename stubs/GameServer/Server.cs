// Stand-in for the game's auth, game and chat servers: one process, in memory, listening on 127.0.0.1 only.
// This file: the sockets (framing by the length field), the dispatch of requests to their handlers,
// the pushes and the operator commands. Handlers.cs answers the requests, Lord.cs keeps the state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using fmCommon;

namespace GameServer
{
    public partial class Server
    {
        public const string Host = "127.0.0.1";

        /// <summary>
        /// Answer to a refused request that no screen of the game sends, so fmCommon's eErrorCode has
        /// no member for it (an unknown slot, a wrong clear code).
        /// </summary>
        public const eErrorCode Refused = (eErrorCode)(-1);

        internal class Conn
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public bool IsChat;
            public Account Account;
        }

        /// <summary>
        /// An answer carrying only a type and an error code (its body is empty).
        /// </summary>
        class Reply : FmPacket
        {
            PacketType type;

            public Reply(PacketType type, eErrorCode error)
            {
                this.type = type;
                ErrorCode = error;
            }

            public override PacketType GetPacketType() { return type; }
        }

        delegate FmPacket Handler(Conn conn, Packet packet);

        readonly object sync = new object();
        readonly Dictionary<PacketType, Handler> handlers = new Dictionary<PacketType, Handler>();
        readonly List<Conn> conns = new List<Conn>();
        readonly List<TcpListener> listeners = new List<TcpListener>();
        List<KeyValuePair<Conn, FmPacket>> outbox = new List<KeyValuePair<Conn, FmPacket>>();
        readonly Random rnd = new Random();

        int authPort, gamePort, chatPort;

        /// <summary>Text of the auth server's notice; empty shows none.</summary>
        public string Notice;

        /// <summary>The game constants sent to the client (the chat address is filled in by Start).</summary>
        public fmGameConst Const = new fmGameConst() { MazeEnterLv = 2, DTombEnterLv = 3, MaxHaveItemCnt = 100, ChatSvrIp = Host };

        public fmDataTable Table;

        public int AuthPort { get { return authPort; } }
        public int GamePort { get { return gamePort; } }
        public int ChatPort { get { return chatPort; } }

        /// <summary>
        /// Port 0 picks a free port; the chosen ports can be read after Start.
        /// </summary>
        public Server(int authPort, int gamePort, int chatPort, string notice)
        {
            this.authPort = authPort;
            this.gamePort = gamePort;
            this.chatPort = chatPort;
            Notice = notice;
            Register();
        }

        public void Start()
        {
            Table = new fmDataTableLoader().Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/Binary/fmData"));
            authPort = Listen(authPort, false);
            gamePort = Listen(gamePort, false);
            chatPort = Listen(chatPort, true);
            Const.ChatSvrPort = chatPort;
        }

        public void Stop()
        {
            lock (sync)
            {
                foreach (TcpListener l in listeners)
                    l.Stop();
                listeners.Clear();
                foreach (Conn c in conns)
                    c.Client.Close();
                conns.Clear();
            }
        }

        public static void Log(string text)
        {
            Console.WriteLine("[server] " + text);
        }

        int Listen(int port, bool chat)
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            listeners.Add(l);
            Thread t = new Thread(() => AcceptLoop(l, chat));
            t.IsBackground = true;
            t.Start();
            return ((IPEndPoint)l.LocalEndpoint).Port;
        }

        void AcceptLoop(TcpListener l, bool chat)
        {
            try
            {
                while (true)
                {
                    TcpClient c = l.AcceptTcpClient();
                    c.NoDelay = true;
                    Conn conn = new Conn() { Client = c, Stream = c.GetStream(), IsChat = chat };
                    lock (sync)
                        conns.Add(conn);
                    Thread t = new Thread(() => ReadLoop(conn));
                    t.IsBackground = true;
                    t.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        /// <summary>
        /// Frames by the length field at the front of the header: several packets may come in one
        /// read, or one packet over several. Only the client closes; a 0-byte read ends the loop.
        /// </summary>
        void ReadLoop(Conn conn)
        {
            byte[] buf = new byte[16384];
            int have = 0;
            try
            {
                while (true)
                {
                    if (have == buf.Length)
                        Array.Resize(ref buf, buf.Length * 2);
                    int n = conn.Stream.Read(buf, have, buf.Length - have);
                    if (n <= 0)
                        break;
                    have += n;
                    while (have >= 8)
                    {
                        int len = buf.GetPacketLen();
                        if (len < 16)
                            throw new InvalidDataException("bad packet length " + len);
                        if (have < len)
                            break;
                        Packet p = new Packet(buf, 0, len);
                        Array.Copy(buf, len, buf, 0, have - len);
                        have -= len;
                        Handle(conn, p);
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is ObjectDisposedException))
                    Log(e.ToString());
            }
            lock (sync)
            {
                conns.Remove(conn);
                if (conn.Account != null && conn.Account.Lord != null && conn.Account.Lord.Conn == conn)
                    conn.Account.Lord.Conn = null;
            }
            conn.Client.Close();
        }

        void Handle(Conn conn, Packet p)
        {
            PacketType type = p.GetPacketType();
            FmPacket rs = null;
            lock (sync)
            {
                Handler h;
                if (!handlers.TryGetValue(type, out h))
                {
                    Log("no handler for " + type);
                    return;
                }
                try
                {
                    rs = h(conn, p);
                }
                catch (Exception e)
                {
                    Log(type + ": " + e);
                    if (type != PacketType.PT_CG_MISSION_DAILYCOUNTING_RQ)
                        rs = new Reply(type + 1, Refused);
                }
            }
            if (rs != null)
                Send(conn, rs);
            Flush();
        }

        void Send(Conn conn, FmPacket fp)
        {
            Packet p = new Packet(fp);
            if (p.GetPacketLen() > 10240)
                Log("packet over 10240 bytes: " + fp.GetPacketType());
            lock (conn)
            {
                try
                {
                    conn.Stream.Write(p.GetBuffer(), 0, p.GetPacketLen());
                }
                catch (Exception)
                {
                    // the peer is gone; its read loop cleans up
                }
            }
        }

        /// <summary>
        /// Queues a push; it goes out after the reply of the request being handled.
        /// </summary>
        void Push(Conn conn, FmPacket fp)
        {
            if (conn != null)
                outbox.Add(new KeyValuePair<Conn, FmPacket>(conn, fp));
        }

        void Flush()
        {
            List<KeyValuePair<Conn, FmPacket>> list;
            lock (sync)
            {
                list = outbox;
                outbox = new List<KeyValuePair<Conn, FmPacket>>();
            }
            foreach (KeyValuePair<Conn, FmPacket> kv in list)
                Send(kv.Key, kv.Value);
        }

        /// <summary>
        /// Registers the handler of a request type; the answer returned goes back (null: none).
        /// </summary>
        void On<T>(Func<Conn, T, FmPacket> f) where T : FmPacket, new()
        {
            handlers[new T().GetPacketType()] = (c, p) => f(c, p.Parse<T>());
        }

        /// <summary>
        /// A request that needs the lord of the connection (entered or just created).
        /// </summary>
        void OnLord<T>(Func<Lord, T, FmPacket> f) where T : FmPacket, new()
        {
            On<T>((c, rq) =>
            {
                if (c.Account == null || c.Account.Lord == null)
                    return Fail(rq, eErrorCode.Lord_NotExist);
                return f(c.Account.Lord, rq);
            });
        }

        static FmPacket Fail(FmPacket rq, eErrorCode error)
        {
            return new Reply(rq.GetPacketType() + 1, error);
        }

        /// <summary>
        /// Operator notice: a popup on every connected game client.
        /// </summary>
        public void SendNotice(string text)
        {
            lock (sync)
            {
                foreach (Lord l in lords)
                    Push(l.Conn, new PT_OC_Broadcast_Public_NT() { m_strContents = text });
            }
            Flush();
        }

        /// <summary>
        /// For tests: drops the lord's game connection, by a reset (as a lost network) or an orderly close.
        /// </summary>
        public void Drop(string lordName, bool reset)
        {
            lock (sync)
            {
                TcpClient c = FindLord(lordName).Conn.Client;
                if (reset)
                    c.Client.Close(0);
                else
                    c.Close();
            }
        }

        /// <summary>
        /// Operator gift: credits the lord and tells it if it is connected. False if no such lord.
        /// </summary>
        public bool Gift(string lordName, eFinance finance, int amount)
        {
            lock (sync)
            {
                Lord l = FindLord(lordName);
                if (l == null || !Credit(l, finance, amount))
                    return false;
                PT_OC_Broadcast_Private_NT nt = new PT_OC_Broadcast_Private_NT();
                nt.ModiInfos.Add(new fmOpInfo() { Finance = finance, Amount = amount });
                Push(l.Conn, nt);
            }
            Flush();
            return true;
        }

        /// <summary>
        /// A lord's Epic-or-better item, shown to the others through the chat connections (the client
        /// skips a notice carrying its own name).
        /// </summary>
        void Broadcast(Lord lord, rdItem item)
        {
            if (item.Grade < eGrade.Epic)
                return;
            foreach (Conn c in conns)
            {
                if (c.IsChat)
                    Push(c, new PT_GC_Broadcast_Public_NT() { m_strName = lord.Info.Name, m_strContents = Newtonsoft.Json.JsonConvert.SerializeObject(item) });
            }
        }
    }
}
