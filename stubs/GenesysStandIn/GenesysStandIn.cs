// Stand-in for the instrument: a Lambda Genesys power supply with the LAN option,
// played on 127.0.0.1 so that the four LAN tools have something to talk to.
// Not the instrument's firmware: it keeps the values it is sent and answers them back.
//   TCP 8003: SCPI over a raw socket (002, 003)   UDP 8005: SCPI in datagrams (004)
//   UDP 111: the ONC RPC portmapper's GETPORT (001)
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GenesysStandIn
{
    public class PowerSupply
    {
        public const int TCP_PORT = 8003;
        public const int UDP_PORT = 8005;
        public const int PORTMAPPER_PORT = 111;
        public const int VXI11_CORE_PORT = 1024; //-- registered for the VXI-11 core channel

        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        readonly Queue<string> errors = new Queue<string>();

        static void Main(string[] args)
        {
            new PowerSupply().Start();
            Console.WriteLine("Genesys stand-in on 127.0.0.1: TCP {0}, UDP {1}, portmapper UDP {2}. Ctrl-C to stop.",
                TCP_PORT, UDP_PORT, PORTMAPPER_PORT);
            Thread.Sleep(Timeout.Infinite);
        }

        //-- Binds every port, then serves each on a background thread.
        public void Start()
        {
            IPAddress ip = IPAddress.Loopback;
            TcpListener listener = new TcpListener(ip, TCP_PORT);
            listener.Start();
            UdpClient scpi = new UdpClient(new IPEndPoint(ip, UDP_PORT));
            UdpClient portmapper = new UdpClient(new IPEndPoint(ip, PORTMAPPER_PORT));
            Run(() => { while (true) { TcpClient client = listener.AcceptTcpClient(); Run(() => Serve(client)); } });
            Run(() => ServeUdp(scpi, data => Encoding.ASCII.GetBytes(Handle(Encoding.ASCII.GetString(data)) ?? "")));
            Run(() => ServeUdp(portmapper, GetPort));
        }

        static void Run(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        void Serve(TcpClient client)
        {
            using (NetworkStream stream = client.GetStream())
            {
                byte[] buff = new byte[1024];
                int n;
                while ((n = stream.Read(buff, 0, buff.Length)) > 0)
                {
                    string answer = Handle(Encoding.ASCII.GetString(buff, 0, n));
                    if (answer != null)
                        stream.Write(Encoding.ASCII.GetBytes(answer), 0, answer.Length);
                }
            }
            client.Close();
        }

        static void ServeUdp(UdpClient udp, Func<byte[], byte[]> answer)
        {
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] reply = answer(udp.Receive(ref from));
                if (reply.Length > 0)  //-- empty: nothing to answer
                    udp.Send(reply, reply.Length, from);
            }
        }

        //-- One SCPI message: the answers to its queries, joined with ';' and ended by a line feed,
        //-- or null when nothing is answered.
        public string Handle(string message)
        {
            List<string> answers = new List<string>();
            lock (values)
            {
                foreach (string part in message.Split(';', '\r', '\n'))
                {
                    string cmd = part.Trim().TrimStart(':');
                    int space = cmd.IndexOf(' ');
                    string header = (space < 0 ? cmd : cmd.Substring(0, space)).ToUpperInvariant();
                    if (header.EndsWith("?"))
                    {
                        string answer = Query(header.TrimEnd('?'));
                        if (answer != null)
                            answers.Add(answer);
                        else
                            errors.Enqueue("-113,\"Undefined header\"");
                    }
                    else if (space >= 0)
                        values[header] = cmd.Substring(space + 1).Trim();
                }
            }
            return answers.Count > 0 ? string.Join(";", answers) + "\n" : null;
        }

        string Query(string header)
        {
            string value;
            switch (header)
            {
                case "*IDN":
                    return "LAMBDA,GENESYS STAND-IN,0,stubs/GenesysStandIn";
                case "SYST:ERR":
                    return errors.Count > 0 ? errors.Dequeue() : "0,\"No error\"";
                case "MEAS:VOLT":
                    bool on = values.TryGetValue("OUTP:STAT", out value) && value.ToUpperInvariant() == "ON";
                    return on && values.TryGetValue("VOLT", out value) ? value : "0";
                case "MEAS:CURR":
                    // The stub always returns 0 here, where the instrument reports the current it
                    // measures.
                    return "0"; //-- no load is connected
            }
            return values.TryGetValue(header, out value) ? value : null;
        }

        //-- Portmapper: GETPORT (rpcvers 2, prog 100000, vers 2, proc 3) answered with the
        //-- port registered for (program, version, protocol), 0 when none is.
        static byte[] GetPort(byte[] call)
        {
            // Any call other than a version 2 GETPORT gets no reply in this stub, where an ONC RPC
            // portmapper answers with an RPC error reply.
            if (call.Length < 56 || Word(call, 2) != 2 || Word(call, 3) != 100000
                || Word(call, 4) != 2 || Word(call, 5) != 3)
                return new byte[0];
            bool core = Word(call, 10) == 0x0607AF && Word(call, 11) == 1 && Word(call, 12) == 6;
            //-- xid, REPLY, MSG_ACCEPTED, verf AUTH_NULL of length 0, SUCCESS, port
            uint[] words = { Word(call, 0), 1, 0, 0, 0, 0, core ? (uint)VXI11_CORE_PORT : 0 };
            byte[] reply = new byte[4 * words.Length];
            for (int i = 0; i < reply.Length; i++)
                reply[i] = (byte)(words[i / 4] >> (24 - 8 * (i % 4)));
            return reply;
        }

        static uint Word(byte[] data, int index)
        {
            return (uint)(data[4 * index] << 24 | data[4 * index + 1] << 16 | data[4 * index + 2] << 8 | data[4 * index + 3]);
        }
    }
}
