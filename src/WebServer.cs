/*
 * Serves files from an http_docs folder next to the running assembly and answers a few named XML
 * function calls over HTTP. HandleRequest turns the request URI into a relative path and builds a
 * RequestUri, which resolves it inside the docs folder, parses the query string and picks a MIME
 * type and a response type from the extension. Images are copied out byte for byte, while text
 * files have $[key] placeholders filled from the query and Include comments expanded recursively.
 * Names ending in .ds4w are not read from disk; their file name selects a function on Global whose
 * XML result is sent back.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Web;
using DS4Control;
using System.Xml;
using HybridDSP.Net.HTTP;
using System.Reflection;

namespace InputMapper
{
    /// <summary>
    /// Parsed form of one relative request path: its query pairs, the resolved file under
    /// http_docs, and how it should be served.
    /// </summary>
    public class RequestUri
    {
        public string Request { get; set; }
        public string LocalPath { get; set; }
        public string Extension { get; set; }
        public string QueryString { get; set; }
        /// <summary>
        /// Starts as an empty collection, so lookups still work and return null when the request
        /// had no query string.
        /// </summary>
        public NameValueCollection QueryPairs = new NameValueCollection();
        public string MimeType { get; set; }
        public ResponseType ResponseType { get; set; }

        public RequestUri(string _request)
        {
            // CodeBase is a file URI; UriBuilder gives its escaped path and UnescapeDataString
            // turns sequences such as %20 back into spaces.
            var codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);

            this.Request = _request;

            if (_request.Contains("?"))
            {
                // Only the text between the first '?' and any second '?' is kept as the query.
                QueryString = _request.Split('?')[1];

                if (!String.IsNullOrEmpty(QueryString))
                    QueryPairs = HttpUtility.ParseQueryString(QueryString);
            }
            // The trailing backslash makes the Uri treat docsPath as a folder, so a relative
            // reference is added below it instead of replacing its last segment.
            string docsPath = Path.Combine(Path.GetDirectoryName(path), @"http_docs\");
            // Resolving against the base URI collapses "." and ".." segments; for example
            // "a/../b.css" becomes http_docs\b.css.
            LocalPath = new Uri(new Uri(docsPath), _request.Split('?')[0]).LocalPath;
            // A path that resolves outside http_docs is replaced by the folder itself. That has no
            // extension and is not a file, so it ends as a text request that gets a 404.
            if (!IsUnderFolder(LocalPath, docsPath))
                LocalPath = docsPath;
            Extension = Path.GetExtension(LocalPath);

            // Matching is case-sensitive, so ".HTML" falls to the default "application/unknown".
            switch (Extension)
            {
                case ".html":
                case @".htm":
                    MimeType = @"text/html";
                    break;
                case @".css":
                    MimeType = @"text/css";
                    break;
                case @".js":
                case @".javascript":
                    MimeType = @"application/javascript";
                    break;
                case ".jpeg":
                case ".jpg":
                    MimeType = @"image/jpeg";
                    break;
                case ".png":
                    MimeType = @"image/png";
                    break;
                case ".ds4w":
                case ".xml":
                    MimeType = @"application/xml";
                    break;
                default:
                    MimeType = "application/unknown";
                    break;
            }

            // .ds4w names are dispatched to code. Image extensions are sent as raw bytes, and
            // everything else, including unknown types, goes through text processing.
            switch (Extension)
            {
                case ".ds4w":
                    ResponseType = ResponseType.function;
                    break;

                case ".jpeg":
                case ".jpg":
                case ".png":
                    ResponseType = ResponseType.stream;
                    break;

                default:
                    ResponseType = ResponseType.text;
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the full path of filePath starts with the full folder path,
        /// compared ignoring case. Any exception from GetFullPath, such as on invalid characters,
        /// counts as outside.
        /// </summary>
        private static bool IsUnderFolder(string filePath, string folder)
        {
            try
            {
                string fullFolder = Path.GetFullPath(folder);
                // The separator is appended so that a folder named "http_docs" does not match a
                // sibling such as "http_docs2\x".
                if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    fullFolder += Path.DirectorySeparatorChar;
                return Path.GetFullPath(filePath).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Handles each HTTP request for the web UI by sending a static file, a 404 page or the XML
    /// result of a named function.
    /// </summary>
    class FileHandler : IHTTPRequestHandler
    {
        RequestHandlerFactory.WriteLogDelegate _writeLogDelegate;

        public FileHandler(RequestHandlerFactory.WriteLogDelegate d)
        {
            _writeLogDelegate = d;
        }

        /// <summary>
        /// Returns an empty stream if the file is missing, as can happen for an included file. The
        /// returned MemoryStream is already disposed, but ToArray still works on a closed
        /// MemoryStream, and that is how callers use it.
        /// </summary>
        MemoryStream openText(RequestUri _requestURI)
        {
            if (File.Exists(_requestURI.LocalPath) == true)
            {
                using (var outStream = new MemoryStream())
                {
                    using (var fileStream = File.Open(_requestURI.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var sr = new StreamReader( fileStream ) )
                    {
                        string output = sr.ReadToEnd();
                        // Each $[key] is replaced with the HTML-encoded value of that key from
                        // this request's query string.
                        output = Regex.Replace(output, @"\$\[(.*?)\]", match => HttpUtility.HtmlEncode(_requestURI.QueryPairs[match.Groups[1].Value]));
                        // Each <!--Include:path--> is replaced by the processed text of that path.
                        // The path is parsed as a new RequestUri, so it is confined to http_docs
                        // and fills its placeholders from its own query string, not from the outer
                        // request.
                        output = Regex.Replace(output, @"<!--Include:(.*?)-->", match => Encoding.UTF8.GetString(openText(new RequestUri(match.Groups[1].Value)).ToArray()));
                        byte[] byteArray = Encoding.UTF8.GetBytes(output);
                        outStream.Write(byteArray, 0, byteArray.Length);
                    }

                    return outStream;
                }
            }
            else
            {
                return new MemoryStream();
            }
        }

        /// <summary>
        /// Has no existence check of its own; HandleRequest only calls it after File.Exists has
        /// passed.
        /// </summary>
        MemoryStream openStream(RequestUri _requestURI)
        {
            using (var outStream = new MemoryStream())
            {
                using (var fileStream = File.Open(_requestURI.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fileStream.CopyTo(outStream);
                }
                return outStream;
            }
        }

        public void HandleRequest(HTTPServerRequest request, HTTPServerResponse response)
        {
            if (String.IsNullOrEmpty(request.URI))
            {
                return;
            }

            string localPath = request.URI;
            // A folder request gets its index page, so "/" becomes "index.html" and "/docs/"
            // becomes "docs/index.html".
            if (localPath.EndsWith("/"))
                localPath = localPath + @"index.html";
            // The leading slash is removed so the path resolves relative to http_docs rather than
            // as a rooted path.
            localPath = localPath.TrimStart('/');

            var _requestURI = new RequestUri(localPath);

            // Function requests are answered even though no file backs them; every other request
            // needs an existing file.
            if (File.Exists(_requestURI.LocalPath) == false && _requestURI.ResponseType != ResponseType.function)
            {
                Trace.TraceError("404:" + _requestURI.Request);

                response.StatusAndReason = HTTPServerResponse.HTTPStatus.NOT_FOUND;
                using (var outStream = new MemoryStream())
                using (TextWriter writer = new StreamWriter(outStream))
                {
                    writer.WriteLine("<html>");
                    writer.WriteLine("<header><title>Error</title></header>");
                    writer.WriteLine("<body><p>");
                    writer.WriteLine(_requestURI.LocalPath + " not found!");
                    writer.WriteLine("</p></body>");
                    writer.WriteLine("</html>");
                    // StreamWriter buffers its output, so it must be flushed before ToArray or the
                    // body would be empty.
                    writer.Flush();
                    response.SendBuffer(outStream.ToArray(), "text/html");
                }
            }
            else
            {
                Trace.WriteLine("200:" + _requestURI.Request);
                if (_requestURI.ResponseType == ResponseType.stream)
                {
                    response.SendBuffer(openStream(_requestURI).ToArray(), _requestURI.MimeType);
                }
                else if (_requestURI.ResponseType == ResponseType.text)
                {
                    response.SendBuffer(openText(_requestURI).ToArray(), _requestURI.MimeType);
                }
                else if (_requestURI.ResponseType == ResponseType.function)
                {
                    string outString = "";
                    // Only the file name chooses the function:
                    // "x/Settings.ds4w?setting=StartMinimized&value=true" runs the Settings
                    // branch, whatever the folder part is.
                    if (Path.GetFileNameWithoutExtension(_requestURI.LocalPath) == @"ControllerStatus")
                    {
                        outString = Global.GetControllerInfoXML();
                    }
                    else if (Path.GetFileNameWithoutExtension(_requestURI.LocalPath) == @"Profiles")
                    {
                        outString = Global.GetProfilesXML();
                    }
                    else if (Path.GetFileNameWithoutExtension(_requestURI.LocalPath) == @"CurrentGame")
                    {
                        // With no active game, outString stays empty and an empty XML body is
                        // sent.
                        if (Global.ActiveGame != null)
                        {
                            XmlDocument tgdb = new XmlDocument();
                            // The DTD is skipped and no external resources are resolved while the
                            // remote game XML is loaded.
                            tgdb.XmlResolver = null;
                            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
                            using (XmlReader reader = XmlReader.Create("http://thegamesdb.net/api/GetGame.php?id=" + Global.ActiveGame.ID, readerSettings))
                            {
                                tgdb.Load(reader);
                            }
                            outString = tgdb.InnerXml;
                        }
                    }
                    else if (Path.GetFileNameWithoutExtension(_requestURI.LocalPath) == @"Settings")
                    {
                        // Both keys must be present and non-empty; otherwise nothing changes and
                        // only the current settings are returned.
                        if (!String.IsNullOrEmpty(_requestURI.QueryPairs[@"setting"]) && !String.IsNullOrEmpty(_requestURI.QueryPairs[@"value"]))
                        {
                            if (_requestURI.QueryPairs[@"setting"]==@"StartStop")
                            {
                                if (_requestURI.QueryPairs[@"value"] == @"Stop")
                                    Global.getControlRef().Stop();
                                else
                                    Global.getControlRef().Start();
                            }

                            if (_requestURI.QueryPairs[@"setting"]==@"StartWithWindows")
                            {
                                // Boolean.Parse accepts "true" or "false" in any case and throws
                                // on anything else, before Save is reached.
                                Global.StartWithWindows = Boolean.Parse(_requestURI.QueryPairs[@"value"]);
                            }

                            if (_requestURI.QueryPairs[@"setting"]==@"StartMinimized")
                            {
                                Global.setStartMinimized(Boolean.Parse(_requestURI.QueryPairs[@"value"]));
                            }
                            
                            if (_requestURI.QueryPairs[@"setting"]==@"HideDS4Controller")
                            {
                                // The setting is changed before the Stop and Start calls, so the
                                // restarted control reads the new value.
                                Global.setUseExclusiveMode(Boolean.Parse(_requestURI.QueryPairs[@"value"]));
                                Global.getControlRef().Stop();
                                Global.getControlRef().Start();
                            }
                            
                            if (_requestURI.QueryPairs[@"setting"]==@"CheckForUpdates")
                            {
                                Global.setCheckForUpdates(Boolean.Parse(_requestURI.QueryPairs[@"value"]));
                            }
                            
                            if (_requestURI.QueryPairs[@"setting"]==@"DefaultProfile")
                            {
                                Global.setDefaultProfile(_requestURI.QueryPairs[@"value"]);
                            }

                            // Runs for every non-empty setting/value pair, even one whose name
                            // matches no branch above.
                            Global.Save();
                            Global.ControllerStatusChanged(this);
                        }

                        outString = Global.GetSettingsXML();
                    }
                    else
                    {
                        // An unknown function name still gets an XML reply, here an error element,
                        // and is logged as a 500 trace.
                        outString = "<error>Function " + Path.GetFileNameWithoutExtension(_requestURI.LocalPath) + " does not exist</error>";
                        Trace.TraceError("500:Function " + Path.GetFileNameWithoutExtension(_requestURI.LocalPath) + " does not exist");
                    }

                    response.SendBuffer(Encoding.UTF8.GetBytes(outString), "application/xml");
                }
            }
        }
    }
}
