/*
 * A short message that slides in from the right when enabled and is pushed up by its controller as
 * newer messages arrive. It fades all its graphics at 3.5 seconds and is destroyed at 4 seconds.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class SlidingMsg : AnimationMenuBase
{
	public Text mMsg;

	protected override void Awake () 
	{
		GameObject.Destroy (gameObject, 4.0f);
		Invoke("OnHide", 3.5f);
	}

	public void SetMessage( string msg )
	{
		mMsg.text = msg;
	} 

	protected override void OnEnable()
	{
		OnShow ();
	}

	protected override void OnShow()
	{
		RectTransform trans = (RectTransform)transform;
		// Starts 400 units right of its anchor, and UpdateMoveShow brings x to 0 over 0.3 seconds.
		trans.anchoredPosition = new Vector3 ( 400.0f,0,0);

		iTween.ValueTo (gameObject, iTween.Hash (
			"from", 400.0f, 
			"to", 0.0f, 
			"time", 0.3f, 
			"onupdate", "UpdateMoveShow"
		));
	}

	protected override void OnHide ()
	{
		iTween.ValueTo (gameObject, iTween.Hash (
			"from", 1.0f, 
			"to", 0.0f, 
			"time", 0.3f, 
			"onupdate", "UpdateHideValue"
		));
	}

	/// <summary>
	/// Each call lifts the message 40 units from its current height, so older messages stack above
	/// newer ones.
	/// </summary>
	public void MoveUp()
	{
		RectTransform trans = (RectTransform)transform;
		Vector3 pos = trans.anchoredPosition;
		iTween.ValueTo (gameObject, iTween.Hash (
			"name", "moveupTween",
			"from", pos.y, 
			"to", pos.y + 40.0f, 
			"time", 0.3f, 
			"onupdate", "UpdateMoveUp"
		));
	}

	private void UpdateMoveShow( float x )
	{
		RectTransform trans = (RectTransform)transform;
		Vector3 pos = trans.anchoredPosition;
		pos.x = x;
		trans.anchoredPosition = pos;
	}

	private void UpdateMoveUp( float y )
	{
		RectTransform trans = (RectTransform)transform;
		Vector3 pos = trans.anchoredPosition;
		pos.y = y;
		trans.anchoredPosition = pos;
	}

	/// <summary>
	/// Sets the alpha of every Graphic on this object and its children to the tween value as it
	/// runs from 1 to 0.
	/// </summary>
	private void UpdateHideValue( float v )
	{
		foreach (Graphic graphic in  GetComponentsInChildren<Graphic>()) {
			Color color = graphic.color;
			color.a = v;
			graphic.color = color;
		}
	}
}
