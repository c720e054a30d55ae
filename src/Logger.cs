/*
 * Writes log lines to the console through Debug.Log. Log is static and is also called from socket
 * threads, so it never touches the instance.
 */
using System;
using UnityEngine;

public class Logger : Immortal<Logger>
{
    /// <summary>
    /// Called first at start-up on the main thread. The error-response handler is created here too,
    /// so it exists before any connection can report an error from a socket thread.
    /// </summary>
    public void DoStart()
    {
        Log("Log start : " + DateTime.Now.ToString());
        Immortal<PacketResponseHandler>.instance.enabled = true;
    }

    public static void Log(object msg)
    {
        Debug.Log(msg);
    }
}
