// Stand-in for the account (sign-in) service of the project's site (ds4wCore.php with
// function=Login). Served over HTTP with the HybridDSP replacement, it refuses an empty user
// name or password with a message and signs any other pair in as a Basic (unpaid) account.
using System.Security;
using System.Text;
using System.Web;
using HybridDSP.Net.HTTP;

namespace Stubs
{
    public class AccountService : IHTTPRequestHandlerFactory, IHTTPRequestHandler
    {
        public IHTTPRequestHandler CreateRequestHandler(HTTPServerRequest request)
        {
            return this;
        }

        public void HandleRequest(HTTPServerRequest request, HTTPServerResponse response)
        {
            int query = request.URI.IndexOf('?');
            var pairs = HttpUtility.ParseQueryString(query < 0 ? "" : request.URI.Substring(query + 1));
            string answer;
            if (pairs["function"] != "Login")
                answer = "<Login><Response>InvalidCredentials</Response><Message>Unknown function</Message></Login>";
            else if (string.IsNullOrEmpty(pairs["username"]) || string.IsNullOrEmpty(pairs["password"]))
                answer = "<Login><Response>InvalidCredentials</Response><Message>Please enter a user name and a password.</Message></Login>";
            else
                answer = "<Login><Response>Success</Response><Message>Welcome " + SecurityElement.Escape(pairs["username"])
                    + "</Message><User><Name>" + SecurityElement.Escape(pairs["username"]) + "</Name><AccountLevel>Basic</AccountLevel></User></Login>";
            response.SendBuffer(Encoding.UTF8.GetBytes(answer), "application/xml");
        }
    }
}
