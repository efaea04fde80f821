/*
 * Sends one ONC RPC portmapper GETPORT call over UDP to the address given as the first argument,
 * or to the broadcast address when none is given, asking where the VXI-11 core channel listens on
 * TCP. It then reads replies until none arrives for RCV_TIME_OUT milliseconds. Each 28-byte reply
 * that matches the call's xid and is an accepted, successful answer with a nonzero port is printed
 * with its sender and counted. PutWord packs the call into big-endian words, and GetWord reads the
 * reply's words back out.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace VXI_11_Discovery_Tool
{
    class Program
    {
        const int PORTMAPPER_PORT = 111;
        const int RCV_TIME_OUT = 1000; //-- no answer for this long (msec) ends the discovery

        static void Main(string[] args)
        {
            //-- GETPORT call to the portmapper: where is the VXI-11 core channel?
            RpcCallPacket call = new RpcCallPacket();
            // The xid is the low 32 bits of the current tick count. Replies are matched on it
            // below, so a datagram answering some other call is not counted.
            call.xid = (uint)DateTime.Now.Ticks;
            call.type = (uint)msg_type.CALL;
            call.cbody.rpcvers = 2;
            call.cbody.prog = 100000;  /* portmapper */
            call.cbody.vers = 2;
            call.cbody.proc = 3;       /* GETPORT */
            call.cbody.cred.flavor = auth_flavor.AUTH_NULL;
            call.cbody.verf.flavor = auth_flavor.AUTH_NULL;
            call.prgm = 0x0607AF;      /* VXI-11 core channel */
            call.vers = 1;
            call.proto = 6;            /* TCP */
            call.port = 0;

            // The array order is the wire order of the call: 14 words, so 56 bytes go out.
            uint[] words = new uint[] { call.xid, call.type,
                call.cbody.rpcvers, call.cbody.prog, call.cbody.vers, call.cbody.proc,
                (uint)call.cbody.cred.flavor, call.cbody.cred.length,
                (uint)call.cbody.verf.flavor, call.cbody.verf.length,
                call.prgm, call.vers, call.proto, call.port };
            byte[] buff = new byte[256];
            for (int i = 0; i < words.Length; i++)
                PutWord(buff, i, words[i]);

            //-- No address given: broadcast to the whole LAN.
            IPAddress ip = args.Length > 0 ? IPAddress.Parse(args[0]) : IPAddress.Broadcast;
            Socket mySocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            mySocket.EnableBroadcast = true;
            // With a receive timeout set, ReceiveFrom throws a SocketException after 1000 ms
            // without data. That exception is the only way out of the loop below.
            mySocket.ReceiveTimeout = RCV_TIME_OUT;
            // Only the first 4 * words.Length bytes of the 256-byte buffer are sent. The same
            // buffer is reused later to receive replies.
            mySocket.SendTo(buff, 4 * words.Length, SocketFlags.None, new IPEndPoint(ip, PORTMAPPER_PORT));
            Console.WriteLine("Sent GETPORT for the VXI-11 core channel to {0}.", ip);

            int found = 0;
            while (true)
            {
                // A fresh endpoint is made for each receive because ReceiveFrom overwrites it with
                // the sender's address, which is printed for a match.
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int numChars;
                try
                {
                    numChars = mySocket.ReceiveFrom(buff, ref from);
                }
                catch (SocketException)
                {
                    break; //-- timeout: no more answers
                }
                // An accepted GETPORT reply with an empty verifier has seven words (xid, type,
                // reply state, verifier flavor, verifier length, accept state, port), which is 28
                // bytes. Datagrams of any other size are skipped unparsed.
                if (numChars != 28) continue;

                RpcReplyPacket reply = new RpcReplyPacket();
                reply.xid = GetWord(buff, 0);
                reply.type = GetWord(buff, 1);
                reply.rbody.replystate = GetWord(buff, 2);
                reply.rbody.verf.flavor = (auth_flavor)GetWord(buff, 3);
                reply.rbody.verf.length = GetWord(buff, 4);
                reply.rbody.acceptstate = GetWord(buff, 5);
                reply.port = GetWord(buff, 6);

                // Port 0 in a successful reply means the portmapper has nothing registered for
                // that program, version and protocol, so it is not counted.
                if (reply.xid == call.xid && reply.type == (uint)msg_type.REPLY
                    && reply.rbody.replystate == (uint)reply_stat.MSG_ACCEPTED
                    && reply.rbody.acceptstate == (uint)accept_stat.SUCCESS && reply.port != 0)
                {
                    found++;
                    Console.WriteLine("Found {0}: VXI-11 core channel at port {1}.",
                        ((IPEndPoint)from).Address, reply.port);
                }
            }
            mySocket.Close();
            Console.WriteLine("{0} instrument(s) found.", found);
        }

        //-- XDR: each word big-endian, 4 bytes.
        static void PutWord(byte[] buff, int index, uint word)
        {
            // Most significant byte first: PutWord(buff, 1, 0x0607AF) writes 00 06 07 AF into
            // offsets 4 to 7.
            for (int i = 0; i < 4; i++)
                buff[4 * index + i] = (byte)(word >> (24 - 8 * i));
        }

        static uint GetWord(byte[] buff, int index)
        {
            uint word = 0;
            // This shifts earlier bytes left, so the bytes 00 00 04 00 at index 6 read back as
            // 1024.
            for (int i = 0; i < 4; i++)
                word = (word << 8) | buff[4 * index + i];
            return word;
        }
    }
}
