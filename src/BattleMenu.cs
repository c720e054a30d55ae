/*
 * Runs a series of fights for one discovery run and plays each one back as an animation.
 * InitUIData picks an IBattleData for the battle kind, builds the lord once, and marks the menu
 * dirty. Each DirtyUpdate then sets up the current round: it either computes the whole fight
 * locally into a replay, or asks the server for a PVP replay through RequestPVPData. BattleProcess
 * plays the replay through ActNodeProcess, then either moves to the next round or finishes. After
 * the last win it sends the clear request that dicClearFunc holds for the kind, and a matching
 * recv handler applies the rewards and opens the result menu; a loss opens that menu directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;

using fmCommon;
using fmCommon.Battle;
using fmCommon.Battle.Base;

public class BattleMenu : AnimationMenuBase
{
    /// <summary>
    /// Passed to InitUIData. discoveries holds one entry per fight, so its count is the number of
    /// rounds, and clearcode is the code sent in the clear request after the final win.
    /// </summary>
    public class InitData
    {
        public eBattleKind kind;
        public int areaCode;
        public int clearcode;

        public rdStat stat;
        public List<fmDiscovery> discoveries;
        public int place;
    }

    /// <summary>
    /// Takes the same parameter list as AttachDamageText.
    /// </summary>
    public delegate void AttachMessageMethod(Transform parent, string msg, float lifeTime = 0.5f);

    #region UI
    Text szTitle;
    Text szText;
    Text textAreaName;
    Text textMonName;
    Image imgAreaBG;
    GameObject imgPVP;

    Text textMyElement;
    Text textMonElement;
    Image imgMyElement;
    Image imgMonElement;

    Button btnCheat;
    Button btnCheatReal;

    Image imgEnemy;
    Text textGameTip;
    #endregion

    fmReplay replay;
    BattleCharacter enemyChar;
    BattleCharacter myChar;

    #region data
    InitData data;
    fmBattleLord battleLord;
    IBattleData battleData;
    #endregion

    string szCritical = "<color=yellow><size=36><b>{0}</b></size></color>";
    /// <summary>
    /// Indexed by the element enum cast to int, so any element shown must have a value from 0 to 3;
    /// each entry wraps a localized element name in that element's colour.
    /// </summary>
    string[] szElementColor = { "<color=#d6d6d6>{0}</color>", "<color=#ff7800>{0}</color>", "<color=#49defd>{0}</color>", "<color=#7efc0f>{0}</color>" };

    /// <summary>
    /// Maps a battle kind to the method that sends its clear request after the final win. Awake
    /// fills it for Explore, Maze, Lair and Dungeon only, so the indexer in BattleProcess throws
    /// KeyNotFoundException for any other kind.
    /// </summary>
    Dictionary<eBattleKind, System.Action> dicClearFunc = new Dictionary<eBattleKind, System.Action>();
    public BattleMenu()
    { }
    #region MONOBEHAVIOUR
    /// <summary>
    /// round is 1-based and picks the current fight as discoveries[round - 1]; battleCount is the
    /// number of discoveries.
    /// </summary>
    int battleCount { get; set; }
    int round { get; set; }
    /// <summary>
    /// Both flags are cleared on every enable; isPVPPlay is set once a PVP replay has arrived.
    /// </summary>
    bool isPVPPlay { get; set; }
    bool isEncountGoblin { get; set; }
    /// <summary>
    /// Finds the child widgets by name, so the prefab must have children with these names. The
    /// image, and both buttons, come from the ImageChar child under EnemyChar and MyChar. The clear
    /// map is cleared before filling so that Add never meets a key it already holds.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        szTitle = FindComponentInChild<Text>("TextMenuTitle");
        szText = FindComponentInChild<Text>("TextDesc");
        textAreaName = FindComponentInChild<Text>("TextAreaName");
        textMonName = FindComponentInChild<Text>("TextMonName");
        imgAreaBG = FindComponentInChild<Image>("ImageBG");
        imgPVP = FindComponentInChild("ImagePVP");
        enemyChar = FindComponentInChild<BattleCharacter>("EnemyChar");
        myChar = FindComponentInChild<BattleCharacter>("MyChar");

        textMyElement = FindComponentInChild<Text>("TextMyElement");
        textMonElement = FindComponentInChild<Text>("TextMonElement");
        imgMyElement = FindComponentInChild<Image>("ImageMyElement");
        imgMonElement = FindComponentInChild<Image>("ImageMonElement");

        imgEnemy = enemyChar.FindComponentInChild<Image>("ImageChar");
        btnCheat = myChar.FindComponentInChild<Button>("ImageChar");
        btnCheatReal = enemyChar.FindComponentInChild<Button>("ImageChar");
        textGameTip = FindComponentInChild<Text>("TextGameTip");

        dicClearFunc.Clear();
        dicClearFunc.Add(eBattleKind.Explore, SendBattleResult);
        dicClearFunc.Add(eBattleKind.Maze, SendMazeResult);
        dicClearFunc.Add(eBattleKind.Lair, SendDragonLairResult);
        dicClearFunc.Add(eBattleKind.Dungeon, SendDungeonResult);
    }
    /// <summary>
    /// obj must be an InitData: the as-cast gives null for anything else, and then the first access
    /// to data.discoveries throws. Any kind other than Explore, Maze and Lair gets the dungeon
    /// data. Maze data is keyed by place, the rest by areaCode.
    /// </summary>
    public override void InitUIData(object obj)
    {
        data = obj as InitData;

        battleCount = data.discoveries.Count;
        round = 1;
        switch (data.kind)
        {
            case eBattleKind.Explore: battleData = new BattleDataExplore(data.areaCode); break;
            case eBattleKind.Maze: battleData = new BattleDataMaze(data.place); break;
            case eBattleKind.Lair: battleData = new BattleDataLair(data.areaCode); break;
            default: battleData = new BattleDataDungeon(data.areaCode); break;
        }
        textAreaName.text = battleData.AreaName;
        imgAreaBG.sprite = battleData.AreaBG;
        textGameTip.text = GetRandomGameTip();

        // Built once from the lord level, the passed stat and the item list; every round hands
        // this same object to its battle process.
        battleLord = new fmBattleLord(new fmAbility(Global.instance.LordLevel, data.stat, Global.instance.ItemList));

        // The dirty flag leads to DirtyUpdate, which sets up round 1.
        SetDirty(true);
    }
    /// <summary>
    /// Copies every language entry whose key contains "tiptext" and picks one by frame count modulo
    /// the tip count. For example, frame 1234 with 10 tips gives index 4, so calls in the same
    /// frame return the same tip.
    /// </summary>
    string GetRandomGameTip()
    {
        List<KeyValuePair<string, string>> tips = new List<KeyValuePair<string, string>>(LanguageManager.instance.Data.Datas);
        tips = tips.FindAll(r => r.Key.Contains("tiptext"));
        int idx = Time.frameCount % tips.Count;
        return tips[idx].Value;
    }
    /// <summary>
    /// Sets the frame rate to 60, hides the PVP marker, resets the flags and shows the banner.
    /// OnDisable hides the banner again before the base teardown.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        Application.targetFrameRate = 60;
        imgPVP.SetActive(false);

        isEncountGoblin = false;
        isPVPPlay = false;

        Immortal<AdsMobManager>.instance.ShowBanner(true);
    }
    protected override void OnDisable()
    {
        Immortal<AdsMobManager>.instance.ShowBanner(false);
        base.OnDisable();
    }

    #endregion
    /// <summary>
    /// Sets up the fight for the current round. The title reads round/battleCount, for example 2/5.
    /// A PVP discovery hands off to RequestPVPData and returns before any monster lookup. Otherwise
    /// the monster comes from its code and the whole fight is computed at once into replay. From
    /// round 2 on, playback starts here; round 1 waits for Play.
    /// </summary>
    protected override void DirtyUpdate()
    {
        textMyElement.text = string.Format(szElementColor[(int)Global.instance.LordElement], LanguageManager.instance.Get("eElement." + (Global.instance.LordElement).ToString()));
        imgMyElement.sprite = Global.instance.LordElement.GetIcon();

        szTitle.text = string.Format("{0}/{1}", round, battleCount);
        
        if (data.discoveries[round - 1].Pvp)
        {            
            imgPVP.SetActive(true);
            StartCoroutine(RequestPVPData());
            return;
        }

        // The monster row is looked up by the discovery's MonCode, and its image is sized to the
        // sprite's own pixel size.
        fmDataMonster monTable = DataTable.instance.Table.Find<fmDataMonster>(data.discoveries[round - 1].MonCode);
        imgEnemy.sprite = monTable.GetImage();
        imgEnemy.SetNativeSize();

        fmBattleMonster monster = battleData.GetMonster(monTable);
        
        // The monster name and element are read from battleData only after GetMonster has been
        // called for this round.
        textMonName.text = battleData.MonName;
        textMonElement.text = string.Format(szElementColor[(int)battleData.MonElement], LanguageManager.instance.Get("eElement." + (battleData.MonElement).ToString()));
        imgMonElement.sprite = battleData.MonElement.GetIcon();

        // The process computes the entire fight up front and returns it through the out parameter.
        // The coroutines below only animate that record and decide nothing about the outcome.
        IBattleProcess pro = new fmBattleProcess();
        pro.Process(battleLord, monster, out replay);

        if (round > 1)
        {
            StartCoroutine(BattleProcess());
        }
    }
    /// <summary>
    /// Starts playback of the current replay. DirtyUpdate does this itself from round 2 on, and
    /// RequestPVPData does it for a PVP round.
    /// </summary>
    void Play()
    {
        StartCoroutine(BattleProcess());
    }
    /// <summary>
    /// Resets both HP bars to the replay's start values, then plays every node in a fixed order:
    /// player pre-acts, enemy pre-acts, player in-acts, enemy in-acts, player post-acts, enemy
    /// post-acts. There are short pauses between these groups. Each nested coroutine is yielded, so
    /// it finishes before the next one starts.
    /// </summary>
    IEnumerator BattleProcess()
    {
        myChar.InitUIData((float)replay.MyStartHp);
        enemyChar.InitUIData((float)replay.OtherStartHp);
        foreach (fmReplayNode node in replay.Nodes)
        {
            yield return StartCoroutine(ActNodeProcess(myChar, enemyChar, node.MyPreNodes));
            yield return StartCoroutine(ActNodeProcess(enemyChar, myChar, node.OtherPreNodes));
            yield return new WaitForSeconds(0.1f);
            yield return StartCoroutine(ActNodeProcess(myChar, enemyChar, node.MyInNodes));
            yield return new WaitForSeconds(0.3f);
            yield return StartCoroutine(ActNodeProcess(enemyChar, myChar, node.OtherInNodes));
            yield return new WaitForSeconds(0.1f);
            yield return StartCoroutine(ActNodeProcess(myChar, enemyChar, node.MyPostNodes));
            yield return StartCoroutine(ActNodeProcess(enemyChar, myChar, node.OtherPostNodes));
        }

        if (replay.Result == eBattleResult.WIN)
        {
            // On a win the enemy is hidden before the reward step.
            enemyChar.SetEnable(false);
            yield return StartCoroutine(DropReward());
        }

        yield return new WaitForSeconds(1f);

        // For example, with 3 discoveries a win in round 2 makes round 3, and DirtyUpdate sets up
        // the next fight. A win in round 3 makes round 4 and goes on to the clear request. A loss
        // never leads to another fight, whatever the round.
        round++;
        if (round <= battleCount && replay.Result == eBattleResult.WIN)
        {
            SetDirty(true);
            yield break;
        }

        yield return new WaitForSeconds(0.5f);

        if (replay.Result == eBattleResult.WIN)
        {
            // The clear request's response handler opens the result menu, so this coroutine does
            // not change menus itself on a win.
            dicClearFunc[data.kind].Invoke();
        }
        else
        {
            // result is not set here, while every win handler sets WIN.
            BattleResultMenu.InitData initData = new BattleResultMenu.InitData()
            {
                kind = this.data.kind,
                areaCode = this.data.areaCode,
                place = this.data.place
            };

            Global.instance.ChangeMenu("BattleResultMenu", initData);
        }
    }
    /// <summary>
    /// Animates one list of act nodes from attacker onto defender; a null list is skipped. Healing
    /// restores the attacker's HP and shows its text over the attacker, and every other act damages
    /// the defender. Thorn and poison show text only. Attack and the remaining kinds also play the
    /// attacker's attack animation and a hit effect. Text lasts 1 s for healing and plain attacks
    /// and 1.5 s for the rest, and each node takes 0.2 s.
    /// </summary>
    IEnumerator ActNodeProcess(BattleCharacter attacker, BattleCharacter defender, List<fmActNode> nodes)
    {
        if (nodes == null)
            yield break;

        string dmgtxt = string.Empty;
        foreach (fmActNode node in nodes)
        {
            dmgtxt = CreateDamageText(node);
            if (node.ActType == eActType.HEALING)
            {
                attacker.Recover(node.Value);
                AttachDamageText(attacker.transform, dmgtxt, 1f);
            }
            else
            {
                switch (node.ActType)
                {
                    case eActType.THORN:
                    case eActType.POISON: AttachDamageText(defender.transform, dmgtxt, 1.5f); break;
                    case eActType.ATTACK: attacker.DoAttack(); AttachDamageText(defender.transform, dmgtxt, 1f); AttachHit(defender.transform);
                        break;
                    default: attacker.DoAttack(); AttachDamageText(defender.transform, dmgtxt, 1.5f); AttachHit(defender.transform); break;
                }

                defender.Damaged(node.Value);
            }
            
            yield return new WaitForSeconds(0.2f);
        }
    }
    /// <summary>
    /// Clears replay first, so that a null replay after the wait means no usable answer. Then it
    /// sends the maze PVP request. The callback marks the request answered and, when the response
    /// parses, stores the lord info, the replay and the opponent's name.
    /// </summary>
    IEnumerator RequestPVPData()
    {
        replay = null;
        bool answered = false;

        using (PT_CG_Maze_Pvp_RQ rq = new PT_CG_Maze_Pvp_RQ())
        {
            NetworkBehaviour.instance.Send(rq, packet =>
            {
                answered = true;
                using (PT_CG_Maze_Pvp_RS recvPacket = packet.Parse<PT_CG_Maze_Pvp_RS>())
                {
                    if (recvPacket != null)
                    {
                        Global.instance.SetData(recvPacket.m_lordInfo);
                        replay = recvPacket.m_replay;

                        textMonName.text = string.Format("<color=>{0}</color>", LanguageManager.instance.Get(recvPacket.Name));
                        // The opponent's element is shown as "??" rather than looked up.
                        textMonElement.text = "??";

                        isPVPPlay = true;
                    }
                }
            });
        }

        // This 2 second pause runs in full, even if the answer came sooner.
        yield return new WaitForSeconds(2f);

        // Polls every frame until the response arrives or the game connection is lost. Without a
        // replay (a refused response, a lost connection) the fight ends as a loss on the result
        // screen, after the error message.
        while (!answered && NetworkBehaviour.instance.isConnectedGame)
            yield return null;

        if (replay == null)
        {
            Global.instance.ChangeMenu("BattleResultMenu", new BattleResultMenu.InitData() { kind = data.kind, areaCode = data.areaCode, place = data.place });
            yield break;
        }

        // On success the PVP marker is hidden, the enemy gets a fixed hero sprite, and playback
        // starts here without waiting for Play.
        imgPVP.SetActive(false);
        imgEnemy.sprite = SpriteManager.instance.GetUISprite("deco_hero");
        imgEnemy.SetNativeSize();
        StartCoroutine(BattleProcess());
    }
    /// <summary>
    /// Ends at once, so the reward step after a win adds no delay.
    /// </summary>
    IEnumerator DropReward()
    {
        yield break;
    }
    /// <summary>
    /// Each Send method puts data.clearcode into its kind's clear request and registers the
    /// matching recv handler, which runs when the answer arrives.
    /// </summary>
    void SendBattleResult()
    {
        using (PT_CG_Explore_Clear_RQ packet = new PT_CG_Explore_Clear_RQ())
        {
            packet.Code = data.clearcode;
            NetworkBehaviour.instance.Send(packet, recvBattleResult);
        }
    }
    void SendMazeResult()
    {
        using (PT_CG_Maze_Clear_RQ packet = new PT_CG_Maze_Clear_RQ())
        {
            packet.Code = data.clearcode;
            NetworkBehaviour.instance.Send(packet, recvMazeResult);
        }
    }
    void SendDragonLairResult()
    {
        using (PT_CG_DragonTomb_Clear_RQ packet = new PT_CG_DragonTomb_Clear_RQ())
        {
            packet.Code = data.clearcode;
            NetworkBehaviour.instance.Send(packet, recvLairResult);
        }
    }
    void SendDragonHeartResult()
    {
        using (PT_CG_DHeart_Clear_RQ packet = new PT_CG_DHeart_Clear_RQ())
        {
            packet.Code = data.clearcode;
            NetworkBehaviour.instance.Send(packet, recvDragonResult);
        }
    }
    void SendDungeonResult()
    {
        using (PT_CG_InDun_Clear_RQ packet = new PT_CG_InDun_Clear_RQ())
        {
            packet.Code = data.clearcode;
            NetworkBehaviour.instance.Send(packet, recvDungeonResult);
        }
    }
    /// <summary>
    /// Builds the rich-text label for one act. Special acts get their own colour, size 34 and a tag
    /// word on the line above the value; healing is green with a plus; a plain attack is just minus
    /// the value. Critical results are then wrapped in yellow at size 36, others in red, and an
    /// inner colour tag wins over the outer one. For example, a plain critical attack of 120 shows
    /// a yellow "-120", and a non-critical one shows a red "-120".
    /// </summary>
    string CreateDamageText(fmActNode node)
    {
        string szTemp = string.Empty;

        switch (node.ActType)
        {
            case eActType.EXTRA_ATTACK: szTemp = string.Format("<color=#fdb720><size=34>Extra!\n-{0}</size></color>", node.Value); break;
            case eActType.POTENTIALLY: szTemp = string.Format("<color=#fd20d2><size=34>Crushed!\n-{0}</size></color>", node.Value); break;
            case eActType.POISON: szTemp = string.Format("<color=#b120fd><size=34>Poisoned!\n-{0}</size></color>", node.Value); break;
            case eActType.HEALING: szTemp = string.Format("<color=#50ff2F>+{0}</color>", node.Value); break;
            case eActType.THORN: szTemp = string.Format("<color=#fd6e20><size=34>Thorn!\n-{0}</size></color>", node.Value); break;
            case eActType.EXTERMINATION: szTemp = string.Format("<color=yellow><size=34>Stunned!\n-{0}</size></color>", node.Value); break;
            case eActType.BURN: szTemp = string.Format("<color=#ff7f11><size=34>Burned!\n-{0}</size></color>", node.Value); break;
            case eActType.FREEZE: szTemp = string.Format("<color=#1190ff><size=34>Freezed!\n-{0}</size></color>", node.Value); break;
            default: szTemp = "-" + node.Value; break;
        }

        //크리티컬일 경우 텍스트 강조
        if (node.IsCri)
            return string.Format("<color=yellow><size=36>{0}</size></color>", szTemp);
        return string.Format("<color=red>{0}</color>", szTemp);
    }
    /// <summary>
    /// Creates a DamageText prefab under parent and offsets it by x and y from -40 to 39 (the int
    /// Range excludes its max). It also shifts the text 100 units right when parent is left of
    /// world x 0, and left otherwise. The text then floats up by lifeTime×100 in local space over
    /// lifeTime seconds and is destroyed at the end. For example, lifeTime 1.5 rises 150 units in
    /// 1.5 s.
    /// </summary>
    void AttachDamageText(Transform parent, string msg, float lifeTime = 0.5f)
    {
        GameObject goMsg = Instantiate(Resources.Load("Prefabs/DamageText")) as GameObject;
        goMsg.GetComponent<Text>().text = msg;
        goMsg.transform.SetParent(parent);
        goMsg.transform.localScale = Vector3.one;

        // Reseeding with the frame count makes every text created in the same frame get the same
        // offset.
        Random.seed = Time.frameCount;

        Vector3 vtPos = Vector3.zero;
        vtPos.x = Random.Range(-40, 40);
        vtPos.y = Random.Range(-40, 40);
        if (parent.position.x < 0)
            vtPos.x += 100;            
        else
            vtPos.x -= 100;

        goMsg.transform.localPosition = vtPos;

        iTween.MoveTo(goMsg, iTween.Hash("y", lifeTime * 100f, "time", lifeTime, "isLocal", true));

        Destroy(goMsg, lifeTime);
    }
    /// <summary>
    /// Spawns the hit effect under parent and destroys it after 1 second. Under MyChar it lands at
    /// x from 0 to 40, under any other parent at x from -40 to 0, and y is anywhere from -40 to 40.
    /// </summary>
    void AttachHit(Transform parent)
    {
        Random.seed = Time.frameCount;
        GameObject goHit = this.LoadPrefab("Intuos3/Hit_01", parent);
        float xPos = 0f;
        if (parent.name.Equals("MyChar"))
            xPos = Random.Range(0f, 40f);
        else
            xPos = Random.Range(-40f, 0f);
        goHit.transform.localPosition = new Vector3(xPos, Random.Range(-40f, 40f));
        Destroy(goHit, 1);
    }
    #region receive
    /// <summary>
    /// Runs only when the explore clear response parses; otherwise nothing happens and the battle
    /// menu stays. It applies the stat and adds each item, then opens the next map of the explore
    /// row whose m_nLinkCode matches the area. It shows the level-up message, builds the win data,
    /// updates lord info and reports mission progress. Last, it sets the ads flag and tutorial step
    /// and opens the result menu. kind is not set in this result data.
    /// </summary>
    void recvBattleResult(Packet packet)
    {
        using (PT_CG_Explore_Clear_RS recvPacket = packet.Parse<PT_CG_Explore_Clear_RS>())
        {
            if (recvPacket != null)
            {
                Global.instance.SetData(recvPacket.m_stat);
                foreach (rdItem item in recvPacket.m_items)
                {
                    Global.instance.AddItem(item);
                }

                Dictionary<int, fmDataExplore> dic = DataTable.instance.Table.Find<fmDataExplore>(eFmDataType.DATA_EXPLORE);
                var elements = new List<KeyValuePair<int, fmDataExplore>>(dic);
                KeyValuePair<int, fmDataExplore> table = elements.Find(r => r.Value.m_nLinkCode == data.areaCode);
                int next = table.Value.m_nNextCode;
                // The unlock message shows only when next is above 1000 and not yet opened;
                // SetMapOpened runs either way.
                if (next > 1000 && !Global.instance.isMapOpened(next))
                    SlidingMsgController.instance.AddMsg(LanguageManager.instance.Get("token425"));
                Global.instance.SetMapOpened(next);
                if (recvPacket.m_discoveryRs.IsLevelUp)
                {
                    SlidingMsgController.instance.AddMsg(LanguageManager.instance.Get("token335"));
                }

                BattleResultMenu.InitData initData = new BattleResultMenu.InitData()
                {
                    result = eBattleResult.WIN,
                    areaCode = this.data.areaCode,
                    place = this.data.place,
                    rewards = recvPacket.m_discoveryRs,
                    items = recvPacket.m_items
                };

                Global.instance.SetData(recvPacket.m_rdLordInfo);
                MissionChecker.instance.Hash(eMission.ExploreClear, data.areaCode, eMission.LOOT_ITEM, recvPacket.m_items.Count);

                Immortal<AdsHelper>.instance.m_bUnitedAds = true;
                Global.instance.BattleResult(eTutorialGuide.ExploreVictory);
                Global.instance.ChangeMenu("BattleResultMenu", initData);
            }
        }
    }
    /// <summary>
    /// Follows the explore handler, but unlocks no map, sets kind to Maze and reports the maze
    /// mission with 0 as its code.
    /// </summary>
    void recvMazeResult(Packet packet)
    {
        using (PT_CG_Maze_Clear_RS recvPacket = packet.Parse<PT_CG_Maze_Clear_RS>())
        {
            if (recvPacket != null)
            {
                Global.instance.SetData(recvPacket.m_stat);
                foreach (rdItem item in recvPacket.m_items)
                {
                    Global.instance.AddItem(item);
                }

                if (recvPacket.m_discoveryRs.IsLevelUp)
                {
                    SlidingMsgController.instance.AddMsg(LanguageManager.instance.Get("token335"));
                }

                BattleResultMenu.InitData initData = new BattleResultMenu.InitData()
                {
                    kind = eBattleKind.Maze,
                    result = eBattleResult.WIN,
                    areaCode = this.data.areaCode,
                    place = this.data.place,
                    rewards = recvPacket.m_discoveryRs,
                    items = recvPacket.m_items
                };

                Global.instance.SetData(recvPacket.m_rdLordInfo);
                MissionChecker.instance.Hash(eMission.MazeClear, 0, eMission.LOOT_ITEM, recvPacket.m_items.Count);

                Immortal<AdsHelper>.instance.m_bUnitedAds = true;
                Global.instance.BattleResult(eTutorialGuide.MazeVictory);
                Global.instance.ChangeMenu("BattleResultMenu", initData);
            }
        }
    }
    /// <summary>
    /// Follows the maze handler, with kind Lair and the tomb mission and tutorial step.
    /// </summary>
    void recvLairResult(Packet packet)
    {
        using (PT_CG_DragonTomb_Clear_RS recvPacket = packet.Parse<PT_CG_DragonTomb_Clear_RS>())
        {
            if (recvPacket != null)
            {
                Global.instance.SetData(recvPacket.m_stat);
                foreach (rdItem item in recvPacket.m_items)
                {
                    Global.instance.AddItem(item);
                }

                if (recvPacket.m_discoveryRs.IsLevelUp)
                {
                    SlidingMsgController.instance.AddMsg(LanguageManager.instance.Get("token335"));
                }

                BattleResultMenu.InitData initData = new BattleResultMenu.InitData()
                {
                    kind = eBattleKind.Lair,
                    result = eBattleResult.WIN,
                    areaCode = this.data.areaCode,
                    place = this.data.place,
                    rewards = recvPacket.m_discoveryRs,
                    items = recvPacket.m_items
                };

                Global.instance.SetData(recvPacket.m_rdLordInfo);
                MissionChecker.instance.Hash(eMission.TombClear, 0, eMission.LOOT_ITEM, recvPacket.m_items.Count);

                Immortal<AdsHelper>.instance.m_bUnitedAds = true;
                Global.instance.BattleResult(eTutorialGuide.LairVictory);
                Global.instance.ChangeMenu("BattleResultMenu", initData);
            }
        }
    }
    /// <summary>
    /// Applies stat, items, level-up message and lord info, then opens the result menu. It reports
    /// no mission, leaves the ads flag and tutorial step alone, and leaves kind unset.
    /// </summary>
    void recvDragonResult(Packet packet)
    {
        using (PT_CG_DHeart_Clear_RS recvPacket = packet.Parse<PT_CG_DHeart_Clear_RS>())
        {
            if (recvPacket != null)
            {
                Global.instance.SetData(recvPacket.m_stat);
                foreach (rdItem item in recvPacket.m_items)
                {
                    Global.instance.AddItem(item);
                }

                if (recvPacket.m_discoveryRs.IsLevelUp)
                {
                    SlidingMsgController.instance.AddMsg(LanguageManager.instance.Get("token335"));
                }

                BattleResultMenu.InitData initData = new BattleResultMenu.InitData()
                {
                    result = eBattleResult.WIN,
                    areaCode = this.data.areaCode,
                    place = this.data.place,
                    rewards = recvPacket.m_discoveryRs,
                    items = recvPacket.m_items
                };

                Global.instance.SetData(recvPacket.m_rdLordInfo);
                Global.instance.ChangeMenu("BattleResultMenu", initData);
            }
        }
    }
    /// <summary>
    /// Also opens the unlocked dungeon when the response gives a positive code. It marks this area
    /// and place as cleared and shows the forge message when the area's forge is reachable. It
    /// updates the in-dungeon state before the lord info.
    /// </summary>
    void recvDungeonResult(Packet packet)
    {
        using (PT_CG_InDun_Clear_RS recvPacket = packet.Parse<PT_CG_InDun_Clear_RS>())
        {
            if (recvPacket != null)
            {
                Global.instance.SetData(recvPacket.m_stat);
                foreach (rdItem item in recvPacket.m_items)
                {
                    Global.instance.AddItem(item);
                }

                if (recvPacket.m_discoveryRs.IsLevelUp)
                {
                    SlidingMsgController.instance.AddMsg(LanguageManager.instance.Get("token335"));
                }

                if (recvPacket.m_nUnlockCode > 0)
                {
                    Global.instance.SetMapOpened(recvPacket.m_nUnlockCode); // 다음 던전 오픈
                    SlidingMsgController.instance.AddMsg(LanguageManager.instance.Get("token426"));
                }

                BattleResultMenu.InitData initData = new BattleResultMenu.InitData()
                {
                    kind = eBattleKind.Dungeon,
                    result = eBattleResult.WIN,
                    areaCode = this.data.areaCode,
                    place = this.data.place,
                    rewards = recvPacket.m_discoveryRs,
                    items = recvPacket.m_items
                };

                DungeonClearData.instance.SetClear(data.areaCode, data.place, true);
                if (DungeonClearData.instance.isReachableForge(data.areaCode))
                    SlidingMsgController.instance.AddMsg(LanguageManager.instance.Get("token442"));

                Global.instance.UpdateInDunState(recvPacket.m_rdInDun);
                Global.instance.SetData(recvPacket.m_rdLordInfo);
                MissionChecker.instance.Hash(eMission.DungeonClear, 0, eMission.LOOT_ITEM, recvPacket.m_items.Count);

                Immortal<AdsHelper>.instance.m_bUnitedAds = true;
                Global.instance.BattleResult(eTutorialGuide.DungeonVictory);
                Global.instance.ChangeMenu("BattleResultMenu", initData);
            }
        }
    }
    #endregion
}
