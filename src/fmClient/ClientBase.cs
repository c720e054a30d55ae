/*
 * A base client that holds the endpoint and four event handler fields for callers to attach to.
 * Connect only records the address and port, and Disconnect, IsConnected and Send are no-op
 * defaults for a subclass. Each On method calls its handler only if one is set, so an event with
 * no handler is dropped.
 */
using System;

namespace fmClient
{
    internal class ClientBase
    {
        public delegate void ConnectHandler(string endpoint);
        public delegate void DisconnectHandler(string endpoint);
        public delegate void ErrorHandler(string message, Exception e);
        public delegate void ReceiveHandler(byte[] buffer, int offset, int length);

        /// <summary>
        /// These are public multicast fields: callers attach with +=, and Client.Reset clears them
        /// by assigning null.
        /// </summary>
        public ConnectHandler m_handlerConnected;
        public DisconnectHandler m_handlerDisconnected;
        public ReceiveHandler m_handlerReceived;
        public ErrorHandler m_handlerError;

        protected string RemoteAddress;
        /// <summary>
        /// Stays -1 until Connect records a port.
        /// </summary>
        protected int Port = -1;

        public virtual void Connect(string remoteAddress, int port)
        {
            RemoteAddress = remoteAddress;
            Port = port;
        }

        public virtual void Disconnect()
        {
        }

        public virtual bool IsConnected()
        {
            return false;
        }

        public virtual void Send(byte[] buffer, int offset, int length)
        {
        }

        protected virtual void Update()
        {
        }

        /// <summary>
        /// Client invokes these from its socket callbacks, so the handlers run off the main thread.
        /// </summary>
        protected virtual void OnConnected(string endpoint)
        {
            if (m_handlerConnected != null)
            {
                m_handlerConnected(endpoint);
            }
        }

        protected virtual void OnDisconnected(string endpoint)
        {
            if (m_handlerDisconnected != null)
            {
                m_handlerDisconnected(endpoint);
            }
        }

        protected virtual void OnReceived(byte[] buffer, int offset, int length)
        {
            if (m_handlerReceived != null)
            {
                m_handlerReceived(buffer, offset, length);
            }
        }

        protected virtual void OnError(string message, Exception e)
        {
            if (m_handlerError != null)
            {
                m_handlerError(message, e);
            }
        }
    }
}
