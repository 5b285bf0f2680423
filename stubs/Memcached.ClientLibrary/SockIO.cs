// Part of the replacement memcached client (see MemcachedClient): one TCP connection to a server.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Memcached.ClientLibrary
{
    /// <summary>
    /// A connection to one memcached server, read and written in its text protocol.
    /// </summary>
    internal class SockIO : IDisposable
    {
        private readonly TcpClient _client;
        private readonly Stream _stream;

        public SockIO(string server, int connectTimeout, int timeout, bool nagle)
        {
            Server = server;
            int colon = server.LastIndexOf(':');
            _client = new TcpClient();
            IAsyncResult connecting = _client.BeginConnect(server.Substring(0, colon), int.Parse(server.Substring(colon + 1)), null, null);
            if (!connecting.AsyncWaitHandle.WaitOne(connectTimeout))
            {
                _client.Close();
                throw new IOException("connecting to " + server + " timed out");
            }
            _client.EndConnect(connecting);
            _client.NoDelay = !nagle;
            _client.ReceiveTimeout = timeout;
            _client.SendTimeout = timeout;
            _stream = new BufferedStream(_client.GetStream());
        }

        public string Server { get; private set; }

        /// <summary>
        /// Sends a command line, then the data block when there is one, each ended by CRLF.
        /// </summary>
        public void Send(string line, byte[] data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\r\n");
            _stream.Write(bytes, 0, bytes.Length);
            if (data != null)
            {
                _stream.Write(data, 0, data.Length);
                _stream.Write(new byte[] { 13, 10 }, 0, 2);
            }
            _stream.Flush();
        }

        public string ReadLine()
        {
            var line = new MemoryStream();
            int b;
            while ((b = _stream.ReadByte()) != '\n')
            {
                if (b < 0)
                    throw new IOException("connection to " + Server + " closed");
                if (b != '\r')
                    line.WriteByte((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray());
        }

        /// <summary>
        /// Reads a data block of the given length and the CRLF after it.
        /// </summary>
        public byte[] ReadBlock(int length)
        {
            byte[] data = new byte[length + 2];
            int read = 0;
            while (read < data.Length)
            {
                int n = _stream.Read(data, read, data.Length - read);
                if (n <= 0)
                    throw new IOException("connection to " + Server + " closed");
                read += n;
            }
            Array.Resize(ref data, length);
            return data;
        }

        public void Dispose()
        {
            _client.Close();
        }
    }
}
