/*
 * Shows the message of an error response or a network error in a MessagePopup and closes the
 * loading overlay. OnError is also called from socket threads, so the codes are queued and shown
 * from Update on the main thread. It is fmCommon's handler for error responses parsed without a
 * callback (Packet.OnErrorResponse), set when the handler wakes.
 */
using System.Collections.Generic;
using UnityEngine;
using fmCommon;

public class PacketResponseHandler : Immortal<PacketResponseHandler>
{
    Queue<eErrorCode> errors = new Queue<eErrorCode>();

    public override void Awake()
    {
        base.Awake();

        Packet.OnErrorResponse = OnError;
    }

    public void OnError(eErrorCode code)
    {
        OnError(code, null);
    }

    public void OnError(eErrorCode code, object data)
    {
        lock (errors)
        {
            errors.Enqueue(code);
        }
    }

    void Update()
    {
        lock (errors)
        {
            while (errors.Count > 0)
            {
                eErrorCode code = errors.Dequeue();

                Immortal<LoadIndicator>.instance.Close();

                PopupManager.PopupWindowParams param = PopupManager.EmptyParam;
                param.contents = Singleton<LanguageManager>.instance.Get("eErrorCode." + code.ToString());
                Immortal<PopupManager>.instance.Open("Prefabs/MessagePopup", param);
            }
        }
    }
}
