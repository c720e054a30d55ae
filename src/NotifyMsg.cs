/*
 * One notice line about an item a named player obtained. The contents hold the item as JSON,
 * parsed once to build a localized line with grade color and full name, and again on click to open
 * an item preview. The line destroys itself after ten seconds and, when disabled, tells its parent
 * so the remaining lines can shift.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using fmCommon;
using ExtensionMethods;

public class NotifyMsg : GameBehaviour
{
    public class InitData
    {
        public string name;
        public string contents;
    }

    Text mMsg;
    InitData msg;

    protected override void Awake()
    {
        mMsg = this.FindComponentInChild<Text>("Text");
        Destroy(gameObject, 10f);
    }

    public override void InitUIData(object obj)
    {
        msg = obj as InitData;

        SetDirty();
    }

    protected override void DirtyUpdate()
    {
        // contents must deserialize to an rdItem, whose Grade is used as a key into
        // szDicGradeColor.
        rdItem item = JsonConvert.DeserializeObject<rdItem>(msg.contents);
        // The token109 format gets the player name, the grade color and the item name as arguments
        // 0, 1 and 2.
        mMsg.text = string.Format( Singleton<LanguageManager>.instance.Get("token109"), msg.name, fmCommonExtensions.szDicGradeColor[item.Grade], item.GetFullName());
    }

    public void MoveUp()
    {
        RectTransform rt = transform as RectTransform;
        Vector3 pos = rt.anchoredPosition;
        // 30 units is the gap between NotifyMsgController's slots.
        pos.y += 30;

        rt.anchoredPosition = pos;
    }

    protected override void OnDisable()
    {
        // NotifyMsgController reacts by moving the remaining lines up.
        SendMessageUpwards("onRemovedChild");
    }

    public void OnClickCurrent()
    {
        rdItem item = JsonConvert.DeserializeObject<rdItem>(msg.contents);
        PopupManager.PopupWindowParams param = new PopupManager.PopupWindowParams();

        GameObject go = Immortal<PopupManager>.instance.Open("Prefabs/ItemPreviewPopup", param);
        go.SendMessage("InitUIData", item);
    }
}
