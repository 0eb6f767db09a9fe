using System;
using System.Runtime.InteropServices;

namespace TT
{
    /// <summary>
    /// While registered, COM calls from this thread to a busy Visual Studio are retried instead of
    /// failing straight away.
    /// </summary>
    public class MessageFilter : IOleMessageFilter
    {
        /// <summary>
        /// CoRegisterMessageFilter applies to the calling thread only, so Register and Revoke must
        /// run on the same STA thread that makes the EnvDTE calls.
        /// </summary>
        [DllImport("Ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);

        /// <summary>
        /// Static method to add and initialize a MessageFilter exemplar.
        /// </summary>
        public static void Register()
        {
            IOleMessageFilter newFilter = new MessageFilter();
            IOleMessageFilter oldFilter = null;
            CoRegisterMessageFilter(newFilter, out oldFilter);
        }

        /// <summary>
        /// Static method to remove (uninitialize) the MessageFilter exemplar.
        /// </summary>
        public static void Revoke()
        {
            // Passing null removes the filter installed by Register; the previous filter returned
            // in oldFilter is not restored.
            IOleMessageFilter newFilter = null;
            IOleMessageFilter oldFilter = null;
            CoRegisterMessageFilter(newFilter, out oldFilter);
        }
               
        /// <summary>
        ///  Message Filter interface members.
        /// </summary>
        int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
        {
            // accept call
            return ((int)SERVERCALL.SERVERCALL_ISHANDLED);
        }

        /// <summary>
        /// Returning 99 asks COM to retry the rejected call after 99 milliseconds, with no upper
        /// limit on retries; returning -1 cancels the call and the caller gets an error.
        /// </summary>
        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // see OLE Messages to detect the Reject error code
            if (dwRejectType == ((int)SERVERCALL.SERVERCALL_RETRYLATER))
            {
                // retry after 99 millisecond
                return 99;
            }

            // Cancel the call if not SERVERCALL_RETRYLATER
            return -1;
        }

        /// <summary>
        /// Waiting keeps pending messages queued until the outgoing call completes.
        /// </summary>
        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            // dive into message loop
            return (int)PENDINGMSG.PENDINGMSG_WAITDEFPROCESS;
        }
    }
}
