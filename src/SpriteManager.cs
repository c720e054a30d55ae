/*
 * Looks up sprites by name from two resource packs. On first request each pack's sprites are
 * loaded once from Resources/Sprites/<pack> into a cached name-to-sprite table. Both getters
 * return null when the name is not in the pack.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteManager : Singleton<SpriteManager>
{
	readonly string szUISPRITE = "uipack";
	readonly string szMONSPRITE = "mon";
	
	Dictionary<string, Dictionary<string, Sprite>> mDic = new Dictionary<string, Dictionary<string, Sprite>>();
	
	private void Load(string spritePackName)
	{
		if (mDic.ContainsKey(spritePackName)) return;
		string path = "Sprites/" + spritePackName;
		Sprite[] sprs = Resources.LoadAll<Sprite>(path);
		
		Dictionary<string, Sprite> spriteDic = new Dictionary<string, Sprite>();
		
		foreach (var item in sprs)
		{
			// Dictionary.Add throws if two sprites in one pack share a name; the pack is then
			// never cached, so the next call loads it again.
			spriteDic.Add(item.name, item);
		}
		
		mDic.Add(spritePackName, spriteDic);
	}
	
	public Sprite GetUISprite(string name)
	{
		Load(szUISPRITE);
		
		Dictionary<string, Sprite> dic;
		Sprite spr;
		if (mDic.TryGetValue(szUISPRITE, out dic))
		{
			if (dic.TryGetValue(name, out spr))
			{
				return spr;
			}
		}
        
		return null;
	}
    
	public Sprite GetMonSprite(string name)
	{
		Load(szMONSPRITE);
		
		Dictionary<string, Sprite> dic;
		Sprite spr;
		if (mDic.TryGetValue(szMONSPRITE, out dic))
		{
			if (dic.TryGetValue(name, out spr))
			{
				return spr;
			}
		}
        
		return null;
	}
}
