/*
 * Menu that finds its title flag and center content children on Awake and overrides OnShow and
 * OnHide with empty bodies, so Close by itself neither deactivates the menu nor fires onClose.
 */
using UnityEngine;

public class AnimationMenuSub : AnimationMenuBase
{
    protected GameObject mFlagGO;
    protected GameObject mCenterContents;

    #region Unity Function
    protected override void Awake()
    {
        mFlagGO = FindComponentInChild("TitleFlag");
        mCenterContents = FindComponentInChild("CenterContents");
    }

    protected override void OnShow()
    {
    }

    protected override void OnHide()
    {
    }
    #endregion
}
