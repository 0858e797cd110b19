using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;

namespace IxneVia.BL.Communication
{
    /// <summary>
    /// One end of a connected pipe, server or client. Each message is a serialized object preceded
    /// by its length (4 bytes, little endian); byte mode is used since message mode is Windows-only.
    /// </summary>
    public class NamedPipeConnection
    {
        private readonly PipeStream m_Stream;
        private readonly object m_WriteLock = new object();

        public NamedPipeConnection(PipeStream stream)
        {
            m_Stream = stream;
        }

        public void PushMessage(object message)
        {
            byte[] payload;
            using (MemoryStream buffer = new MemoryStream())
            {
                new BinaryFormatter().Serialize(buffer, message);
                payload = buffer.ToArray();
            }

            lock (m_WriteLock)
            {
                m_Stream.Write(BitConverter.GetBytes(payload.Length), 0, 4);
                m_Stream.Write(payload, 0, payload.Length);
                m_Stream.Flush();
            }
        }

        /// <summary>
        /// Blocks until a whole message has arrived; throws EndOfStreamException once the other end
        /// has closed.
        /// </summary>
        public object ReadMessage()
        {
            int length = BitConverter.ToInt32(readExactly(4), 0);
            using (MemoryStream buffer = new MemoryStream(readExactly(length)))
            {
                return new BinaryFormatter().Deserialize(buffer);
            }
        }

        public void Close()
        {
            m_Stream.Dispose();
        }

        private byte[] readExactly(int count)
        {
            byte[] data = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = m_Stream.Read(data, offset, count - offset);
                if (read == 0)
                {
                    throw new EndOfStreamException("The other end of the pipe closed.");
                }
                offset += read;
            }
            return data;
        }
    }
}
