/*
 * Language settings popup. On enable it switches on the toggle whose name contains the current
 * language. When a toggle turns on, it parses the language from that toggle's name, applies it and
 * saves it to PlayerPrefs under Language.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;

public class SettingPopup : PopupWindow {
	ToggleGroup group;
	List<Toggle> childs;
	
	protected override void Awake()
	{
		base.Awake ();

		group = FindComponentInChild<ToggleGroup>("LangPanel");
		childs = new List<Toggle>(GetComponentsInChildren<Toggle>(true));
	}
	
	protected override void OnEnable ()
	{
		base.OnEnable ();

		var curlang = LanguageManager.instance.CurrentLanguage.ToString();

		var activeToggle = childs.Find(r=>r.name.Contains(curlang));
		if(activeToggle != null){
			activeToggle.isOn = true;
		}
	}



	public void OnToggleChild(bool check)
	{
		if(check){
			if(group.ActiveToggles().Count() == 0) return;

			var activeToggle = group.ActiveToggles().First();
			// The toggle name minus "Toggle" must match a SystemLanguage name exactly, e.g.
			// ToggleKorean gives Korean, or Enum.Parse throws.
			var langName = activeToggle.name.Replace("Toggle", string.Empty).Trim();
			var lang = (SystemLanguage)System.Enum.Parse(typeof(SystemLanguage), langName);

			LanguageManager.instance.CurrentLanguage = lang;

			PlayerPrefs.SetString("Language", lang.ToString());
			PlayerPrefs.Save();
		}
	}
}
