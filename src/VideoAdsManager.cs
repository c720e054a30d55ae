/*
 * Wraps Unity Ads rewarded video. Initialize sets up the SDK once, and isReady and ShowAD check
 * that ads are enabled and ready. The show-result callback runs the caller's action only when the
 * video was watched to the end.
 */
using UnityEngine.Advertisements;
using System;

/// <summary>
/// 확장 가능한 비디오 광고 관리 클래스
/// </summary>
public class VideoAdsManager : Immortal<VideoAdsManager>
{
	//유니티 게임 아이디
	private string appid_unity = "YOUR_UNITY_GAME_ID";
	
	//유니티 광고 허용 여부
	private bool EnableUnityAds{get;set;}
	
	//유니티 광고 존 아이디
	private string zoneid_unity{get;set;}
	
	public System.Action onVideoFinishedEvent;
	
	private bool isInitialized{get;set;}
	
	public void Initialize(bool enableunity = true, bool enableadcolony=false,bool enablevungle = false)
	{
		// Later calls are ignored, so the enable flag from the first call stays in effect.
		if (isInitialized) return;
	
		EnableUnityAds = enableunity;

		if(EnableUnityAds && Advertisement.isSupported)
			Advertisement.Initialize(appid_unity, false); //ID_XXX, testmode
			
		isInitialized = true;
	}
	
	public bool isReady()
	{
		if(EnableUnityAds && Advertisement.IsReady())
		{
			return true;
		}
		return false;
	}
	
	public void ShowAD(System.Action onFinish=null)
	{
        if (EnableUnityAds && Advertisement.isInitialized && Advertisement.IsReady())
        {
            // Each shown ad replaces the stored callback; when no ad is shown, the action is never
            // called.
            onVideoFinishedEvent = onFinish;
            var so = new ShowOptions();
            so.resultCallback = OnUnityAdsFinished;
			Advertisement.Show(zoneid_unity, so);
		}
	}

	private void OnUnityAdsFinished(ShowResult result)
	{
        if (result == ShowResult.Finished)
        {
            //보상등을 처리하기 위한 이벤트
            if (onVideoFinishedEvent != null)
                onVideoFinishedEvent();
        }
	}
}
