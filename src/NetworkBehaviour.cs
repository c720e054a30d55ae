/*
 * Owns the auth, game and chat TCP clients and turns their byte streams into packets that are
 * handled in Unity's Update. Connect requests only store a delegate, which the next Update calls.
 * Received chunks are reassembled into whole packets in a per-stream buffer and queued, and Update
 * passes each one to the handler the dispatcher holds for its type. Send registers a response
 * handler under the request type plus one, and a static per-type gate blocks a second send until
 * that response arrives. A disconnect or error on auth or game clears every client's handlers, the
 * pending response handlers and the partial streams.
 */
using fmCommon;
using fmClient;
using ExtensionMethods;
using System;
using System.Collections;
using System.Collections.Generic;

public class NetworkBehaviour : Immortal<NetworkBehaviour>
{
    /// <summary>
    /// Holds the send rules for one packet type: canSend is the gate that Send closes and the
    /// response reopens, canDuplicate lets a type bypass the gate, and showIndicator shows the
    /// loading indicator for gated sends.
    /// </summary>
    private class ProtocolChecker
    {
        public bool canSend;
        public bool canDuplicate;
        public bool showIndicator;

        public ProtocolChecker(bool _canDuplicate, bool _showIndicator)
        {
            this.canSend = true;
            this.canDuplicate = _canDuplicate;
            this.showIndicator = _showIndicator;
        }

        /// <summary>
        /// Static, so entries outlive any one NetworkBehaviour; InitProcolChecker adds only missing
        /// types and reopens the rest.
        /// </summary>
        static public Dictionary<PacketType, ProtocolChecker> SendCheker = new Dictionary<PacketType, ProtocolChecker>();
    }

    public class ServerInfo
    {
        public string ip;
        public int port;
    }

    /// <summary>
    /// These are pending connect requests: the Connect methods set them, and the next Update
    /// invokes and clears them; while one is set, a repeated Connect call returns at once.
    /// </summary>
    private delegate void ConnectToServerDelegate(string ip, int port);
    private ConnectToServerDelegate tryConnectAuth = null;
    private ConnectToServerDelegate tryConnectGame = null;
    private ConnectToServerDelegate tryConnectChat = null;

    private string serverip = "203.0.113.10";
    private int serverport = 18920;
    private Client m_clientAuth = new Client();
    private Client m_clientGame = new Client();
    private Client m_clientChat = new Client();
    private OnPacketDispacher m_dispatcher = new OnPacketDispacher();

    // Each stream buffer holds the largest packet (10 KB) less one byte, still waiting for its
    // end, plus one whole receive chunk (Client's 8 KB).
    private int m_readByte;
    private byte[] readBuffer = new byte[1024 * 18];

    private int m_chatReadByte;
    private byte[] chatBuffer = new byte[1024 * 18];

    private readonly int PacketProcessingCount = 5;
    /// <summary>
    /// Hands packets from the receive handlers to Update, so packet handlers run in Update rather
    /// than in the socket callback.
    /// </summary>
    private Queue receiveQueue = new Queue();

    //Retry
    private FmPacket retryPacket = null;
    private OnPacket retryOnPacket = null;
    private ServerInfo gameServerInfo = new ServerInfo();
    private ServerInfo chatServerInfo = new ServerInfo();

    private delegate void RetryConnectGame();
    /// <summary>
    /// Update calls each of these while it is set; RetryConnect and RetrySend clear their own, so
    /// each runs once.
    /// </summary>
    private RetryConnectGame onRetryConnect = null;
    private RetryConnectGame onRetrySend = null;

    private void InitProcolChecker()
    {
        // Walks every PacketType value so that any type Send looks up has an entry; Send indexes
        // the table directly and would throw for a missing type.
        PacketType[] packets = Enum.GetValues(typeof(PacketType)) as PacketType[];

        for (int i = 0; i < packets.Length; ++i)
        {
            if (!ProtocolChecker.SendCheker.ContainsKey(packets[i]))
            {
                InitProtocol(packets[i]);
            }

            ProtocolChecker.SendCheker[packets[i]].canSend = true;
        }
    }

    private static void InitProtocol(PacketType packet)
    {
        switch (packet)
        {
            // Always able (disconnect possible)
            case PacketType.PT_CG_LORD_ENTERWORLD_RQ:
            case PacketType.PT_GC_REQUEST_AUTOCONNECT_LOGIN_RQ:
                ProtocolChecker.SendCheker.Add(packet, new ProtocolChecker(true, true));
                break;
            // no indicator
            case PacketType.PT_CG_CHEAT_FREESET_PC_RQ:
            case PacketType.PT_CG_CHEAT_FREESET_PC_RS:
            case PacketType.PT_CG_CHEAT_FREESET_PC_HEARTBEAT_NT:
            case PacketType.PT_CG_CHEAT_FREESET_PH_HEARTBEAT_NT:
                ProtocolChecker.SendCheker.Add(packet, new ProtocolChecker(false, false));
                break;
            default:
                ProtocolChecker.SendCheker.Add(packet, new ProtocolChecker(false, true));
                break;
        }
    }

    /// <summary>
    /// is connect auth
    /// </summary>
    public bool isConnectAuth
    {
        get { return m_clientAuth.IsConnected(); }
    }

    public bool isConnectedGame
    {
        get { return m_clientGame.IsConnected(); }
    }

    public bool isConnectedChat
    {
        get { return m_clientChat.IsConnected(); }
    }

    public bool isConnected
    {
        get { return isConnectAuth & isConnectedGame; }
    }

    public override void Awake()
    {
        base.Awake();
        
        InitProcolChecker();
    }

    /// <summary>
    /// Gates are reopened here as well, because a client that was not connected raises no
    /// disconnect event.
    /// </summary>
    public void Reset()
    {
        DisconnectAuth();
        DisconnectGame();
        DisconnectChat();

        InitProcolChecker();
    }

    void OnDestroy()
    {
        Reset();
    }

    public void DisconnectAuth()
    {
        if (isConnectAuth)
        {
            m_clientAuth.Disconnect();
        }
    }

    public void DisconnectGame()
    {
        if (isConnectedGame)
        {
            m_clientGame.Disconnect();
        }
    }

    public void DisconnectChat()
    {
        if (isConnectedChat)
        {
            m_clientChat.Disconnect();
        }
    }

    /// <summary>
    /// Handlers are added with += and removed by OnDisconnected or OnError through Client.Reset;
    /// the connection starts on the next Update using the stored gameServerInfo.
    /// </summary>
    public void ConnectGame(ServerInfo si, bool retryable = true)
    {
        if (tryConnectGame != null)
        {
            return;
        }

        this.gameServerInfo = si;
        Immortal<LoadIndicator>.instance.Show();
        m_clientGame.m_handlerConnected += OnConnected;
        m_clientGame.m_handlerDisconnected += OnDisconnected;
        m_clientGame.m_handlerReceived += OnReceived;
        m_clientGame.m_handlerError += OnError;
        tryConnectGame = m_clientGame.Connect; 
    }

    public void ConnectChat(string ip, int port)
    {
        if (tryConnectChat != null)
        {
            return;
        }

        this.chatServerInfo.ip = ip;
        this.chatServerInfo.port = port;
        // Chat has no disconnect or error handler to clear its handlers, so they are cleared here
        // before being added again.
        m_clientChat.Reset();
        m_clientChat.m_handlerConnected += OnConnected;
        m_clientChat.m_handlerReceived += OnReceivedChat; 
        tryConnectChat = m_clientChat.Connect;
    }

    public void ConnectAuth()
    {
        if (tryConnectAuth != null)
        {
            return;
        }

        m_clientAuth.m_handlerConnected += OnConnected;
        m_clientAuth.m_handlerDisconnected += OnDisconnected;
        m_clientAuth.m_handlerReceived += OnReceived;
        m_clientAuth.m_handlerError += OnError;
        // A saved PlayerPrefs address wins; the field values serve only as defaults when none is
        // saved.
        serverip = UnityEngine.PlayerPrefs.GetString("AuthServerIP", serverip);
        serverport = UnityEngine.PlayerPrefs.GetInt("AuthServerPort", serverport);
        tryConnectAuth = m_clientAuth.Connect;
    }

    void OnConnected(string endpoint)
    {
        Logger.Log(endpoint + " has connected!!");

        // A packet stored for retry is resent from Update through RetrySend once any client
        // connects.
        if (retryPacket != null)
        {
            onRetrySend = RetrySend;
        }
    }

    /// <summary>
    /// Reached only for the auth and game clients. It runs before Client.Disconnect closes the
    /// socket, and it drops every pending response handler, so replies to earlier requests find no
    /// one-shot handler.
    /// </summary>
    void OnDisconnected(string endpoint)
    {
        m_clientAuth.Reset();
        m_clientGame.Reset();
        m_clientChat.Reset();
        m_dispatcher.Reset();
        InitProcolChecker();
        // Partly received packets are dropped, so a new connection's stream starts clean.
        m_readByte = 0;
        m_chatReadByte = 0;
        Logger.Log("<color=red>" + endpoint + " has disconnected!!</color>");
    }

    /// <summary>
    /// Also reached, with a null message, from SendGame, SendAuth and SendBuf when Client.Send
    /// throws, as it does on a closed client; the error is then passed on to PacketResponseHandler.
    /// </summary>
    void OnError(string message, Exception ex)
    {
        m_clientAuth.Reset();
        m_clientGame.Reset();
        m_clientChat.Reset();
        m_dispatcher.Reset();
        InitProcolChecker();
        m_readByte = 0;
        m_chatReadByte = 0;
        Logger.Log("<color=red>Network Error</color>" + message + "\n" + ex.Message);
        Immortal<PacketResponseHandler>.instance.OnError(eErrorCode.SOCIAL_CONNECT_ERR, null);
    }

    void SendGame(FmPacket fp, OnPacket onPacket)
    {
        Logger.Log("<color=#00AF00>" + fp.GetPacketType() + "</color>");
        Packet packet = new Packet(fp);

        try 
        {
            m_clientGame.Send(packet.GetBuffer(), 0, packet.GetPacketLen());
            // Registered only after Send returns without throwing.
            m_dispatcher.Add(packet.GetPacketType() + 1, onPacket);
        }
        catch (Exception e)
        {
            OnError(null, e);
        }
    }

    void SendAuth(FmPacket fp, OnPacket onPacket)
    {
        Logger.Log("<color=#00AF00>" + fp.GetPacketType() + "</color>");
        Packet packet = new Packet(fp);

        try
        {
            m_clientAuth.Send(packet.GetBuffer(), 0, packet.GetPacketLen());
            m_dispatcher.Add(packet.GetPacketType() + 1, onPacket);
        }
        catch (Exception e)
        {
            OnError(null, e);
        }
    }

    /// <summary>
    /// A null or empty targetServer sends on the game client; any other value sends on the auth
    /// client.
    /// </summary>
    public void Send(FmPacket fp, OnPacket onPacket, string targetServer = null)
    {
        ProtocolChecker checker = ProtocolChecker.SendCheker[fp.GetPacketType()];
        bool canSend = checker.canSend;

        // Closed before sending, even for duplicable types and for sends that are skipped, so a
        // send error that reopens every gate leaves this one open too; the gate reopens when a
        // response arrives.
        checker.canSend = false;

        // Appended so that the indicator closes and the gate reopens only when the response
        // handler runs from Update.
        onPacket += packet =>
        {
            Immortal<LoadIndicator>.instance.Close();
            checker.canSend = true;
        };
        
        // Example: with two sends of a gated type before its reply, the first sees canSend true
        // and goes out, and the second sees false and sends nothing. Duplicable types go out every
        // time, without the indicator.
        if (checker.canDuplicate)
        {
            if (string.IsNullOrEmpty(targetServer))
            {
                SendGame(fp, onPacket);
            }
            else
            {
                SendAuth(fp, onPacket);
            }
        }
        else if (canSend)
        {
            if (checker.showIndicator)
            {
                Immortal<LoadIndicator>.instance.Show();
            }

            if (string.IsNullOrEmpty(targetServer))
            {
                SendGame(fp, onPacket);
            }
            else
            {
                SendAuth(fp, onPacket);
            }
        }
    }

    /// <summary>
    /// Sends raw bytes on the game client with no gate and no response handler, so several packets
    /// can go out in one write.
    /// </summary>
    public void SendBuf(byte[] buf, int size)
    {
        try
        {
            m_clientGame.Send(buf, 0, size);
        }
        catch (Exception e)
        {
            OnError(null, e);
        }
    }

    void OnReceived(byte[] buffer, int offset, int length)
    {
        // Reject chunks that would overflow the stream buffer; buffered bytes are discarded first
        // so the next chunk starts clean.
        if (length < 0 || length > readBuffer.Length - m_readByte)
        {
            m_readByte = 0;
            throw new InvalidOperationException("Receive buffer overflow");
        }

        Array.Copy(buffer, offset, readBuffer, m_readByte, length);

        m_readByte += length;

        // Example: 3 bytes were left over and a 100-byte chunk arrives, so m_readByte is 103. If
        // the first packet is 60 bytes, it is queued, the other 43 bytes move to the front, and
        // the loop reads again, stopping if the next length is above 43.
        while (true) 
        {
			if (m_readByte < 8)
            {
                break;
            }

            var packetLen = readBuffer.GetPacketLen();

            // The exception goes back to Client.ReceiveCallback, which passes it to OnError for
            // the game and auth streams.
            if (packetLen <= 0 || packetLen > readBuffer.Length)
            {
                m_readByte = 0;
                throw new InvalidOperationException("Invalid packet length");
            }

			if (packetLen > m_readByte)
            {
                break;
            }

			Packet packet = new Packet(readBuffer, 0, packetLen);
			m_readByte -= packetLen;

            if (m_readByte > 0)
            {
                // Leftover bytes move to index 0, where the next pass reads its length.
                Array.Copy(readBuffer, packetLen, readBuffer, 0, m_readByte);
            }

            receiveQueue.Enqueue(packet);
        }
    }

    /// <summary>
    /// Does the same reassembly as OnReceived on the chat stream's own buffer; chat has no error
    /// handler, so the exceptions thrown here are not reported onward.
    /// </summary>
    void OnReceivedChat(byte[] buffer, int offset, int length)
    {
        if (length < 0 || length > chatBuffer.Length - m_chatReadByte)
        {
            m_chatReadByte = 0;
            throw new InvalidOperationException("Receive buffer overflow");
        }

        Array.Copy(buffer, offset, chatBuffer, m_chatReadByte, length);

        m_chatReadByte += length;

        while (true)
        {
            if (m_chatReadByte < 8)
            {
                break;
            }

            var packetLen = chatBuffer.GetPacketLen();

            if (packetLen <= 0 || packetLen > chatBuffer.Length)
            {
                m_chatReadByte = 0;
                throw new InvalidOperationException("Invalid packet length");
            }

            if (packetLen > m_chatReadByte)
            {
                break;
            }

            Packet packet = new Packet(chatBuffer, 0, packetLen);
            m_chatReadByte -= packetLen;

            if (m_chatReadByte > 0)
            {
                Array.Copy(chatBuffer, packetLen, chatBuffer, 0, m_chatReadByte);
            }

            receiveQueue.Enqueue(packet);
        }
    }

    /// <summary>
    /// Pending connects run first, then up to PacketProcessingCount queued packets, then the retry
    /// steps.
    /// </summary>
    void Update()
    {
        if (tryConnectAuth != null)
        {
            Logger.Log("Trying Connect To Auth..." + serverip + ":" + serverport);
            tryConnectAuth(serverip, serverport);
            tryConnectAuth = null;
        }

        if (tryConnectGame != null)
        {
            Logger.Log("Trying Connect To Game..." + gameServerInfo.ip + ":" + gameServerInfo.port);
            tryConnectGame(gameServerInfo.ip, gameServerInfo.port);
            tryConnectGame = null;
        }

        if (tryConnectChat != null)
        {
            Logger.Log("Trying Connect To Chat..." + chatServerInfo.ip + ":" + chatServerInfo.port);
            tryConnectChat(chatServerInfo.ip, chatServerInfo.port);
            tryConnectChat = null;
        }

        for (int i = 0; i < PacketProcessingCount; ++i)
        {
            if (receiveQueue.Count > 0)
            {
                Packet received = receiveQueue.Dequeue() as Packet;

                Logger.Log("<color=#2020FF>" + received.GetPacketType() + "</color>");

                OnPacket onPacket = null;

                // If a packet type has no handler in either dispatcher table, processing stops for
                // this frame; that packet has already been dequeued and is not handled.
                if (!m_dispatcher.TryGetFunc(received.GetPacketType(), out onPacket))
                {
                    return;
                }

                onPacket(received);
            }
        }

        if (onRetryConnect != null)
        {
            onRetryConnect();
        }

        if (onRetrySend != null)
        {
            onRetrySend();
        }
    }
    
    void RetryConnect()
    {
        ConnectGame(gameServerInfo, false);
        onRetryConnect = null;
    }

    /// <summary>
    /// Sends enter-world with the stored token first, and resends the saved packet and handler only
    /// when its response arrives; it calls SendGame directly, so no send gate applies.
    /// </summary>
    void RetrySend()
    {
        using (PT_CG_Lord_EnterWorld_RQ req = new PT_CG_Lord_EnterWorld_RQ())
        {
            req.m_strToken = Singleton<Global>.instance.Token;
            SendGame(req, packet => 
            {
                SendGame(retryPacket, retryOnPacket);
                retryPacket = null;
            });
        }

        onRetrySend = null;
    }
}
