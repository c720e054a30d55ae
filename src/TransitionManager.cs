/*
 * Drives two screen transitions: transition1 plays a full-screen effect shaped by a gradation
 * texture loaded from Resources under Textures/, and transition2 plays a rect effect. The Start
 * methods activate the object before playing, while the Flip methods call FlipPlay without
 * activating it. InActiveTransition hides both objects, which is what makes isPlaying false.
 */
using UnityEngine;

public class TransitionManager : Immortal<TransitionManager>
{
	public delegate void onCompleteTransition();

	private onCompleteTransition onCompleted;

	public EMTransition transition1;
	public EMTransition transition2;
	
	public bool isPlaying
	{
		get
		{
			return transition1.gameObject.activeSelf || transition2.gameObject.activeSelf;
		}
	}
	
	public void StartFullTransition(string texName, float duration = 0.7f, EMTransition.onCompleteEvent onComplete = null)
	{
		transition1.gameObject.SetActive(true);
		transition1.duration = duration;
		transition1.SetGradationTexture(Resources.Load<Texture2D>("Textures/" + texName));
		transition1.NormalPlay(onComplete);
	}

	public void FlipFullTransition(EMTransition.onCompleteEvent onComplete)
	{
		transition1.FlipPlay(onComplete);
	}

	public void StartRectTransition(EMTransition.onCompleteEvent onComplete)
	{
		transition2.gameObject.SetActive(true);
        transition2.NormalPlay(onComplete);
	}

	public void FlipRectTransition(EMTransition.onCompleteEvent onComplete)
	{
		transition2.FlipPlay(onComplete);
	}

	public void InActiveTransition()
	{
		transition1.gameObject.SetActive(false);
		transition2.gameObject.SetActive(false);
	}
}
