/*
 * Drives the title screen from app start until the main scene loads. Awake and Start set up
 * platform options, language, data tables, purchasable products and ads, and then request Play
 * Games sign-in. The sign-in event starts StartProcess, which connects to the auth server and
 * fetches a notice. LoginRequest runs after the notice, either directly or once its popup closes;
 * it stores the token and the game server address, then shows the touch-to-start panel. Tapping
 * start runs EnterWorld, which loads the player's lord or opens nickname creation, and both paths
 * end in onReceivedGameConst, which loads items, changes scene and connects chat.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using fmCommon;
using Prime31;

public class TitleMenu : GameBehaviour {

    public CanvasGroup objCanvas;

    public UnityEngine.UI.Text textVer;

    /// <summary>
    /// Copied into the ProcessText object by Update on every frame.
    /// </summary>
    string processMsg;

    string nickname = string.Empty;

	CommonScrollList serverList;

    UnityEngine.UI.ToggleGroup toggleGroup;

    GameObject serverListPanel;
    GameObject touchStartPanel;

    /// <summary>
    /// Filled by LoginRequest from the auth response and used by EnterWorld to connect, so it holds
    /// an address only after login has succeeded.
    /// </summary>
    NetworkBehaviour.ServerInfo gameServerInfo;

    // 앱 시작 시 초기화
    protected override void Awake()
    {
        base.Awake();

        // Applied only on iOS players, before any other setup runs.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

        // 프레임 30으로 설정
        Application.targetFrameRate = 30;

        // logger
        Immortal<Logger>.instance.DoStart();

        Immortal<VideoAdsManager>.instance.Initialize(true, false, false);

        // language
        var lan = PlayerPrefs.GetString("Language", Application.systemLanguage.ToString());
        // The saved name, or the system language name when nothing is saved, must parse as a
        // SystemLanguage value, because Enum.Parse throws otherwise.
        SystemLanguage sl = (SystemLanguage)System.Enum.Parse(typeof(SystemLanguage), lan);
        
        Singleton<LanguageManager>.instance.CurrentLanguage = sl;
        
        serverList = FindComponentInChild<CommonScrollList>("ServerList");

        toggleGroup = GetComponent<UnityEngine.UI.ToggleGroup>();

        serverListPanel = FindComponentInChild("ServerSelectPanel");

        touchStartPanel = FindComponentInChild("TouchToStartPanel");

        Immortal<NetworkBehaviour>.instance.Reset();

        textVer.text = Singleton<Global>.instance.DpAppVersion;
    }

    void Start()
    {
        // Tables have to load first, because the product list below is built from the shop table.
        Singleton<DataTable>.instance.Load();

        var shopInfoArr = Singleton<DataTable>.instance.Table.Find<fmDataShop>(eFmDataType.shop);
        System.Collections.Generic.List<string> plans = new System.Collections.Generic.List<string>();

        foreach (var item in shopInfoArr)
        {
            // Only Product-type shop entries contribute cash codes to the purchase wrapper.
            if(item.Value.m_eShop == eShop.Product)
            {
                plans.Add(item.Value.m_strCashCode);
            }
        }

        Immortal<IAPWrapper>.instance.Init(plans.ToArray());

        // 팝업매니저 초기화
        Immortal<PopupManager>.instance.Clear();

        Immortal<AdsMobManager>.instance.Reset();

        processMsg = "Google Authenticating...";
        // 구글 로그인 요청
        PlayGameServices.init("YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com", true, true, true);
        PlayGameServices.enableDebugLog(false);
        PlayGameServices.authenticate();

        // The login flow continues only from this event, and OnDestroy detaches the handler.
        GPGManager.authenticationSucceededEvent += onGoogleLoginSuccessful;
    }

    protected override void DirtyUpdate()
    {
    }

    // The sign-in event is static, so a destroyed title stops listening to it.
    void OnDestroy()
    {
        GPGManager.authenticationSucceededEvent -= onGoogleLoginSuccessful;
    }

    IEnumerator StartProcess()
    {
        processMsg = "Server Connecting...";

        Immortal<NetworkBehaviour>.instance.ConnectAuth();

        // Polls once per frame until the auth connection is up.
        while (!Immortal<NetworkBehaviour>.instance.isConnectAuth)
            yield return null;

        processMsg = "CheckNotice...";

        // GetNotice carries the login forward through its own response callback. The waits below
        // only pace the status text and the fade-in.
        GetNotice();

        yield return new WaitForSeconds(0.3f);

        processMsg = "Login to Auth...";

        yield return new WaitForSeconds(0.3f);

        // Fades the canvas in over 0.3 s by calling UpdateCanvasShow with values rising from 0 to
        // 1.
        iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", 0.3f, "onupdate", "UpdateCanvasShow"));
    }

    void UpdateCanvasShow(float v)
    {
        objCanvas.alpha = v;
        // Input is enabled only once the fade reaches full opacity.
        if (v >= 1f)
        {
            objCanvas.interactable = true;
        }
    }

    protected override void Update()
    {
        // Finds ProcessText by name on every frame to show the current status message.
        GameObject.Find("ProcessText").GetComponent<UnityEngine.UI.Text>().text = processMsg;

        // On platforms other than iOS, Escape (the back key) asks for confirmation before
        // quitting.
        if (Application.platform != RuntimePlatform.IPhonePlayer && Input.GetKeyDown(KeyCode.Escape))
        {
            PopupManager.PopupWindowParams param = new PopupManager.PopupWindowParams();
            param.contents = Singleton<LanguageManager>.instance.Get("token239");
            param.confirmBtnText = Singleton<LanguageManager>.instance.Get("token238");
            param.onConfirmEvent = onConfirmApplicationQuit;

            Immortal<PopupManager>.instance.Open("Prefabs/ConfirmMessagePopup", param);
        }
    }

    // 게임 종료
    void onConfirmApplicationQuit(object result)
    {
        Application.Quit();
    }

    // 구글 로그인 성공하면 실행돼는 콜백
    void onGoogleLoginSuccessful(string gid)
    {
        Logger.Log("Google+ Logged In : " + gid);

        // Stored globally because LoginRequest later encrypts this ID to use as the login key.
        Singleton<Global>.instance.GoogleID = gid;

        StartCoroutine(StartProcess());
    }

    // auth 서버 로그인 시도
    void LoginRequest()
    {
        using (PT_CA_Auth_Login_RQ rq = new PT_CA_Auth_Login_RQ())
        {
            // The raw ID is DES-encrypted before it is sent as the unique key.
            var encptGid = Singleton<Security>.instance.EncryptDES(Singleton<Global>.instance.GoogleID);

            rq.m_strUniqueKey = encptGid;
            rq.m_nAppos = Singleton<Global>.instance.CurOS;
            rq.m_strCver = Singleton<Global>.instance.AppVersion;
            rq.m_strSver = Singleton<Global>.instance.TableVersion;

            Immortal<NetworkBehaviour>.instance.Send(rq, (packet) =>
            {
                using (PT_CA_Auth_Login_RS rs = packet.Parse<PT_CA_Auth_Login_RS>())
                {
                    // On success the token and game server address are kept and the touch-to-start
                    // panel replaces the server list. The auth connection is then closed, because
                    // every later step talks to the game server.
                    if (rs != null)
                    {
                        Singleton<Global>.instance.Token = rs.m_strToken;

                        gameServerInfo = new NetworkBehaviour.ServerInfo()
                        {
                            ip = rs.m_strIP,
                            port = rs.m_nPort
                        };

                        ActiveTouchToStartPanel();
                        Immortal<NetworkBehaviour>.instance.DisconnectAuth();
                    }
                }
            }, "Auth");
        }
    }

    // Notice 받아오기
    void GetNotice()
    {
        using (var rq = new PT_CA_Broadcast_GetNotice_RQ())
        {
            rq.m_eLanguage = Singleton<LanguageManager>.instance.CurrentLanguage;

            Immortal<NetworkBehaviour>.instance.Send(rq, (packet) =>
            {
                using (var rs = new PT_CA_Broadcast_GetNotice_RS())
                {
                    rs.Deserialize(packet);

                    // An empty notice skips the popup and logs in immediately. Otherwise login
                    // waits until the notice popup is closed.
                    if (!string.IsNullOrEmpty(rs.m_strContents))
                    {
                        PopupManager.PopupWindowParams param = new PopupManager.PopupWindowParams();
                        param.contents = rs.m_strContents;
                        param.onExitEvent = LoginRequest;

                        Immortal<PopupManager>.instance.Open("Prefabs/NoticePopup", param);
                    }
                    else
                    {
                        LoginRequest();
                    }
                }
            }, "Auth");
        }
    }

    public void OnClickGameStart()
    {
        StartCoroutine(EnterWorld());
	}
 	
    IEnumerator EnterWorld()
    {
        // Connects only when no game connection exists, then polls each frame until it is ready.
        if (!Immortal<NetworkBehaviour>.instance.isConnectedGame)
        {
            Immortal<NetworkBehaviour>.instance.ConnectGame(gameServerInfo, true);
        }

        while(!Immortal<NetworkBehaviour>.instance.isConnectedGame)
        {
            yield return null;
        }

        Singleton<Global>.instance.isIntheMaze = false;

        using (PT_CG_Lord_EnterWorld_RQ rq = new PT_CG_Lord_EnterWorld_RQ())
        {
            rq.m_strToken = Singleton<Global>.instance.Token;
            Immortal<NetworkBehaviour>.instance.Send(rq, (packet) =>
            {
                // Parse sends errors to onErrorEnterWorld, where a missing lord leads to nickname
                // creation instead of the generic error handler.
                using (PT_CG_Lord_EnterWorld_RS rs = packet.Parse<PT_CG_Lord_EnterWorld_RS>(onErrorEnterWorld))
                {
                    if (rs != null)
                    {
                        Singleton<Global>.instance.SetData(rs.m_rdLordInfo);
                        Singleton<Global>.instance.SetData(rs.m_rdStat);
                        Singleton<Global>.instance.SetData(rs.m_rdMaps);
                        Singleton<Global>.instance.SetData(rs.m_rdMission);
                        Singleton<Global>.instance.SetData(rs.m_rdInDuns);
                        Singleton<Global>.instance.MissionBase = rs.m_missionBase;

                        // Constants are requested only after the lord data is stored, and
                        // onReceivedGameConst continues the chain.
                        using (PT_CG_Auth_GetConstant_RQ constRq = new PT_CG_Auth_GetConstant_RQ())
                        {
                            Immortal<NetworkBehaviour>.instance.Send(constRq, onReceivedGameConst);
                        }
                    }
                }
            });
        }
    }

	void ActiveTouchToStartPanel()
	{
		serverListPanel.SetActive(false);
		touchStartPanel.SetActive(true);
	}

    void onErrorEnterWorld(string msg, eErrorCode err)
    {
        if(err == eErrorCode.Lord_NotExist)
        {
            OpenCreateNickPopup();
        }
        else
        {
            Immortal<PacketResponseHandler>.instance.OnError(err);
        }
    }
	
    void OpenCreateNickPopup()
    {
        Immortal<PopupManager>.instance.Open("Prefabs/CreateNickPopup", null, obj =>
        {
            // The popup's result is taken as the chosen name and sent together with the auth
            // token.
            nickname = obj as string;

            using (PT_CG_Lord_CreateLord_RQ rq = new PT_CG_Lord_CreateLord_RQ())
            {
                rq.m_strName = nickname;
                rq.m_strToken = Singleton<Global>.instance.Token;

                Immortal<NetworkBehaviour>.instance.Send(rq, onCreateLordResult);
            }
        });
    }

    void onCreateLordError(string msg, eErrorCode err)
    {
        if(err == eErrorCode.Lord_AlreadyExistName)
        {
            PopupManager.PopupWindowParams param = new PopupManager.PopupWindowParams();
            param.contents = Singleton<LanguageManager>.instance.Get("eErrorCode.Lord_AlreadyExistName");
            // A name that is already taken shows a message, and the nickname popup reopens when
            // that message closes so the player can try again.
            param.onExitEvent = OpenCreateNickPopup;

            Immortal<PopupManager>.instance.Open("Prefabs/MessagePopup", param);
        }
        else
        {
            Immortal<PacketResponseHandler>.instance.OnError(err);
        }
    }

    void onReceivedGameConst(fmCommon.Packet packet)
    {
        using (var rs = packet.Parse<PT_CG_Auth_GetConstant_RS>())
        {
            if (rs != null)
            {
                Singleton<Global>.instance.SetData(rs.m_gameconst);

                // load itemtable

                using (PT_CG_Item_GetList_RQ rq = new PT_CG_Item_GetList_RQ())
                {
                    Immortal<NetworkBehaviour>.instance.Send(rq, (pac) =>
                    {
                        // The item list arrives compressed and has to be decompressed before
                        // parsing.
                        pac = pac.Decompress();
                        using (PT_CG_Item_GetList_RS item_rs = pac.Parse<PT_CG_Item_GetList_RS>())
                        {
                            if(item_rs != null)
                            {
                                Singleton<Global>.instance.SetData(item_rs.m_rdItems);
                                // Items are stored before the scene changes. Chat then connects
                                // using the server address from the constants stored just above.
                                ChangeScene();
                                Immortal<NetworkBehaviour>.instance.ConnectChat(Singleton<Global>.instance.GameConst.ChatSvrIp, Singleton<Global>.instance.GameConst.ChatSvrPort);
                            }
                        }
                    });
                }
            }
        }
    }

    void ChangeScene()
    {
        Immortal<TransitionManager>.instance.StartFullTransition("tomain", 0.7f, () =>
        {
            // The scene only loads from the transition's completion callback.
            Application.LoadLevel("MainScene");
        });
    }

    void onCreateLordResult(Packet packet)
    {
        using (var rs = packet.Parse<PT_CG_Lord_CreateLord_RS>(onCreateLordError))
        {
            if (rs != null)
            {
                // The transition starts at once with no callback, and the scene is loaded later by
                // ChangeScene from onReceivedGameConst.
                Immortal<TransitionManager>.instance.StartFullTransition("tomain", 1f, null);

                // Stores the same data as the success path in EnterWorld, so a new lord joins the
                // same constants-and-items chain.
                Singleton<Global>.instance.SetData(rs.m_rdLordInfo);
                Singleton<Global>.instance.SetData(rs.m_rdStat);
                Singleton<Global>.instance.SetData(rs.m_rdMaps);
                Singleton<Global>.instance.SetData(rs.m_rdMission);
                Singleton<Global>.instance.SetData(rs.m_rdInDuns);
                Singleton<Global>.instance.MissionBase = rs.m_missionBase;

                using (PT_CG_Auth_GetConstant_RQ constRq = new PT_CG_Auth_GetConstant_RQ())
                {
                    Immortal<NetworkBehaviour>.instance.Send(constRq, onReceivedGameConst);
                }
            }
        }
    }
}
