/*
 * Gives tests a mail server: a listener on a free loopback port, a background thread that serves
 * one connection at a time, and a list of message bodies that WaitFor polls under a shared lock.
 * Each command gets a 250 reply, DATA collects lines up to a lone dot, and QUIT ends the
 * connection. Dispose stops the listener, which ends the serving thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DSMon.Tests
{
    /// <summary>
    /// An SMTP server on the loopback address that answers just enough for SmtpClient and keeps
    /// what each message sends after DATA.
    /// </summary>
    sealed class SmtpSink : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back through Port.
        /// </summary>
        private readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<string> _Messages = new List<string>();

        public SmtpSink()
        {
            _Listener.Start();
            // A background thread does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_Listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// The messages received once there are count of them, or when the timeout ends.
        /// </summary>
        public string[] WaitFor(int count, TimeSpan timeout)
        {
            // Polls every 100 ms and returns early once count messages are in, otherwise whatever
            // arrived by the deadline, so callers check the length themselves.
            DateTime end = DateTime.Now + timeout;
            while (true)
            {
                lock (_Messages)
                {
                    if (_Messages.Count >= count || DateTime.Now > end)
                        return _Messages.ToArray();
                }
                Thread.Sleep(100);
            }
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    // Throws once Dispose stops the listener, which ends the thread.
                    client = _Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                // A failure on one connection is ignored, and the next one is accepted.
                try
                {
                    using (client)
                    {
                        StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                        StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                        writer.WriteLine("220 localhost");
                        string line;
                        while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
                        {
                            if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                            {
                                writer.WriteLine("354 Send the message");
                                StringBuilder message = new StringBuilder();
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    message.AppendLine(line);
                                lock (_Messages)
                                    _Messages.Add(message.ToString());
                            }
                            // Every command, including the end of a message body, gets the same
                            // 250 reply.
                            writer.WriteLine("250 OK");
                        }
                        writer.WriteLine("221 Bye");
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            _Listener.Stop();
        }
    }
}
