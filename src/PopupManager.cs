/*
 * Keeps a stack of open popups under this persistent object, loads each from Resources and draws
 * each new one above the last. Opening a popup turns off raycast blocking on every CanvasGroup in
 * the scene. When a PopupWindow closes, it sends OnClosedChild upward. That call removes and
 * destroys the popup, then gives raycasts back to the new top popup, or to every group once the
 * stack is empty. Only one ItemPreviewPopup is kept open at a time.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class PopupManager : Immortal<PopupManager>
{
	/// <summary>
	/// Base sorting order: the nth open popup gets 20 + n, so the first gets 21 and the second 22,
	/// which draws newer popups above older ones.
	/// </summary>
	readonly int StartLayerOrder = 20;
	List<GameObject> wnds;
	private bool _dirty { get; set; }

	public class PopupWindowParams
	{
		public string name;
		public string contents;
		public string confirmBtnText;

		public delegate void ConfirmEvent( object result );
		public ConfirmEvent onConfirmEvent;
		public System.Action onCancelEvent;
		public System.Action onExitEvent;
		public object data;
	}

	public static PopupWindowParams EmptyParam
	{
		get
		{
			return new PopupWindowParams();
		}
	}
	public override void Awake()
	{
		base.Awake();

		if (wnds == null)
			wnds = new List<GameObject> ();
	}

	public GameObject Open(string prefabName, PopupWindowParams param)
	{
		// If an ItemPreviewPopup is already in the list, it is returned instead of opening a
		// second one. The match is a substring test on the instance name.
		if (wnds.Count > 0 && prefabName.Contains("ItemPreviewPopup")) {
			GameObject fund = wnds.Find (r => r.name.Contains ("ItemPreviewPopup"));
			if(fund != null)
				return fund;
		}

		// Runs before instantiation, so only the existing CanvasGroups stop blocking and the new
		// popup keeps its prefab setting.
		NonBlockRaycastToAllCanvasGroups ();

		GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load(prefabName));
		// Stays inactive until PopupWindow.Init activates it, so OnEnable and OnShow run after the
		// parameters are set.
		obj.SetActive(false);
		wnds.Add (obj);
		obj.transform.SetParent (transform);

		Canvas canvas = obj.GetComponent<Canvas>();
		canvas.worldCamera = Camera.main;
		canvas.sortingOrder = this.StartLayerOrder + wnds.Count;

		PopupWindow popup = obj.GetComponent<PopupWindow>();
		popup.Init( param );

		return obj;
	}

	public GameObject Open(string prefabName, object initData, PopupWindowParams.ConfirmEvent onConfirm )
	{
		PopupWindowParams param = EmptyParam;
		param.onConfirmEvent = onConfirm;

		GameObject obj = Open( prefabName, param );
		if( initData != null) obj.SendMessage("InitUIData", initData);
		return obj;
	}
	public GameObject Open(string prefabName, object initData)
	{
		GameObject obj = Open( prefabName, EmptyParam);
		if( initData != null) obj.SendMessage("InitUIData", initData);
		return obj;
	}

	public void Clear()
	{
		if (wnds != null) {
			foreach (var item in wnds) {
				GameObject.DestroyImmediate (item.gameObject);
			}

			wnds.Clear ();

			BlockRaycastSequencial ();
		}
	}

	/// <summary>
	/// Receives the closing popup's instance id from PopupWindow.OnClosed through
	/// SendMessageUpwards.
	/// </summary>
	void OnClosedChild( int id )
	{
		if (wnds != null && wnds.Count > 0) {
			GameObject close = wnds.Find (r => r.GetInstanceID () == id);
			if (close != null) {
				wnds.Remove (close);
				GameObject.DestroyImmediate (close);
			}

			BlockRaycastSequencial ();
		}
	}

	void NonBlockRaycastToAllCanvasGroups()
	{
		var canvases = GameObject.FindObjectsOfType<CanvasGroup>();
		foreach (var item in canvases) {
			item.blocksRaycasts = false;
		}
	}

	/// <summary>
	/// Only the top popup gets blocking back, so the popups below it stay non-blocking.
	/// </summary>
	void BlockRaycastSequencial()
	{
		if (wnds.Count > 0) {
			GameObject top = wnds [wnds.Count - 1];
			top.GetComponent<CanvasGroup> ().blocksRaycasts = true;
		} else {
			var canvases = GameObject.FindObjectsOfType<CanvasGroup>();
			foreach (var item in canvases) {
				item.blocksRaycasts = true;
			}
		}
	}


	public bool isOpen
	{
		get
		{
			return wnds.Count > 0;
		}
	}

	public void CloseTop()
	{
		if (isOpen) {
			GameObject top = wnds [wnds.Count - 1];
			// The popup leaves the list only when its close path reaches OnClosedChild.
			top.SendMessage ("Close");
		}
	}
}
