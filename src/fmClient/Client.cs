/*
 * A TCP client built on the socket Begin/End calls, reporting events through the ClientBase
 * handlers. Connect stores the endpoint and starts an async connect. On success, ConnectCallback
 * reports the connection and starts a receive loop that passes every chunk to OnReceived and then
 * issues the next receive. These callbacks run on thread-pool threads, not on Unity's main thread.
 */
using System;
using System.Net.Sockets;

namespace fmClient
{
    internal class Client : ClientBase
    {
        protected Socket m_socket;
        protected byte[] m_bufferRecv;

        protected static readonly int BUFFER_SIZE = 8192;

        public override void Connect(string remoteAddress, int port)
        {
            if (IsConnected())
            {
                return;
            }

            base.Connect(remoteAddress, port);

            // A new 8 KB receive buffer and socket are made for each connect; every receive reuses
            // the same buffer, so a handler must copy the bytes before it returns.
            m_bufferRecv = new byte[BUFFER_SIZE];
            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_socket.BeginConnect(remoteAddress, port, ConnectCallback, m_socket);
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            Socket socket = (Socket)ar.AsyncState;

            try
            {
                // EndConnect throws if the connect failed, sending control to the catch.
                socket.EndConnect(ar);
                m_socket = socket;

                OnConnected(string.Format("{0}:{1}", RemoteAddress, Port));

                m_socket.BeginReceive(m_bufferRecv, 0, BUFFER_SIZE, SocketFlags.None, ReceiveCallback, null);
            }
            catch (Exception e)
            {
                // The failed socket is closed here, since the next Connect replaces it.
                socket.Close();
                OnError(null, e);
            }
        }

        public override void Disconnect()
        {
            if (!IsConnected())
            {
                return;
            }

            // Raised before the socket is closed, so handlers still see the client as connected.
            OnDisconnected(string.Format("{0}:{1}", RemoteAddress, Port));

            m_socket.Shutdown(SocketShutdown.Both);
            m_socket.Close();
            m_socket = null;
            m_bufferRecv = null;

            base.Disconnect();
        }

        public override bool IsConnected()
        {
            if (m_socket == null)
            {
                return false;
            }

            if (!m_socket.Connected)
            {
                return false;
            }

            return true;
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            if (!IsConnected())
            {
                return;
            }

            int received = 0;

            try
            {
                received = m_socket.EndReceive(ar);

                // A result of zero bytes means the remote side closed the connection.
                if (received <= 0)
                {
                    Disconnect();
                    return;
                }

                OnReceived(m_bufferRecv, 0, received);

                m_socket.BeginReceive(m_bufferRecv, 0, BUFFER_SIZE, SocketFlags.None, ReceiveCallback, null);
            }
            catch (Exception e)
            {
                OnError(null, e);
            }
        }

        public override void Send(byte[] buffer, int offset, int length)
        {
            if (!IsConnected())
            {
                // Thrown so callers see a send on a closed client; NetworkBehaviour catches it and
                // calls its OnError.
                throw new Exception();
            }

            m_socket.BeginSend(buffer, offset, length, SocketFlags.None, SendCallback, null);
        }

        private void SendCallback(IAsyncResult ar)
        {
            if (!IsConnected())
            {
                return;
            }

            int sent = 0;

            try
            {
                sent = m_socket.EndSend(ar);
                Logger.Log(string.Format("<color=yellow>SendCallback : {0} sent.</color>", sent));
            }
            catch (Exception e)
            {
                OnError(null, e);
            }
        }

        /// <summary>
        /// Drops every handler; NetworkBehaviour calls it on all three clients after a disconnect
        /// or error, and before each chat connect.
        /// </summary>
        public void Reset()
        {
            m_handlerConnected = null;
            m_handlerDisconnected = null;
            m_handlerError = null;
            m_handlerReceived = null;
        }
    }
}
