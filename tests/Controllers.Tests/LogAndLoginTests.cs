/*
 * Checks that Trace output becomes log entries and that UAC.Login works. A LogListener turns Trace
 * calls into entries in Global.DebugLog and raises WriteToLog. Logins are tried against the stub
 * AccountService on a free local port and against a port where nothing is served.
 */
using System.Diagnostics;
using DS4Control;
using HybridDSP.Net.HTTP;
using Stubs;
using Xunit;

namespace Controllers.Tests
{
    public class LogAndLoginTests : TestBase
    {
        [Fact]
        public void TraceOutputBecomesLogEntriesByLevel()
        {
            LogListener listener = new LogListener();
            // The listener and the handler are attached only for this test and detached in
            // finally, so other tests' Trace output adds no entries here.
            Trace.Listeners.Add(listener);
            LogEntry raised = null;
            System.EventHandler<WriteToLogEventArgs> handler = (s, e) => raised = e.LogData;
            Global.WriteToLog += handler;
            // The log's length is taken first, so only the four entries this test adds are
            // checked.
            int before = Global.DebugLog.Count;
            try
            {
                Trace.WriteLine("debug line");
                Trace.TraceInformation("info line");
                Trace.TraceWarning("warning line");
                Trace.TraceError("error line");
            }
            finally
            {
                Global.WriteToLog -= handler;
                Trace.Listeners.Remove(listener);
            }

            // The level follows the trace call: WriteLine gives 0, TraceInformation 1,
            // TraceWarning 2 and TraceError 3. WriteToLog carries the same entry object that went
            // into DebugLog.
            Assert.Equal(new[] { 0, 1, 2, 3 }, Global.DebugLog.GetRange(before, 4).ConvertAll(entry => entry.Level));
            Assert.Same(Global.DebugLog[before + 3], raised);
            Assert.Equal("error line", raised.Message);
            Assert.Contains("[Error] error line", raised.ToString());
        }

        [Fact]
        public void LoginAgainstTheAccountService()
        {
            int port = FreePort();
            HTTPServer server = new HTTPServer(new AccountService(), port);
            server.Start();
            // The stub service refuses an empty password with a message mentioning the password
            // and signs any other pair in as a Basic account.
            UAC.ServiceAddress = "http://127.0.0.1:" + port + "/ds4wCore.php";
            Global.ActiveUser = null;
            try
            {
                AuthenticationResponse refused = UAC.Login("player", "");
                Assert.False(refused.HasFlag(AuthenticationResponse.Success));
                Assert.Contains("password", UAC.ResponseMessage());
                // The refused login leaves ActiveUser null, and only the accepted one sets it.
                Assert.Null(Global.ActiveUser);

                AuthenticationResponse accepted = UAC.Login("player", "secret");
                Assert.True(accepted.HasFlag(AuthenticationResponse.Success));
                Assert.Equal("player", Global.ActiveUser.Name);
                Assert.Equal(AccountLevel.Basic, Global.ActiveUser.AccountLevel);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void LoginWithNoServiceSaysItCannotBeReached()
        {
            // FreePort releases its port straight away, so this address has no server, and Login
            // answers ServiceUnavailable along with a message.
            UAC.ServiceAddress = "http://127.0.0.1:" + FreePort() + "/ds4wCore.php";

            AuthenticationResponse result = UAC.Login("player", "secret");

            Assert.Equal(AuthenticationResponse.ServiceUnavailable, result);
            Assert.NotEmpty(UAC.ResponseMessage());
        }
    }
}
