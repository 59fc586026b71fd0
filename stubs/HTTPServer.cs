// Replacement for the HybridDSP.Net.HTTP library, which can't be had here: a small HTTP/1.1
// server for GET requests, written from the calls that src/WebServer.cs and the start make.
// .NET's TcpListener does the socket work; each connection carries one request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HybridDSP.Net.HTTP
{
    public interface IHTTPRequestHandler
    {
        void HandleRequest(HTTPServerRequest request, HTTPServerResponse response);
    }

    public interface IHTTPRequestHandlerFactory
    {
        IHTTPRequestHandler CreateRequestHandler(HTTPServerRequest request);
    }

    public class HTTPServerRequest
    {
        /// <summary>
        /// The path and query as the client sent them, e.g. "/index.html?x=1".
        /// </summary>
        public string URI { get; private set; }

        internal HTTPServerRequest(string uri)
        {
            URI = uri;
        }
    }

    public class HTTPServerResponse
    {
        public enum HTTPStatus
        {
            OK = 200,
            BAD_REQUEST = 400,
            NOT_FOUND = 404,
            INTERNAL_SERVER_ERROR = 500
        }

        public HTTPStatus StatusAndReason { get; set; } = HTTPStatus.OK;

        private readonly Stream stream;
        internal bool Sent { get; private set; }

        internal HTTPServerResponse(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Sends the status line, the headers and the body, then ends the response.
        /// </summary>
        public void SendBuffer(byte[] buffer, string contentType)
        {
            string reason = StatusAndReason.ToString().Replace('_', ' ');
            string head = "HTTP/1.1 " + (int)StatusAndReason + " " + reason + "\r\n"
                + "Content-Type: " + contentType + "\r\n"
                + "Content-Length: " + buffer.Length + "\r\n"
                + "Connection: close\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(buffer, 0, buffer.Length);
            stream.Flush();
            Sent = true;
        }
    }

    public class HTTPServer
    {
        private readonly IHTTPRequestHandlerFactory factory;
        private readonly int port;
        private TcpListener listener;

        public HTTPServer(IHTTPRequestHandlerFactory factory, int port)
        {
            this.factory = factory;
            this.port = port;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (listener != null)
                listener.Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return; // Stop() closed the listener
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var response = new HTTPServerResponse(stream);
                try
                {
                    string[] requestLine = ReadHead(stream);
                    if (requestLine == null)
                        return;
                    if (requestLine.Length != 3 || requestLine[0] != "GET")
                    {
                        response.StatusAndReason = HTTPServerResponse.HTTPStatus.BAD_REQUEST;
                        response.SendBuffer(new byte[0], "text/plain");
                        return;
                    }
                    var request = new HTTPServerRequest(requestLine[1]);
                    factory.CreateRequestHandler(request).HandleRequest(request, response);
                    if (!response.Sent)
                        response.SendBuffer(new byte[0], "text/plain");
                }
                catch (Exception)
                {
                    if (!response.Sent)
                    {
                        try
                        {
                            response.StatusAndReason = HTTPServerResponse.HTTPStatus.INTERNAL_SERVER_ERROR;
                            response.SendBuffer(new byte[0], "text/plain");
                        }
                        catch (IOException) { }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the request line and the headers up to the blank line, and returns the request
        /// line's parts, or null when the client closed first.
        /// </summary>
        private static string[] ReadHead(Stream stream)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                if (b == '\n')
                {
                    string text = line.ToString().TrimEnd('\r');
                    if (text.Length == 0)
                        break;
                    lines.Add(text);
                    line.Clear();
                }
                else
                    line.Append((char)b);
            }
            if (lines.Count == 0)
                return null;
            return lines[0].Split(' ');
        }
    }
}
