/*
 * Persistent feeder that shows at most three notice lines at once. Messages wait in a circular
 * queue of capacity 20, and a coroutine started in Awake checks every frame. Whenever fewer than
 * three children exist, it creates a NotifyMsg prefab as a child in the slot for the child count.
 * When a line is removed, onRemovedChild moves the others up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NotifyMsgController : Immortal<NotifyMsgController>
{
    private CircularQueue<NotifyMsg.InitData> msgQueue = new CircularQueue<NotifyMsg.InitData>(20);

    private Vector2[] attachPosition = new Vector2[] { new Vector2(0f, -15.0f), new Vector2(0f, -45.0f), new Vector2(0f, -75.0f) };

    public override void Awake()
    {
        base.Awake();

        StartCoroutine(AddMsgDelay());
    }

    public void AddMsg(NotifyMsg.InitData obj)
    {
        msgQueue.Enqueue(obj);
    }

    public void AddMsgOwn(List<NotifyMsg.InitData> objs)
    {
        msgQueue.EnqueueFirstOrReplace(objs);
    }

    IEnumerator AddMsgDelay()
    {
        while (true)
        {
            // The limit of three matches the three entries of attachPosition, so the slot index
            // stays in range.
            if (transform.childCount < 3 && msgQueue.Count > 0)
            {
                object msg = msgQueue.Dequeue();
                GameObject go = Instantiate(Resources.Load("Prefabs/Common/NotifyMsg")) as GameObject;
                go.transform.SetParent(transform);
                go.transform.localScale = Vector3.one;

                RectTransform rt = go.transform as RectTransform;
                // The count already includes the new child: the first line goes to -15, the second
                // to -45 and the third to -75, 30 units apart.
                rt.anchoredPosition = attachPosition[transform.childCount - 1];

                go.SendMessage("InitUIData", msg);
            }

            yield return null;
        }
    }

    void onRemovedChild()
    {
        // Only active lines are returned, so the line being disabled is not moved.
        foreach (NotifyMsg nm in GetComponentsInChildren<NotifyMsg>())
            nm.MoveUp();
    }
}
