/*
 * Stand-in for the ad plug-ins behind AdsMobManager (AdMob banner and interstitial) and AdsHelper
 * (Unity Ads flag). No ads are shown here: the banner does nothing and ShowFullAd returns false,
 * so the caller goes on without waiting for an ad to close.
 */
using System;

public class AdsMobManager : Immortal<AdsMobManager>
{
    public void Reset()
    {
    }

    public void ShowBanner(bool show)
    {
    }

    public bool ShowFullAd(Action onClosed)
    {
        return false;
    }
}

public class AdsHelper : Immortal<AdsHelper>
{
    public bool m_bUnitedAds;
}
