/*
 * Flag for an explore area on the world map: it shows a red flag when the area's link code is
 * opened and a gray one otherwise, with the entry level as "Lv N". Only unlocked flags send their
 * link code upward through OnSelectArea when clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using fmCommon;

public class MapFlagScript : GameBehaviour
{
    private Image imgFlag;

    private Text textEnterLv;

    private fmDataExplore map;

    protected override void Awake()
    {
        base.Awake();
        imgFlag = this.FindComponentInChild<Image>("Image");
        textEnterLv = this.FindComponentInChild<Text>("Text");
    }

    public override void InitUIData(object obj)
    {
        map = obj as fmDataExplore;

        SetDirty();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Redraws on every enable, so a change to the unlock state made elsewhere shows up.
        SetDirty();
    }

    protected override void DirtyUpdate()
    {
        imgFlag.sprite = Singleton<SpriteManager>.instance.GetUISprite(unlockArea ? "redflag" : "grayflag");
        textEnterLv.text = string.Format("Lv {0}", map.m_nEnterLv);
    }

    public void OnClickFlag()
    {
        if (unlockArea)
            SendMessageUpwards("OnSelectArea", map.m_nLinkCode);
    }

    /// <summary>
    /// Not cached; each read asks Global again.
    /// </summary>
    private bool unlockArea
    {
        get { return Singleton<Global>.instance.isMapOpened(map.m_nLinkCode); }
    }
}
