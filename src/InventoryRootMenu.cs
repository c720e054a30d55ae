/*
 * Switches the inventory root menu between its inventory, compose and smelt panels from tab
 * toggles. When the menu closes, it restores the tab toggle that was active at Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class InventoryRootMenu : AnimationMenuBase {
	
    GameObject tab;

	protected override void Awake()
	{
		base.Awake();

		tab = FindComponentInChild ("Tab");
		// Remembers the toggle active at startup so Close can return the tabs to it.
		tab.GetActiveToggle (out defaultActiveToggle);

		inventab = FindComponentInChild ("InventoryTab");
		composetab = FindComponentInChild ("ComposeTab");
		smelttab = FindComponentInChild ("SmeltTab");
	}
	
	public override void Close ()
	{
		tab.SetToggleActive(defaultActiveToggle);
		
		base.Close();
	}

	UnityEngine.UI.Toggle defaultActiveToggle;
	GameObject inventab;
	GameObject composetab;
	GameObject smelttab;


	protected override void OnEnable()
	{
		base.OnEnable();

		// Shows the inventory panel on every enable; the other two panels keep whatever state they
		// had.
		inventab.SetActive (true);
	}
	 
	public void OnToggleItem(bool check)
	{
		// Toggle callbacks also fire with false for the tab turning off; only the tab turning on
		// changes panels.
		if (check)
		{
			inventab.SetActive(true);
			composetab.SetActive(false);
			smelttab.SetActive(false);
		}
	}

	public void OnToggleCompose(bool check)
	{
		if (check)
		{
			inventab.SetActive(false);
			composetab.SetActive(true);
			smelttab.SetActive(false);
		}
	}
	
	public void OnToggleSmelt(bool check)
	{
		if (check)
		{
			inventab.SetActive(false);
			composetab.SetActive(false);
			smelttab.SetActive(true);
		}
	}

}
