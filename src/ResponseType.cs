/*
 * Declares an enum listing three response kinds: text, stream and function.
 */
using System.Web;
using System.Windows;
using Microsoft.Win32;

namespace InputMapper
{
    public enum ResponseType { text, stream, function };
}
