/*
 * A client for one local named pipe. Start launches a background thread that keeps trying to
 * connect, then reads messages and raises ServerMessage for each one. The reader thread,
 * PushMessage and Stop share the connection and a stopped flag, and close() changes both under a
 * lock, so whichever path shuts down first wins. Only that path raises Disconnected or Error.
 * Later paths do nothing.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace IxneVia.BL.Communication
{
    /// <summary>
    /// Connects to a named pipe on this machine and reads its messages on a background thread.
    /// After Stop no event is raised.
    /// </summary>
    public class NamedPipeClient : INamedPipe
    {
        /// <summary>
        /// Timeout for each connect attempt. It also limits how long Stop can go unnoticed while
        /// the thread is still waiting for the server.
        /// </summary>
        private const int k_ConnectAttemptMS = 500;

        private readonly string m_PipeName;
        /// <summary>
        /// Guards the switch of m_Stopped to true together with publishing or clearing
        /// m_Connection.
        /// </summary>
        private readonly object m_SyncObject = new object();
        /// <summary>
        /// Null before the connection is made and again after close, which is what makes
        /// PushMessage drop messages.
        /// </summary>
        private NamedPipeConnection m_Connection;
        /// <summary>
        /// Volatile because the reader loop and Start read and write it without taking the lock.
        /// </summary>
        private volatile bool m_Stopped;

        public event Action<NamedPipeConnection> Disconnected;
        public event Action<Exception> Error;
        public event Action<NamedPipeConnection, object> ServerMessage;

        public NamedPipeClient(string pipeName)
        {
            m_PipeName = pipeName;
        }

        /// <summary>
        /// Returns at once; the connection is made on the reading thread, retried until the server
        /// is there or Stop is called.
        /// </summary>
        public void Start()
        {
            // Clearing the flag lets Start run again after Stop. Each call starts a new reader
            // thread.
            m_Stopped = false;
            Thread reader = new Thread(run);
            // A background thread, so a client that is still waiting or reading does not keep the
            // process alive.
            reader.IsBackground = true;
            reader.Name = "NamedPipeClient " + m_PipeName;
            reader.Start();
        }

        public void Stop()
        {
            close();
        }

        /// <summary>
        /// Not connected: the message is dropped. A failed write means the link is lost and raises
        /// Error.
        /// </summary>
        public void PushMessage(object message)
        {
            // A local copy, so a concurrent close that clears the field cannot cause a null
            // dereference between the check and the write.
            NamedPipeConnection connection = m_Connection;
            if (connection == null)
            {
                return;
            }

            try
            {
                connection.PushMessage(message);
            }
            catch (IOException e)
            {
                fail(e);
            }
            catch (ObjectDisposedException e)
            {
                fail(e);
            }
        }

        protected virtual void OnReceiveMessage(NamedPipeConnection connection, object message)
        {
            Action<NamedPipeConnection, object> handler = ServerMessage;
            if (handler != null)
            {
                handler(connection, message);
            }
        }

        private void run()
        {
            // Server "." is the local machine. The stream is both read and written on this one
            // connection.
            NamedPipeClientStream stream = new NamedPipeClientStream(".", m_PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            NamedPipeConnection connection;
            try
            {
                while (true)
                {
                    // Checked between attempts, so Stop ends the retry loop within about one 500
                    // ms timeout.
                    if (m_Stopped)
                    {
                        stream.Dispose();
                        return;
                    }

                    try
                    {
                        // A timeout throws TimeoutException and the loop tries again, while any
                        // other failure goes to the outer catch and is reported as an error.
                        stream.Connect(k_ConnectAttemptMS);
                        break;
                    }
                    catch (TimeoutException)
                    {
                    }
                }

                // Checking the flag under the lock closes a gap: without it, a Stop that ran
                // during the connect would miss this connection, and the connection would be
                // published and never closed.
                lock (m_SyncObject)
                {
                    if (m_Stopped)
                    {
                        stream.Dispose();
                        return;
                    }
                    connection = new NamedPipeConnection(stream);
                    m_Connection = connection;
                }
            }
            catch (Exception e)
            {
                stream.Dispose();
                fail(e);
                return;
            }

            try
            {
                while (true)
                {
                    object message = connection.ReadMessage();
                    // A message that arrives after Stop is thrown away, not delivered.
                    if (m_Stopped)
                    {
                        return;
                    }
                    OnReceiveMessage(connection, message);
                }
            }
            catch (EndOfStreamException)
            {
                // End of stream means the server went away. Disconnected fires only if this thread
                // performed the close, so after Stop no event is raised.
                if (close())
                {
                    Action<NamedPipeConnection> handler = Disconnected;
                    if (handler != null)
                    {
                        handler(connection);
                    }
                }
            }
            catch (Exception e)
            {
                // Other read failures, including those caused by a concurrent close, go through
                // fail, which raises Error only if the link was still open.
                fail(e);
            }
        }

        private void fail(Exception e)
        {
            // When close returns false the link was already shut down by another path, so the
            // exception is dropped silently.
            if (close())
            {
                Action<Exception> handler = Error;
                if (handler != null)
                {
                    handler(e);
                }
            }
        }

        /// <summary>
        /// Closes the link once; true for the caller that did it, so one failure raises one event.
        /// </summary>
        private bool close()
        {
            NamedPipeConnection connection;
            lock (m_SyncObject)
            {
                // A second close, from any thread, returns here and does nothing.
                if (m_Stopped)
                {
                    return false;
                }
                m_Stopped = true;
                connection = m_Connection;
                m_Connection = null;
            }

            if (connection != null)
            {
                // The connection is closed outside the lock, so a blocked reader or writer cannot
                // hold up other threads waiting on the lock.
                connection.Close();
            }
            return true;
        }
    }
}
