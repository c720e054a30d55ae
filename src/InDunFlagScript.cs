/*
 * Marks a place on the dungeon map: InitUIData stores the place and whether it is cleared, and
 * DirtyUpdate shows a cross icon for cleared places and a red flag otherwise. Clicking an
 * uncleared flag sends its place upward through OnSelectDungeonPlace. The private handlers fire
 * Animator triggers or set the anchored position.
 */
using UnityEngine;
using UnityEngine.UI;
using fmCommon;

public class InDunFlagScript : GameBehaviour
{
    public class InitData
    {
        public int place;
        public bool clear;
    }

    private Image imgFlag;

    private InitData data;

    private Animator _ani;

    public int Place
    {
        get { return data.place; }
    }

    public bool isClear
    {
        get { return data.clear; }
    }

    protected override void Awake()
    {
        base.Awake();

        imgFlag = this.FindComponentInChild<Image>("Image");

        _ani = GetComponent<Animator>();
    }

    public override void InitUIData(object obj)
    {
        data = obj as InitData;

        SetDirty();
    }

    protected override void DirtyUpdate()
    {
        if (data.clear)
        {
            imgFlag.sprite = Singleton<SpriteManager>.instance.GetUISprite("icon_x");
            // The cross sits 20 units lower than the flag; SetNativeSize below resizes the image
            // to whichever sprite was chosen.
            imgFlag.rectTransform.anchoredPosition = new Vector2(0f, -20f);
        }
        else
        {
            imgFlag.sprite = Singleton<SpriteManager>.instance.GetUISprite("redflag");
            imgFlag.rectTransform.anchoredPosition = new Vector2(0f, 0f);
        }

        imgFlag.SetNativeSize();
    }

    public void OnClickFlag()
    {
        // Clicks on cleared places are ignored.
        if (!data.clear)
            SendMessageUpwards("OnSelectDungeonPlace", data.place);
       
    }

    private void FadeIn()
    {
        // Resets the image to white and fully transparent before the FadeIn trigger.
        imgFlag.color = new Color(1f, 1f, 1f, 0f);
        _ani.SetTrigger("FadeIn");
    }

    private void Flaging()
    {
        _ani.SetTrigger("Scale");
    }

    private void onUpdatePos(Vector2 pos)
    {
        transform.GetComponent<RectTransform>().anchoredPosition = pos;
    }

    private void onCompleteDrop()
    {
        _ani.SetTrigger("Scale");
    }
}
