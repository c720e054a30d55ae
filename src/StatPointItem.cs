/*
 * One stat row, ATK, DEF or HP by szStatKind. Plus and minus change a pending value and tell a
 * parent through StatPlus or StatMinus. remainPointsUpdate and statSaved take the remaining points
 * back and reset the buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatPointItem : GameBehaviour {
	Text textPoint;
	GameObject minusBtn;
	GameObject plusBtn;

	public string szStatKind = "ATK";

	int remainPoints { get; set; }
	/// <summary>
	/// startStat is the saved value; changeStat rises from it and drops back no lower than it.
	/// </summary>
	int startStat { get; set; }
	int changeStat { get; set; }

	protected override void Awake()
	{
		base.Awake();
		
		textPoint = FindComponentInChild<Text>("TextStatLV");
		minusBtn = FindComponentInChild("ButtonMinus");
		plusBtn = FindComponentInChild("ButtonPlus");
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();

		int stat = GetEachPoint();

		changeStat = stat;
		startStat = stat;
		remainPoints = Global.instance.LordStat.Point;

		// With points left the bare number shows; with none it reads like "12 Lv".
		if (remainPoints > 0)
			textPoint.text = startStat.ToString();
		else
			textPoint.text = string.Format("{0} Lv", startStat);

		minusBtn.SetActive(false);
		plusBtn.SetActive(remainPoints > 0);
	}
	
	
	public void OnClickPlus()
	{
		// Plus does not lower remainPoints itself; the count changes only through
		// remainPointsUpdate or statSaved.
		if (remainPoints > 0) {
			changeStat += 1;
			
			SendMessageUpwards("StatPlus", szStatKind);
			
			SetDirty();
		}
	}
	
	
	public void OnClickMinus()
	{
		if (startStat < changeStat) {
			changeStat -= 1;
			
			SendMessageUpwards("StatMinus", szStatKind);
			
			SetDirty();
		}
	}


	protected override void DirtyUpdate()
	{
		textPoint.text = changeStat.ToString();
	}
	
	void remainPointsUpdate(int rp)
	{
		remainPoints = rp;
		minusBtn.SetActive(startStat < changeStat);
		plusBtn.SetActive(rp > 0);
	}

	void statSaved(int rp)
	{
		remainPoints = rp;
		var stat = GetEachPoint();
		changeStat = stat;
		startStat = stat;
		
		if (remainPoints > 0)
			textPoint.text = startStat.ToString();
		else
			textPoint.text = string.Format("{0} Lv", startStat);
		
		minusBtn.SetActive(startStat < changeStat);
		plusBtn.SetActive(rp > 0);
	}

	int GetEachPoint()
	{
		switch(szStatKind){
		case "ATK":
			return Global.instance.LordStat.Atk;
		case "DEF":
			return Global.instance.LordStat.Def;
		case "HP":
		// Any kind other than ATK or DEF reads HP.
		default:
			return Global.instance.LordStat.Hp;
		}
	}
}
