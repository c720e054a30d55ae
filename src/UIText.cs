/*
 * A Text whose content is replaced by the LanguageManager string for LocaleToken on Awake and
 * after every SetAllDirty, so any text assigned directly is overwritten at those points.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIText : Text
{
    public string LocaleToken = string.Empty;

    protected override void Awake()
    {
        base.Awake();

        ///////////////////override/////////////////////
        text = LanguageManager.instance.Get(LocaleToken);
    }

    public override void SetAllDirty()
    {
        base.SetAllDirty();

        ///////////////////override/////////////////////
        text = LanguageManager.instance.Get(LocaleToken);
    }
}
