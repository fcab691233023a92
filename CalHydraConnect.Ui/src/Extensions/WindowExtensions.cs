/*
 * Makes the current process's main window the owner of a WPF dialog through its window handle.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace CalHydraConnect.Ui.Extensions
{
    internal static class WindowExtensions
    {
        public static void SetOwnerToMainWindow(this Window dialog)
        {
            var currentProcess = Process.GetCurrentProcess();
            var mainWindowHandle = currentProcess.MainWindowHandle;
            // A zero handle means the process reports no main window, and in that case no owner is
            // set.
            if (mainWindowHandle != IntPtr.Zero)
            {
                var windowInteropHelper = new WindowInteropHelper(dialog) { Owner = mainWindowHandle };
            }
        }
    }
}
