/*
 * Nickname entry popup: confirming closes the popup first, then passes the field's text to the
 * confirm callback if one is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateNickPopup : PopupWindow
{
    public InputField inputField;



    public override void OnConfirm()
    {
        OnClosed();

        if (parameters.onConfirmEvent != null)
            parameters.onConfirmEvent(inputField.text);
    }
}
