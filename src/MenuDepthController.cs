/*
 * Keeps a stack of open menus found under the root transforms and switches between them by name.
 * ChangeMenu closes the current top menu, or the home menu, then pushes and activates the new one,
 * optionally sending it InitUIData. Back, BackTo and ReturnHome pop the stack, close menus through
 * SendMessage("Close") and reactivate the new top or the home menu. Awake registers the controller
 * with Global, and Update maps Escape to closing popups, stepping back, or confirm dialogs that
 * pause time.
 */
using UnityEngine;
using System;
using System.Collections;

public class MenuDepthController : MonoBehaviour {
    public GameObject homeMenu;
    /// <summary>
    /// FindMenu searches only the direct children of these roots.
    /// </summary>
    public Transform[] findRoots;

    private GameObject _BottomMenu;
    /// <summary>
    /// Looked up by name on first read and cached; if the lookup fails, it is tried again on the
    /// next read.
    /// </summary>
    public GameObject BottomMenu
    {
        get
        {
            if( _BottomMenu == null )
            {
                _BottomMenu = FindMenu( "StaticBottomMenu" );
            }
            
            return _BottomMenu;
        }
    }

    /// <summary>
    /// Holds GameObjects with the current menu on top; the home menu is never pushed.
    /// </summary>
    private Stack history = new Stack();

	// Use this for initialization
	void Awake () {
        Singleton<Global>.instance.MenuCtrl = this;
	}

    public void ChangeMenu(string name, object parameter = null, bool clearHistory = false)
    {       
        GameObject go = FindMenu(name);

        if (go != null)
        {
            if ( history.Count > 0 )
            {
                GameObject prev = history.Peek() as GameObject;
                // Asking for the menu already on top does nothing, even if a parameter is given.
                if (prev == go)
                {
                    return;
                }
                else if (history.Contains(go))
                {
                    BackTo(go.name, parameter);
                    return;
                }
                else
                {
                    prev.SendMessage("Close");
                }
            }
            else
            {
                // With an empty stack the home menu is the visible one, so that is what gets
                // closed.
                homeMenu.SendMessage("Close");
            }

            history.Push(go);
            go.SetActive(true);

            // InitUIData is sent after SetActive, so the menu's OnEnable has already run when it
            // receives its data.
            if (parameter != null)
            {
                go.SendMessage("InitUIData", parameter);
            }
        }
    }

    /// <summary>
    /// Closes the top menu and reactivates the next one down, or the home menu once the stack is
    /// empty; on an empty stack Pop throws.
    /// </summary>
    public void Back()
    {
        GameObject go = history.Pop() as GameObject;
        go.SendMessage("Close");

        if (history.Count > 0)
        {
            GameObject peek = history.Peek() as GameObject;
            peek.SetActive(true);
        }
        else
        {
            homeMenu.SetActive(true);
        }
    }

    /// <summary>
    /// Only the top menu is sent Close; menus passed on the way down are just removed. If the name
    /// is never found, the stack ends empty and the home menu is shown. Example: with [A, B, C] and
    /// C on top, BackTo("A") closes C, drops B and activates A.
    /// </summary>
    public void BackTo(string backto, object parameter = null)
    {
        GameObject go = history.Pop() as GameObject;
        go.SendMessage("Close");

        while (history.Count > 0)
        {
            GameObject peek = history.Peek() as GameObject;

            if (peek.name.Equals(backto))
            {
                peek.SetActive(true);

                if (parameter != null)
                {
                    peek.SendMessage("InitUIData", parameter);
                }
                return;
            }
            else
            {
                history.Pop();
            }
        }

        homeMenu.SetActive(true);
    }

    public void ReturnHome()
    {
        if (history.Count > 0)
        {
            GameObject go = history.Pop() as GameObject;
            go.SendMessage("Close");

            history.Clear();
            // Only the top menu is sent Close and the rest are discarded; with an empty stack
            // nothing happens.
            homeMenu.SetActive(true);
        }
    }

    GameObject FindMenu(string name)
    {
        // Returns the first direct child with exactly this name, checking roots in array order, or
        // null if none matches.
        foreach (Transform root in findRoots)
        {
            foreach (Transform t in root)
            {
                if (t.name.Equals(name))
                {
                    return t.gameObject;
                }
            }
        }

        return null;
    }

    void Update()
    {
        // On Android, Escape is not handled here.
        if (Application.platform != RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape is ignored in the Title scene.
            if (Application.loadedLevelName.Equals("Title"))
                return;

            if (Immortal<PopupManager>.instance.isOpen)
            {
                Immortal<PopupManager>.instance.CloseTop();
            }
            else if (history.Count > 0)
            {
                GameObject go = history.Peek() as GameObject;

                // Backing out of a battle asks for confirmation, and time stays paused until the
                // popup's exit callback sets the time scale back to 1.
                if ( go.name.Equals("BattleMenu") )
                {
                    Time.timeScale = 0.0f;

                    PopupManager.PopupWindowParams param = new PopupManager.PopupWindowParams();
                    param.contents = Singleton<LanguageManager>.instance.Get("token237");
                    param.confirmBtnText = Singleton<LanguageManager>.instance.Get("token238");
                    param.onConfirmEvent = onConfirmBattleCancel;
                    param.onExitEvent = onExitPopup;
                    Immortal<PopupManager>.instance.Open("Prefabs/ConfirmMessagePopup", param);

                }else
                    Back();
            }
            else
            {
                // At the home menu, Escape asks whether to quit, again pausing time until the
                // popup exits.
                Time.timeScale = 0.0f;

                PopupManager.PopupWindowParams param = new PopupManager.PopupWindowParams();
                param.contents = Singleton<LanguageManager>.instance.Get("token239");
                param.confirmBtnText = Singleton<LanguageManager>.instance.Get("token238");
                param.onConfirmEvent = onConfirmApplicationQuit;
                param.onExitEvent = onExitPopup;
                Immortal<PopupManager>.instance.Open("Prefabs/ConfirmMessagePopup", param);
            }
        }
    }

    void onConfirmBattleCancel(System.Object result)
    {
        Back();
    }

    void onConfirmApplicationQuit(System.Object result)
    {
        Application.Quit();
    }

    void onExitPopup()
    {
        Time.timeScale = 1.0f;
    }
}
