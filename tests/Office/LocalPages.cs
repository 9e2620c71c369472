/*
 * Serves fixed pages over HTTP for the office tests. The constructor binds port 0 so the system
 * picks a free port, builds Url from it and starts a background loop. That loop handles one
 * connection at a time: it reads the request line, skips the headers, writes one response and
 * closes. Dispose stops the listener, which ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests.Office
{
    /// <summary>A small web server on 127.0.0.1 that answers GET requests with fixed pages (path, body pairs) and 404 for any other path.</summary>
    internal sealed class LocalPages : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Paths at even indexes, each followed by its body.
        /// </summary>
        private readonly string[] pages;

        public LocalPages(params string[] pathsAndBodies)
        {
            pages = pathsAndBodies;
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            Task.Run(() => Serve());
        }

        public string Url { get; }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        // The second token of a line like "GET /update.xml HTTP/1.1" is the path.
                        string path = reader.ReadLine().Split(' ')[1];
                        // Headers are skipped up to the blank line that ends them.
                        while (reader.ReadLine().Length > 0)
                        {
                        }
                        int index = Array.IndexOf(pages, path);
                        // A path that matches at an odd index, which is a body text, still gets
                        // 200, but with an empty body.
                        byte[] body = Encoding.UTF8.GetBytes(index >= 0 && index % 2 == 0 ? pages[index + 1] : "");
                        byte[] head = Encoding.ASCII.GetBytes((index >= 0 ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") +
                            "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        public void Dispose()
        {
            // Stopping makes the blocked AcceptTcpClient throw, which ends Serve through its
            // catch.
            listener.Stop();
        }
    }
}
