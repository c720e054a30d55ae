/*
 * Queues message strings. A coroutine started in Awake spawns at most one SlidingMsg as a child
 * about every 0.3 seconds. Before each spawn it tells the existing children to move up, so the new
 * message takes the bottom slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SlidingMsgController : Immortal<SlidingMsgController>
{
	Queue msgQueue = new Queue();

	public override void Awake()
	{
		base.Awake ();

		StartCoroutine (AddMsgDelay());
	}

	public void AddMsg( string msg )
	{
		msgQueue.Enqueue (msg);
	}
	IEnumerator AddMsgDelay()
	{
		while (true) {
			
			yield return new WaitForSeconds(0.3f);
			if( msgQueue.Count > 0 ) {
				MoveUpMsgs();
				string msg = msgQueue.Dequeue() as string;
				GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/SlidingMsg"));

				// Keeps the local position OnEnable gave it, so the message starts at the bottom slot.
				obj.transform.SetParent(transform, false);
                obj.transform.localScale = Vector3.one;

				obj.GetComponent<SlidingMsg>().SetMessage( msg );
			}
			yield return null;
		}
	}

    void MoveUpMsgs()
    {
        foreach(Transform child in transform)
        {
			child.SendMessage ("MoveUp");
        }
    }
}
