/*
 * Base for menus that show and hide themselves with iTween moves: enabling the object runs OnShow,
 * and Close runs OnHide, whose default goes straight to OnHideComplete, which deactivates the
 * object and fires onClose. Subclasses that animate call ShowObject or HideObject. Unless the
 * hashtable says otherwise, the tween's completion calls OnShowComplete or OnHideComplete back on
 * this object by name. Enabling also switches the bottom menu, reached through the
 * MenuDepthController object, on or off to match EnableBottomMenu.
 */
using UnityEngine;
using System;
using System.Collections;

public class AnimationMenuBase : GameBehaviour
{
	#region Class methods.

    /// <summary>
    /// Invoked after the menu has hidden and deactivated itself; null means no listener.
    /// </summary>
    public Action onClose;

    /// <summary>
    /// Wraps a Vector3 whose z is forced to zero and converts implicitly to Vector3.
    /// </summary>
    public class cVector
    {
        public Vector3 mV3;

        public cVector()
        {
            mV3 = Vector3.zero;
            mV3.z = 0f;
        }

        public cVector( float x , float y )
        {
            mV3 = new Vector3(x, y);
            mV3.z = 0f;
        }

        public static implicit operator Vector3(cVector r)
        {
            return r.mV3;
        }

        public static Vector3 zero
        {
            get
            {
                Vector3 temp = Vector3.zero;
                temp.z = 0f;
                return temp;
            }
        }

    }


	#endregion

	#region Member variables

    public bool EnableBottomMenu = true;

	#endregion

	#region Main Logic
	
	#region Function - Unity Game logic

    protected override void OnEnable()
    {
        base.OnEnable();

        OnShow();

        // Looked up by scene object name on every enable; if the object or its bottom menu is
        // missing, the toggle is skipped.
        GameObject go = GameObject.Find("MenuDepthController");
        if( go != null )
        {
            go = go.GetComponent<MenuDepthController>().BottomMenu;
            if( go != null )
                go.SetActive( EnableBottomMenu );
        }
    }
    #endregion
    
    #region Function - Menu logic
    public virtual void Close()
    {
        OnHide();
    }

    public void OnStateChange(string state)
    {
    }

    protected virtual void OnShow()
    {
        OnShowComplete();
    }

    protected virtual void OnHide()
    {
        OnHideComplete();
    }

    protected virtual void OnShowComplete()
    {
    }

    protected virtual void OnHideComplete()
    {
        // The menu is deactivated before onClose runs, so a listener that reopens it gets a fresh
        // OnEnable.
        gameObject.SetActive(false);

        if(onClose != null)
            onClose();
    }

    #region Action Logic

    // Animation end position : endpos
    // ht : iTweenHashTable
    protected void ShowObject(GameObject target, Vector3 startpos, Vector3 endpos, Hashtable ht)
    {
        // Animation
        iTween.MoveFrom(target, startpos, 0.0f);
        // MoveFrom with time 0 snaps the target to startpos, then MoveTo tweens it to endpos.
        iTween.MoveTo(target, BuildTweenHashTable(endpos, true, ht));
    }

    protected void HideObject(GameObject target, Vector3 startpos, Vector3 endpos, Hashtable ht)
    {
        // Animation
        iTween.MoveFrom(target, startpos, 0.0f);
        iTween.MoveTo(target, BuildTweenHashTable(endpos, false, ht));
    }

    /// <summary>
    /// Mutates and returns the caller's hashtable. It strips the DisableCallback flag and, unless
    /// that flag was true, names the completion method and sets this gameObject as its target. It
    /// then sets time to 0.3 seconds if no time is given, and always sets position. Example: an
    /// empty table with bShow true ends up with oncompletetarget, oncomplete "OnShowComplete", time
    /// 0.3 and position topos.
    /// </summary>
    private Hashtable BuildTweenHashTable(Vector3 topos, bool bShow, Hashtable ht)
    {
        bool disableCallback = false;

        // CallBack Menu Behavior
        if (ht.ContainsKey("DisableCallback"))
        {
            // The cast throws if the stored value is not a bool.
            disableCallback = (bool)ht["DisableCallback"];
            // The flag is removed from the caller's table, so reusing that table later no longer
            // disables the callback.
            ht.Remove("DisableCallback");
        }
        
        // Set CallBack Function
        if (disableCallback == false)
        {
            ht["oncompletetarget"] = gameObject;
            
            if (bShow == true)
                ht["oncomplete"] = "OnShowComplete";
            else
                ht["oncomplete"] = "OnHideComplete";            
        }

        
        if (ht.ContainsKey("time") == false)
            ht["time"] = 0.3f;

        ht["position"] = topos;
        return ht;
    }
    #endregion
    #endregion

	#endregion
}
