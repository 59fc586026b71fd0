/*
 * Sends the user name and password to the account service as query parameters and reads the XML
 * answer. On success it records the user in Global.ActiveUser. The message from the last answer,
 * or from the connection failure, is kept for ResponseMessage.
 */
using System;
using System.Net;
using System.Xml;

namespace DS4Control
{
    /// <summary>
    /// Flags lets one answer combine values. Login checks for Success with HasFlag.
    /// </summary>
    [Flags]
    public enum AuthenticationResponse { None = 0, Success = 1, InvalidCredentials = 2, ServiceUnavailable = 4 }

    public enum AccountLevel { Basic, Premium }

    public class User
    {
        public string Name;
        public AccountLevel AccountLevel;
    }

    /// <summary>
    /// Signs in to the account service of the project's site.
    /// </summary>
    public static class UAC
    {
        public static string ServiceAddress = "http://controller-tool.example/ds4wCore.php";
        private static string responseMessage = "";

        public static string ResponseMessage()
        {
            return responseMessage;
        }

        public static AuthenticationResponse Login(string user, string password)
        {
            XmlDocument answer = new XmlDocument();
            try
            {
                // Both values are escaped so that characters such as & or = do not break the
                // query.
                answer.Load(ServiceAddress + "?function=Login&username=" + Uri.EscapeDataString(user) + "&password=" + Uri.EscapeDataString(password));
            }
            catch (WebException e)
            {
                // Only WebException is caught. An answer that is not valid XML still throws to the
                // caller.
                responseMessage = "The account service can't be reached: " + e.Message;
                return AuthenticationResponse.ServiceUnavailable;
            }

            AuthenticationResponse result;
            // A missing or unknown Response gives None. TryParse also accepts numbers, so "1"
            // parses as Success.
            if (!Enum.TryParse(XMLHelper.GetXMLValue(answer, "/Login/Response", ""), out result))
                result = AuthenticationResponse.None;
            responseMessage = XMLHelper.GetXMLValue(answer, "/Login/Message", "");

            if (result.HasFlag(AuthenticationResponse.Success))
            {
                AccountLevel level;
                // If TryParse fails, level is set to its default, Basic.
                Enum.TryParse(XMLHelper.GetXMLValue(answer, "/Login/User/AccountLevel", "Basic"), out level);
                // When the answer has no name, the user name that was typed is used.
                Global.ActiveUser = new User { Name = XMLHelper.GetXMLValue(answer, "/Login/User/Name", user), AccountLevel = level };
            }
            return result;
        }
    }
}
