/*
 * Builds a lord's stat summary. StatSummary empties three page containers and, when the ability
 * exposes its option dictionary, adds one StatSummaryItem row per option in a set order.
 * CreateSummaryItem instantiates each row and hands it the option along with the whole dictionary,
 * so each row looks up its own value. Element options from the ability's active set fill three set
 * slots, and any extra ones are appended at the end.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ExtensionMethods;

public class LordInfoMenu : AnimationMenuBase {

    ScrollSnapRect snapScroll;

    CanvasGroup mainCanvasGroup;

    Transform summaryContainer1;
    Transform summaryContainer2;
    Transform summaryContainer3;

	Dictionary<int, EquipSlot> dicEquipSlot = new Dictionary<int, EquipSlot>();

	int SelectedEquipSlotIdx { get; set; }

	GameObject Arrow;

	int curPage{ get; set;}

	protected override void Awake()
	{
		base.Awake();

		// Needs an active object named MainCanvas with a CanvasGroup when Awake runs.
		// GameObject.Find skips inactive objects, and a missing object makes the GetComponent call
		// throw.
		mainCanvasGroup = GameObject.Find("MainCanvas").GetComponent<CanvasGroup>();

        summaryContainer1 = FindComponentInChild<Transform>("Page1");
        summaryContainer2 = FindComponentInChild<Transform>("Page2");
        summaryContainer3 = FindComponentInChild<Transform>("Page3");

	}

	private void StatSummary(fmCommon.Battle.fmAbility ability)
	{
        // Old rows in all three pages are destroyed first, and the new rows below go only into the
        // first page.
        foreach (Transform child in summaryContainer1)
        {
            GameObject.Destroy(child.gameObject);
        }

        foreach (Transform child in summaryContainer2)
        {
            GameObject.Destroy(child.gameObject);
        }

        foreach (Transform child in summaryContainer3)
        {
            GameObject.Destroy(child.gameObject);
        }

        // Active element options; their count decides how many element rows appear and where they
        // go.
        var activeSET = ability.GetActiveSET();

        System.Collections.Generic.Dictionary<fmCommon.eOption, fmCommon.Battle.fmOption> dic;
        // If the ability yields no dictionary, the pages are left empty.
        if (ability.TryGetRefDic(out dic))
        {
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.MINDAMAGE, dic);//공격
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.PHYDEF, dic);//방어
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.MAGDEF, dic);//마방
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.PARRYING, dic);//패링
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.COUNTER, dic);//카운터
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.HITUP, dic);//명중
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.CRIPROB, dic);//치명
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.CRIDEF, dic);//치명방어
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.EVADE, dic);//회피
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.SPEED, dic);//속도 
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.NUKEDAMAGE, dic, true);//핵공격
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.NUKEDEF, dic, true);//핵방어
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.MAXHP, dic, true);//HP
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.HPREGEN, dic, true);//HP회복
            // There are always exactly three element rows here. With one active element, its row
            // is followed by two NONE rows, so the rows after this loop never shift position.
            for (int i = 0; i < 3; ++i)//원소
            {
                if (activeSET.Count > i)
                    CreateSummaryItem(summaryContainer1, activeSET[i], dic);
                else
                    CreateSummaryItem(summaryContainer1, fmCommon.eOption.NONE, dic);
            }

            CreateSummaryItem(summaryContainer1, fmCommon.eOption.SOLDIER, dic);//전체 병사
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.SOLDIER_FORMATION, dic);//전면 병사

            CreateSummaryItem(summaryContainer1, fmCommon.eOption.SOLDIER_BONUSATKMOD, dic);//병사 공격
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.SOLDIER_HP, dic);//병사 내구 
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.SOLDIER_HPREGEN, dic);//병사회복
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.FACESUPPORT_HP_REGEN, dic);//퍼레이드 회복량; 
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.SOLDIER_NUKEDAMAGE, dic);//핵공격
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.SOLDIER_RESURRECTION_TIME, dic);//부활시간 
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.SOLDIER_NUKEKILL_HPRECOVERY, dic);//핵 회복
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.SOLDIER_ATTACKED_RECOVERY, dic);//공격회복
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.SOLDIER_ATTACK_RECOVERY, dic, true);//피격회복
            CreateSummaryItem(summaryContainer1, fmCommon.eOption.SOLDIER_KILL_POINT, dic, true);//처치 포인트 
            CreateSummaryItem(summaryContainer1, (fmCommon.eOption)1282, dic, true);
            CreateSummaryItem(summaryContainer1, (fmCommon.eOption)1283, dic, true);

           
            // Elements beyond the third go at the very end. With five active, indices 3 and 4 are
            // appended after the soldier rows.
            if (activeSET.Count > 3)//원소
            {
                for (int index = 3; index < activeSET.Count; ++index)
                {
                    CreateSummaryItem(summaryContainer1, activeSET[index], dic);
                }
            }
        }
    }

	/// <summary>
	/// Creates one summary row under the given container. The row receives the option and the full
	/// dictionary and resolves its own value from them.
	/// </summary>
	private	void CreateSummaryItem(Transform container,fmCommon.eOption opt,System.Collections.Generic.Dictionary<fmCommon.eOption, fmCommon.Battle.fmOption> dic,bool bSmart = false)
	{
		var obj = this.LoadPrefab ("Prefabs/StatSummaryItem");
		obj.transform.SetParent (container);
		// SetParent keeps world scale by default, so local scale is reset to one to keep the row
		// at prefab size under a scaled canvas.
		obj.transform.localScale = Vector3.one;
        obj.SendMessage("InitUIData", new StatSummaryItem.InitData { option = opt, ability = dic });
	}


}
