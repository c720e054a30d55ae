/*
 * Toggle tile for one map. On enable it picks an icon by cycling MapIdx through 12 sprites and
 * dims the tile if the map is locked. When the tile is toggled on, it sends OnSelectArea with
 * MapIdx to its ancestors. ExploreMenu handles that by starting an explore search.
 */
using UnityEngine;
using UnityEngine.UI;
using EM.MISC;
using fmCommon;

public class ExploreAreaItem : GameBehaviour {
    Image imgThumb;     // 이미지
    Text  textName;     // 이름
    Image background;

    public int MapIdx = 1;

    protected override void Awake() {
        base.Awake();
        imgThumb = this.FindComponentInChild<Image>("Image");
        textName = this.FindComponentInChild<Text>("Text");
        background = this.FindComponentInChild<Image>("Background");

        // Joins the ToggleGroup on its grandparent, so the tile must sit two levels below that
        // object.
        GetComponent<Toggle>().group = transform.parent.parent.GetComponent<ToggleGroup>();
    }

    protected override void OnEnable() {
        base.OnEnable();
        // Icons repeat every 12 maps: MapIdx 12 gives 0, then 12; 13 gives 1; 24 gives 12.
        int spriteIdx = MapIdx % 12;
        spriteIdx = spriteIdx == 0 ? 12 : spriteIdx;

        imgThumb.sprite = Singleton<SpriteManager>.instance.GetUISprite( string.Format("icon_map_{0:D2}", spriteIdx));

        // Open maps get a clear overlay; locked maps get black at alpha 0xa4/255, about 0.64.
        background.color = Singleton<Global>.instance.isMapOpened(MapIdx) ? Color.clear : new Color(0, 0, 0, 0xa4 / 255.0f);

        string nameCode = string.Empty;

        textName.text = Singleton<LanguageManager>.instance.Get(nameCode);
    }

    public void OnToggleCurrent(bool check) {
        if (check) {
            SendMessageUpwards("OnSelectArea", MapIdx);
        }
    }
}
