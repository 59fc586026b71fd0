using System.Diagnostics;
using HybridDSP.Net.HTTP;

namespace InputMapper
{
    /// <summary>
    /// Hands each request of the web remote a FileHandler.
    /// </summary>
    public class RequestHandlerFactory : IHTTPRequestHandlerFactory
    {
        public delegate void WriteLogDelegate(string text);

        public IHTTPRequestHandler CreateRequestHandler(HTTPServerRequest request)
        {
            return new FileHandler(text => Trace.WriteLine(text));
        }
    }
}
