/*
 * Tests the web remote by starting an HTTP server on a free local port for each test instance and
 * sending raw GET requests to it over TCP. The constructor starts the server and Dispose stops it
 * before the base cleanup runs. Each request goes through Get, which splits the raw reply into a
 * status code and a body. The tests cover pages, query values with HTML escaping, includes,
 * missing files, paths outside the docs folder, and .ds4w functions that change global state and
 * answer XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using DS4Control;
using DS4Library;
using HybridDSP.Net.HTTP;
using InputMapper;
using Xunit;

namespace Controllers.Tests
{
    /// <summary>
    /// The web remote over HTTP, served as the start serves it.
    /// </summary>
    public class WebRemoteTests : TestBase
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the port is chosen before the
        /// server is built on it.
        /// </summary>
        private readonly int port = FreePort();
        private readonly HTTPServer server;

        public WebRemoteTests()
        {
            server = new HTTPServer(new RequestHandlerFactory(), port);
            // The server must be running before any test calls Get.
            server.Start();
        }

        public override void Dispose()
        {
            // The server is stopped before the base cleanup runs, which keeps the listener from
            // outliving the test's shared state.
            server.Stop();
            base.Dispose();
        }

        /// <summary>
        /// Sends the path as it stands and returns the status code and the body.
        /// </summary>
        private Tuple<int, string> Get(string path)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            using (NetworkStream stream = client.GetStream())
            {
                // The path is written unencoded, so a value such as "/../outside.html" reaches the
                // server exactly as given.
                byte[] request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                stream.Write(request, 0, request.Length);
                // ReadToEnd blocks until the server closes the connection, so each reply has to
                // end with a close.
                string answer = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                int bodyStart = answer.IndexOf("\r\n\r\n");
                // The status comes from the second space-separated token: "HTTP/1.1 404 Not Found"
                // gives 404. The body starts after the first blank line, and the +4 skips the
                // CRLFCRLF.
                return Tuple.Create(int.Parse(answer.Split(' ')[1]), answer.Substring(bodyStart + 4));
            }
        }

        [Fact]
        public void RootAnswersTheIndexPage()
        {
            Tuple<int, string> answer = Get("/");

            Assert.Equal(200, answer.Item1);
            Assert.Contains("Settings.ds4w", answer.Item2);
        }

        [Fact]
        public void APageGetsItsQueryValuesAndIncludes()
        {
            Tuple<int, string> answer = Get("/test.html?name=Ann");

            Assert.Equal(200, answer.Item1);
            Assert.Contains("<p>Hello Ann</p>", answer.Item2);
            Assert.Contains("<p>included part</p>", answer.Item2);
            // %26, %20, %3C and %3E decode to "&", a space, "<" and ">", which must come back
            // HTML-escaped in the page.
            Assert.Contains("<p>Hello R&amp;D &lt;team&gt;</p>", Get("/test.html?name=R%26D%20%3Cteam%3E").Item2);
        }

        [Fact]
        public void AMissingFileAnswersNotFound()
        {
            Tuple<int, string> answer = Get("/missing.html");

            Assert.Equal(404, answer.Item1);
            Assert.Contains("not found!", answer.Item2);
        }

        [Fact]
        public void APathOutOfTheDocsFolderIsNotServed()
        {
            string outside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outside.html");
            File.WriteAllText(outside, "secret");
            try
            {
                // The ".." segment points at a file one level above the served folder, and that
                // file must not be returned.
                Tuple<int, string> answer = Get("/../outside.html");

                Assert.Equal(404, answer.Item1);
                Assert.DoesNotContain("secret", answer.Item2);
            }
            finally
            {
                File.Delete(outside);
            }
        }

        [Fact]
        public void SettingsFunctionSavesTheSettingAndAnswersTheSettings()
        {
            Tuple<int, string> answer = Get("/Settings.ds4w?setting=DefaultProfile&value=Remote");

            Assert.Equal("Remote", XElement.Parse(answer.Item2).Element("DefaultProfile").Value);
            // Overwriting the in-memory value and then reloading proves the remote call saved the
            // setting, not just changed memory.
            Global.setDefaultProfile("[Default]");
            Global.Load();
            Assert.Equal("Remote", Global.getDefaultProfile());
        }

        [Fact]
        public void StartStopEmptiesAndRefillsTheSlots()
        {
            DS4Devices.Connect(new DS4Device());
            Global.getControlRef().Start();

            // Stopping control should leave device slot 0 empty until Start fills it again.
            Get("/Settings.ds4w?setting=StartStop&value=Stop");
            Assert.Null(Global.getDeviceRef(0));

            Get("/Settings.ds4w?setting=StartStop&value=Start");
            Assert.NotNull(Global.getDeviceRef(0));
        }

        [Fact]
        public void ProfilesAndControllerStatusAnswerTheirXml()
        {
            new Profile().SaveProfileToXML("Remote Profile");
            DS4Devices.Connect(new DS4Device { Battery = 55 });
            Global.getControlRef().Start();

            XElement profiles = XElement.Parse(Get("/Profiles.ds4w").Item2);
            XElement status = XElement.Parse(Get("/ControllerStatus.ds4w").Item2);

            Assert.Contains("Remote Profile", profiles.Elements("Profile").Select(p => p.Value));
            Assert.Equal("55", status.Element("Controller").Element("Battery").Value);
        }

        [Fact]
        public void AnUnknownFunctionAnswersAnError()
        {
            // An unknown function name still answers parseable XML, with root "error" and a
            // message naming the function.
            XElement answer = XElement.Parse(Get("/Nothing.ds4w").Item2);

            Assert.Equal("error", answer.Name.LocalName);
            Assert.Contains("Nothing", answer.Value);
        }
    }
}
