/*
 * Declares an empty class with no members in the InputMapper namespace.
 */
using System.Windows.Interop;

namespace InputMapper
{
    class NativeMethods
    {
    }
}
