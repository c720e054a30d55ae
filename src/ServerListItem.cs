/*
 * List row for a server world that labels itself with the world's IP and, when its toggle turns
 * on, sends the world upward as onSelectWorld.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerListItem : GameBehaviour , IScrollListItem
{
	fmCommon.fmWorld world;
	Text szText;

	protected override void Awake ()
	{
		base.Awake ();

		szText = FindComponentInChild<Text>("Label");
	}

	public override void InitUIData (object obj)
	{
		world = obj as fmCommon.fmWorld;
		SetDirty();
	}

	protected override void DirtyUpdate ()
	{
		szText.text = string.Format("Server <size=16>({0})</size>", world.m_strIP);
	}

	public void OnToggle(bool check)
	{
		// Unchecking sends nothing; only a switch to on reports the world.
		if(check){
			SendMessageUpwards("onSelectWorld", world);
		}
	}

	#region IScrollListItem implementation

	public object GetData () {return world;}
	public void SetSelect () {}
	public void onSelect () {}

	#endregion
}
