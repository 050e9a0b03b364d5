/*
 * Register installs the filter on the calling thread, and Revoke removes it. In between, COM
 * consults the filter about every call: incoming calls are accepted, calls rejected as busy are
 * retried at once, and other rejections are cancelled.
 */
using System;
using System.Runtime.InteropServices;

namespace ToolboxAnalyzer {
    /// <summary>
    /// The COM message filter of the DTE thread: calls that a busy Visual Studio rejects are
    /// retried instead of failing.
    /// </summary>
    public class MessageFilter : IOleMessageFilter {
        const int SERVERCALL_ISHANDLED = 0;
        const int SERVERCALL_RETRYLATER = 2;
        const int PENDINGMSG_WAITDEFPROCESS = 2;
        const int RetryImmediately = 99;
        const int CancelCall = -1;

        public static void Register() {
            IOleMessageFilter oldFilter;
            // ThrowExceptionForHR turns a failing result into an exception; COM accepts a message
            // filter only on a single-threaded apartment thread. The previous filter is discarded.
            Marshal.ThrowExceptionForHR(CoRegisterMessageFilter(new MessageFilter(), out oldFilter));
        }

        public static void Revoke() {
            IOleMessageFilter oldFilter;
            CoRegisterMessageFilter(null, out oldFilter);
        }

        int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo) {
            return SERVERCALL_ISHANDLED;
        }

        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType) {
            // A return of 0 to 99 retries at once and -1 cancels, so a busy server is retried
            // without delay while any other rejection fails the call.
            return dwRejectType == SERVERCALL_RETRYLATER ? RetryImmediately : CancelCall;
        }

        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType) {
            // Keeps waiting and lets pending messages get default processing.
            return PENDINGMSG_WAITDEFPROCESS;
        }

        [DllImport("ole32.dll")]
        static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);
    }

    [ComImport, Guid("00000016-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IOleMessageFilter {
        [PreserveSig]
        int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);
        [PreserveSig]
        int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);
        [PreserveSig]
        int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
    }
}
