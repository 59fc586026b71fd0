using System;
using System.Windows;
using System.Windows.Threading;

namespace InputMapper
{
    public static class ExtensionMethods
    {
        private static readonly Action EmptyDelegate = delegate { };

        /// <summary>
        /// Lets the dispatcher render the element, from a loop that holds the UI thread.
        /// </summary>
        public static void Refresh(this UIElement element)
        {
            element.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
