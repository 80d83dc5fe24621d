using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EvneNo
{
    /// <summary>
    /// Puts a token on the current thread and gives the thread its former token back on Dispose.
    /// A zero token runs the thread as the process itself.
    /// </summary>
    public class ImpersonationContext : IDisposable
    {
        private const int TokenImpersonate = 0x0004;
        private const int TokenQuery = 0x0008;

        private IntPtr previousToken;
        private bool impersonating;

        protected void ImpersonateToken(HandleRef token)
        {
            // A thread that impersonates nobody has no token, and Dispose then reverts to the process.
            if (!OpenThreadToken(GetCurrentThread(), TokenImpersonate | TokenQuery, true, out previousToken))
            {
                previousToken = IntPtr.Zero;
            }

            if (!(token.Handle == IntPtr.Zero ? RevertToSelf() : ImpersonateLoggedOnUser(token)))
            {
                var error = new Win32Exception();
                CloseToken();
                throw error;
            }

            impersonating = true;
        }

        public void Dispose()
        {
            if (!impersonating)
            {
                return;
            }

            impersonating = false;
            try
            {
                if (!(previousToken == IntPtr.Zero ? RevertToSelf() : SetThreadToken(IntPtr.Zero, previousToken)))
                {
                    throw new Win32Exception();
                }
            }
            finally
            {
                CloseToken();
            }
        }

        private void CloseToken()
        {
            if (previousToken != IntPtr.Zero)
            {
                CloseHandle(previousToken);
                previousToken = IntPtr.Zero;
            }
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenThreadToken(IntPtr thread, int access, bool openAsSelf, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool ImpersonateLoggedOnUser(HandleRef token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetThreadToken(IntPtr thread, IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool RevertToSelf();

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentThread();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
