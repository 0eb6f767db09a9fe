namespace TT
{
    /// <summary>
    /// The COM SERVERCALL values that a message filter returns from HandleInComingCall and reads
    /// in RetryRejectedCall.
    /// </summary>
    public enum SERVERCALL
    {
        SERVERCALL_ISHANDLED = 0,
        SERVERCALL_RETRYLATER = 2
    }

    /// <summary>
    /// The COM PENDINGMSG value that MessagePending returns: keep waiting for the reply, with the
    /// default processing of the messages that arrive meanwhile.
    /// </summary>
    public enum PENDINGMSG
    {
        PENDINGMSG_WAITDEFPROCESS = 2
    }
}
