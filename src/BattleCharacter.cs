/*
 * Drives a battle character's portrait, HP bar and HP text. InitUIData sets full HP and marks the
 * UI dirty so DirtyUpdate redraws it. Damaged and Recover change the logical HP at once and tween
 * the bar and text toward it through iTween callbacks. DoAttack and the hit shake animate the
 * portrait.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleCharacter : GameBehaviour
{
	float maxHP;
	float curHP;
	
	/// <summary>
	/// Logical HP, changed immediately by Damaged and Recover and not clamped at zero; curHP trails
	/// it as the text tween runs.
	/// </summary>
	float realCurHP;
	
	Image hpBar;
	Image imgChar;
	UnityEngine.UI.Text textHP;
	
	bool isEnemy
	{
		get
		{
			return name.Contains("EnemyChar");
		}
	}
	
	protected override void Awake ()
	{
		base.Awake ();
		
		hpBar = this.FindComponentInChild<Image>("HPBar");
		imgChar = this.FindComponentInChild<Image>("ImageChar");
		textHP = this.FindComponentInChild<UnityEngine.UI.Text>("TextHP");
	}
	
	public override void InitUIData(object obj)
	{
		SetEnable(true);
		// obj must be a boxed float; the unboxing cast throws for any other type.
		maxHP = curHP = realCurHP = (float)obj;
		SetDirty(true);
	}
	
	protected override void DirtyUpdate ()
	{
		hpBar.fillAmount = realCurHP/maxHP;
		textHP.text = string.Format("{0}/{1}", (int)curHP, (int)maxHP);
	}
	
	public void DoAttack()
	{
		Vector3 pos = transform.position;
		// Lunges the portrait 0.2 units toward the opponent, leftward for enemies. A second tween,
		// delayed 0.2 s, returns it to this object's position.
		Vector3 posOffset = pos;	posOffset.x += isEnemy ? -0.2f : 0.2f;
		iTween.MoveTo(imgChar.gameObject, posOffset, 0.2f);
		iTween.MoveTo(imgChar.gameObject, iTween.Hash("position", pos, "time", 0.2f, "delay", 0.2f));
	}
	
	public void Damaged(float damage)
	{
		float hpBarCurrenValue = curHP/maxHP;
		// Example: with maxHP 100, realCurHP 30 and damage 50, the bar target is 0 and the text
		// target is 0, while realCurHP becomes -20.
		float hpBarTargetValue = Mathf.Max(0.0f, (realCurHP - damage)/maxHP);
		
		float hpCurrenValue = curHP;
		float hpTargetValue = Mathf.Max(0.0f, realCurHP - damage);
		
		realCurHP -= damage;
		
		// Both tweens below share the name valueto1, so a hit arriving mid-animation stops them
		// and restarts from the current values.
		iTween.StopByName(gameObject, "valueto1");
		
		iTween.ValueTo(gameObject, iTween.Hash("name", "valueto1",
		                                       "from", hpBarCurrenValue, 
		                                       "to", hpBarTargetValue, 
		                                       "time", 0.2f, 
		                                       "onupdate", "updateHPBar"));

		iTween.ValueTo(gameObject, iTween.Hash("name", "valueto1",
		                                       "from", hpCurrenValue, 
		                                       "to", hpTargetValue, 
		                                       "time", 0.2f, 
		                                       "onupdate", "updateHPValue"));
		
		iTween.ShakePosition(imgChar.gameObject, new Vector3(0.1f, 0.1f), 0.2f);
	}
	
	public void Recover(float recover)
	{
		// The bar and text never go below zero, even while realCurHP is still negative after a hit
		// larger than the HP left.
		float hpBarCurrenValue = Mathf.Max(0.0f, realCurHP)/maxHP;
		float limitRecover = Mathf.Min((realCurHP + recover), maxHP);
		float hpBarTargetValue = Mathf.Max(0.0f, limitRecover)/maxHP;

		float hpCurrenValue = Mathf.Max(0.0f, realCurHP);
		float hpTargetValue = Mathf.Max(0.0f, limitRecover);
		
		realCurHP = limitRecover;
		
		iTween.StopByName(gameObject, "valueto1");
		
		// Named like Damaged's tweens, so a hit arriving mid-recovery stops them.
		iTween.ValueTo(gameObject, iTween.Hash("name", "valueto1",
		                                       "from", hpBarCurrenValue, 
		                                       "to", hpBarTargetValue, 
		                                       "time", 0.3f, 
		                                       "onupdate", "updateHPBar"));
		
		iTween.ValueTo(gameObject, iTween.Hash("name", "valueto1",
		                                       "from", hpCurrenValue, 
		                                       "to", hpTargetValue, 
		                                       "time", 0.3f,
		                                       "onupdate", "updateHPValue"));
	}
	
	void updateHPBar(float value)
	{
		hpBar.fillAmount = value;
	}
	
	void updateHPValue(float value)
	{
		curHP = value;
		textHP.text = string.Format("{0}/{1}", (int)value, (int)maxHP);
	}
	
	public void SetEnable(bool bEnable)
	{
		imgChar.enabled = bEnable;
	}
}
