/*
 * A MonoBehaviour whose Start and Update have empty bodies.
 */
using UnityEngine;

public class TrainingAmountPopup : MonoBehaviour {
	void Start () {
	}
	
	void Update () {
	}
}
