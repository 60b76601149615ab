/*
 * A minimal SMTP server on loopback. The constructor makes a self-signed certificate valid for
 * about an hour, starts listening and launches an accept loop that is never awaited. Each
 * connection is served on its own task, reading commands line by line. STARTTLS swaps the stream
 * for TLS, and MAIL, RCPT and DATA are recorded into Messages. Dispose stops the listener, which
 * ends the accept loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Tests.Logging
{
    /// <summary>
    /// One message as the SMTP server received it.
    /// </summary>
    public record SmtpMessage(string From, string To, string Data);

    /// <summary>
    /// An SMTP server on 127.0.0.1 for the e-mail logger's test. It offers STARTTLS with a
    /// throw-away certificate and keeps every message it is given.
    /// </summary>
    public sealed class SmtpListener : IDisposable
    {
        private readonly TcpListener listener;

        public X509Certificate2 Certificate { get; }
        public ConcurrentQueue<SmtpMessage> Messages { get; } = new ConcurrentQueue<SmtpMessage>();

        public SmtpListener(int port)
        {
            using var key = RSA.Create(2048);
            // Valid from one minute ago to one hour ahead, which covers small clock differences
            // and the length of the test.
            Certificate = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddMinutes(-1), DateTimeOffset.Now.AddHours(1));
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
        }

        private async Task Accept()
        {
            try
            {
                while (true)
                {
                    // After Stop, this await throws; the empty catch then ends the loop.
                    var client = await listener.AcceptTcpClientAsync();
                    // Each client runs on its own task, so a slow session does not hold up the
                    // next accept.
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (Exception) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                Stream stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                // SMTP replies end in CRLF. AutoFlush sends every reply at once, since the client
                // waits for it before its next command.
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 127.0.0.1 ready");
                string from = null, to = null, line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The verb is the first token before a space or a colon, so "MAIL FROM:<...>"
                    // matches MAIL whatever its case.
                    switch (line.Split(' ', ':')[0].ToUpperInvariant())
                    {
                        case "EHLO":
                            // Before TLS, STARTTLS is announced as the last line of a multi-line
                            // reply; after TLS only the host is sent, so the client does not start
                            // TLS again.
                            writer.Write(stream is SslStream ? "250 127.0.0.1\r\n" : "250-127.0.0.1\r\n250 STARTTLS\r\n");
                            break;
                        case "STARTTLS":
                            writer.WriteLine("220 go ahead");
                            // The go-ahead is sent in plain text before the handshake. The reader
                            // and writer are then rebuilt, because the old ones would keep reading
                            // and writing the unencrypted stream.
                            var tls = new SslStream(stream);
                            tls.AuthenticateAsServer(Certificate);
                            stream = tls;
                            reader = new StreamReader(stream, Encoding.ASCII);
                            writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                            break;
                        case "MAIL":
                            // The whole command line is kept, which is why the test compares From
                            // against the full "MAIL FROM:<...>" text.
                            from = line;
                            writer.WriteLine("250 OK");
                            break;
                        case "RCPT":
                            to = line;
                            writer.WriteLine("250 OK");
                            break;
                        case "DATA":
                            writer.WriteLine("354 end with .");
                            var data = new StringBuilder();
                            // Lines are collected up to a lone "."; each is stored as received and
                            // followed by a newline from AppendLine.
                            while ((line = reader.ReadLine()) != null && line != ".")
                                data.AppendLine(line);
                            // From and To are the last MAIL and RCPT lines seen, so a second RCPT
                            // would replace the first.
                            Messages.Enqueue(new SmtpMessage(from, to, data.ToString()));
                            writer.WriteLine("250 OK");
                            break;
                        case "QUIT":
                            writer.WriteLine("221 bye");
                            // Returning ends the session; the using block disposes the client.
                            return;
                        default:
                            // Every other command, such as EHLO's HELO form or RSET, simply gets
                            // 250.
                            writer.WriteLine("250 OK");
                            break;
                    }
                }
            }
        }

        public void Dispose() => listener.Stop();
    }
}
