namespace VXI_11_Discovery_Tool
{
    #region RPC TYPEDEFS
    /// <summary>
    /// Values are the wire codes from ONC RPC, so renumbering breaks decoding of replies.
    /// </summary>
    internal enum accept_stat
    {
        SUCCESS       = 0, /* RPC executed successfully       */
        PROG_UNAVAIL  = 1, /* remote hasn't exported program  */
        PROG_MISMATCH = 2, /* remote can't support version #  */
        PROC_UNAVAIL  = 3, /* program can't support procedure */
        GARBAGE_ARGS  = 4  /* procedure can't decode params   */
    }

    internal enum auth_flavor
    {
       AUTH_NULL  = 0,
       AUTH_UNIX  = 1,
       AUTH_SHORT = 2,
       AUTH_DES   = 3
    };

    internal struct call_body
    {
        public uint rpcvers;          /* must be equal to two (2) */
        public uint prog;
        public uint vers;
        public uint proc;
        public opaque_auth cred;
        public opaque_auth verf;
        /* procedure-specific parameters start here */
    }

    internal enum msg_type
    {
        CALL  = 0,
        REPLY = 1
    }

    /// <summary>
    /// Only the header is stored; length counts the body bytes that follow on the wire.
    /// </summary>
    internal struct opaque_auth
    {
        public auth_flavor flavor;
        public uint length;
    }

    internal struct reply_body
    {
        /// <summary>
        /// Holds a reply_stat value; acceptstate means anything only when this is MSG_ACCEPTED.
        /// </summary>
        public uint replystate;
        public opaque_auth verf;
        public uint acceptstate;
    }

    internal enum reply_stat
    {
        MSG_ACCEPTED = 0,
        MSG_DENIED = 1
    }
    #endregion



    /// <summary>
    /// Fields after cbody are the procedure parameters: program, version, protocol and port.
    /// </summary>
    internal struct RpcCallPacket
    {
        public uint xid;              /* transaction id */
        public uint type;
        public call_body cbody;
        public uint prgm;
        public uint vers;
        public uint proto;
        public uint port;
    }

    internal struct RpcReplyPacket
    {
        public uint xid;              /* transaction id */
        public uint type;
        public reply_body rbody;
        public uint port;
    }
}
