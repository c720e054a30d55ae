/*
 * Basic popup that shows the given text and, when a confirm callback exists, the confirm button
 * label. If there is a child ScrollRect, it is repositioned through DirtyUpdate after Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessagePopup : PopupWindow
{
    public Text contents;
    public Text textConfirmBtn;

    ScrollRect scroll;

    protected override void Awake()
    {
        base.Awake();
        scroll = GetComponentInChildren<ScrollRect>();
    }

    public override void Init(PopupManager.PopupWindowParams param)
    {
        base.Init(param);

        if (contents != null)
            contents.text = param.contents;

        if (param.onConfirmEvent != null && textConfirmBtn != null)
            textConfirmBtn.text = param.confirmBtnText;

        // DirtyUpdate uses scroll without a check, so it is requested only when a ScrollRect was
        // found.
        if (scroll != null)
            SetDirty();
    }

    protected override void DirtyUpdate()
    {
        // Vector2.one is the top edge vertically and the right end horizontally.
        scroll.normalizedPosition = Vector2.one;
    }
}
