/*
 * Base for popups opened by PopupManager. Init stores the parameters, hooks OnClosed onto onClose
 * and activates the object, which shows it. Confirm and cancel run their callbacks, then OnClosed
 * runs the exit callback and reports to the manager.
 */
using UnityEngine;

public class PopupWindow : AnimationMenuBase {

	protected PopupManager.PopupWindowParams parameters;

	protected override void OnEnable()
	{
		OnShow ();
	}

	public virtual void Init(PopupManager.PopupWindowParams param)
	{
		parameters = param;
		onClose += OnClosed;

		gameObject.SetActive (true);
	}

	protected void OnClosed()
	{
		if (parameters.onExitEvent != null)
			parameters.onExitEvent ();

		SendMessageUpwards ("OnClosedChild", gameObject.GetInstanceID());
	}
	
	public virtual void OnConfirm()
	{
		if (parameters.onConfirmEvent != null) 
			parameters.onConfirmEvent( null );

		OnClosed();
	}

	public virtual void OnCancel()
	{
		if (parameters.onCancelEvent != null) 
			parameters.onCancelEvent ();

		OnClosed();
	}
}
