/*
 * Shows a loading particle effect and, while it is shown, stops UI input by turning off raycast
 * blocking on every active CanvasGroup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoadIndicator : Immortal<LoadIndicator>
{
	public override void Awake() {
		base.Awake();

		// Particle Sprite
		GameObject fx = Instantiate(Resources.Load("Prefabs/LoadIndicator")) as GameObject;
		fx.transform.SetParent(transform);
		fx.transform.localScale = Vector3.one;
		fx.transform.localPosition = Vector3.zero;

		ParticleSystem particle = fx.GetComponent<ParticleSystem>();
		particle.renderer.sortingLayerName = "Particles";
		particle.renderer.sortingOrder = 2;
	}

	public void Show() {
		// The active check keeps repeated Show or Close calls from scanning again.
		if (!gameObject.activeSelf) {
			gameObject.SetActive(true);

			// 버튼 입력 막기.
			CanvasGroup[] canvasGroups = UnityEngine.Object.FindObjectsOfType<CanvasGroup>();
			foreach (CanvasGroup group in canvasGroups) {
				group.blocksRaycasts = false;
			}
		}
	}

	public void Close() {
		if (gameObject.activeSelf) {
			// 버튼 입력 복구.
			CanvasGroup[] canvasGroups = UnityEngine.Object.FindObjectsOfType<CanvasGroup>();
			foreach (CanvasGroup group in canvasGroups) {
				// Sets every found group back to true, whatever its value was before Show.
				group.blocksRaycasts = true;
			}
			gameObject.SetActive(false);
		}
	}
}
