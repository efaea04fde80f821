/*
 * Connects over TCP to port 8003 at a user-chosen IPv4 address, then cycles through a fixed array
 * of ASCII command strings, sending them one at a time until 100 have been sent. Commands
 * containing "?" are treated as queries, so each one is followed by a blocking receive that is
 * limited by a 2-second timeout. Other commands get no reply read. If a socket error happens
 * inside the loop, the user can quit with Enter or continue with any other key. After the loop the
 * socket is closed and the program waits for Enter.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TCPSocketCSCmdArray
{
    class Program
    {
        static void Main(string[] args)
        {
            // Default link-local IP address
            IPAddress ipAddress = IPAddress.Parse("169.254.252.145");
            // The commands are sent in this order and the array is repeated. With 12 entries and a
            // limit of 100 sends, the eighth pass stops after its fourth command (8 × 12 = 96,
            // plus 4 = 100).
            string[] CmdForm = new string[] {
                ":VOLT 3.3;",
                ":CURR 10.0;",
                "OUTP:STAT ON;",
                "SYST:ERR?;",
                ":CURR:PROT:STAT OFF;",
                ":VOLT:PROT:LEV MAX;",
                "MEAS:VOLT?",
                "MEAS:CURR?",
                ":VOLT 4.4;",
                ":VOLT:LIM:LOW 0.0;",
                "OUTP:PON ON;",
                "SYST:ERR?;" };

            Console.WriteLine("\nGenesys - TCP socket \"Fast Command\" program v03.");
            Console.WriteLine("-- Use command \"Ctrl-C\" to exit,");
            Console.WriteLine("--   or wait {0} until commands sent.\n\n", Convert.ToString(100));

            // Ask what the IP address will be
            Console.WriteLine("Enter IP address");
            Console.Write("(default {0}) --> ", Convert.ToString(ipAddress));
            string keyentry = Console.ReadLine();
            // An entry of six characters or fewer, including an empty line, keeps the default
            // address. Longer text goes to IPAddress.Parse, which throws on malformed input
            // because nothing catches it here.
            if (keyentry.Length > 6)
                ipAddress = IPAddress.Parse(keyentry);

            // Create socket for connection
            Socket sender = new Socket(AddressFamily.InterNetwork,
                                        SocketType.Stream,
                                        ProtocolType.Tcp);
            // The timeout is in milliseconds. A query that gets no reply raises a SocketException
            // after 2 seconds, and the loop's handler catches it.
            sender.ReceiveTimeout = 2000;

            // Connect socket to the remote endpoint
            try
            {
                sender.Connect(new IPEndPoint(ipAddress, 8003));


            }
            catch (SocketException e)
            {
                Console.WriteLine("\"Connect error: \" {0} Error code: {1}.",
                                                        e.Message,
                                                        e.ErrorCode);
                Console.WriteLine("\nPress <Enter> to close console and quit.");
                keyentry = Console.ReadLine();
                return;
            }
            // nloop counts sends across all passes through the array, not the passes themselves.
            int j, nRecv, nloop;
            nRecv = 0;
            nloop = 0;
            byte[] buff = new byte[256];

            // Send the command over the socket
            while (nloop <= 100)
            {
                for (j = 0; j < CmdForm.Length; j++)
                {
                    String strCmdForm = CmdForm[j];
                    Byte[] bytesToSend = Encoding.ASCII.GetBytes(strCmdForm);
                    // nloop is incremented before the send, so the printed counts run from 1 to
                    // 100. The 101st increment breaks the for loop and also makes the while
                    // condition false, which ends both loops.
                    if (++nloop > 100)  // Loop of one hundred
                        break;

                    nRecv = 0;
                    Array.Clear(buff, 0, 256);
                    try
                    {
                        int nSent;
                        nSent = sender.Send(bytesToSend, bytesToSend.Length, SocketFlags.None);
                        Console.WriteLine("{0}: Send {1} chars = \"{2}\"", Convert.ToString(nloop).PadLeft(4), Convert.ToString(nSent).PadLeft(2), strCmdForm);
                        // No return needed if the command issued was "Set" command
                        if (strCmdForm.IndexOf("?") >= 0)   // Is it "Get" command
                        {
                            // Only query commands reach this point. Set commands skip the read, so
                            // no reply is waited for.
                            sender.Blocking = true;
                            // This is a blocking call, limited by the socket receive timeout
                            nRecv = sender.Receive(buff, SocketFlags.None);
                            // GetString decodes all 256 bytes of the buffer, and Substring keeps
                            // only the nRecv bytes that were actually received.
                            Console.WriteLine("      Recv {0} chars   \"{1}\"", Convert.ToString(nRecv).PadLeft(2), Encoding.ASCII.GetString(buff).Substring(0, nRecv));
                        }
                    }
                    catch (SocketException e)
                    {
                        Console.WriteLine("ERROR: \n{0}. Error code: {1}.",
                                                                e.Message,
                                                                e.ErrorCode);
                        Console.WriteLine("<Enter> = Quit.  <Any Key> = Continue.\n");
                        ConsoleKeyInfo keyinfo = Console.ReadKey(true);
                        // Any key other than Enter resumes with the next command in the array.
                        if (keyinfo.Key == ConsoleKey.Enter)
                            return;
                    }
                }
            }

            // Release the socket - attemping to send command if socket is closed
            // throws exception. No NEW connections are possible after close
            // command is issued
            sender.Close();

            // This keeps the console window open until Enter is pressed.
            Console.WriteLine("\nPress <Enter> to close console and quit.");
            keyentry = Console.ReadLine();
        }
    }
}
