/*
 * Wraps shell32's CommandLineToArgvW, which splits a command-line string into arguments following
 * Windows quoting rules, and declares a delegate type for window-message handlers.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.ComponentModel;

namespace Microsoft.Shell
{
    #region NativeMethods

    [SuppressUnmanagedCodeSecurity]
    static class NativeMethods
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// The native call returns one block holding numArgs pointers to UTF-16 strings. Each
        /// pointer is read at offset i times the pointer size and copied into a managed string. The
        /// finally block passes the block to LocalFree even when copying throws.
        /// </summary>
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;
                argv = CommandLineToArgvW(cmdLine, out numArgs);
                // A zero pointer means the split failed, which is raised as a Win32Exception.
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }
                var result = new string[numArgs];
                for (int i = 0; i < numArgs; i++)
                {
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }

                return result;
            }
            finally
            {
                LocalFree(argv);
            }
        }

        #region Structs

        /// <summary>
        /// Handlers report through handled whether they consumed the message.
        /// </summary>
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
        #endregion
    }
    #endregion
}
