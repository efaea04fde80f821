/*
 * Console client that opens one TCP connection to port 8003 at a typed IPv4 address, then loops
 * reading text commands and sending each one as ASCII bytes. Only commands containing "?" wait for
 * a reply, read once into a 256-byte buffer. Socket errors inside the loop are printed and the
 * loop continues, but a connect failure is printed and rethrown. Typing x ends the loop and closes
 * the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TCPSocketCSCmdLine
{
    class Program
    {
        const int targetPort = 8003;
        const int RCV_TIME_OUT = 3000; //-- timeout in msec

        static void Main(string[] args)
        {
            string s;
            byte[] rcvBuffer = new byte[256];
            int numChars = 0;

            Console.WriteLine("\nGenesys Power Supply - TCP socket console program v04.");
            Console.WriteLine("-- Adds socket BLOCKING = TRUE immediately before mySocket.Receive.");
            Console.WriteLine("--     Use command \"x\" to exit --\n\n");
            Console.WriteLine("Enter IP address");
            Console.Write("(default 169.254.252.145) --> ");
            s = Console.ReadLine();
            if (s.Length < 7) s = "169.254.252.145";
            IPAddress ip = IPAddress.Parse(s); //-- Create IPAddress object.

            //-- Create socket, connect.
            Socket mySocket = new Socket(AddressFamily.InterNetwork,
                                          SocketType.Stream, ProtocolType.Tcp);
            // Receive waits at most 3000 ms, then throws a SocketException that the loop catches
            // and prints.
            mySocket.ReceiveTimeout = RCV_TIME_OUT;
            mySocket.DontFragment = true;
            try
            {
                mySocket.Connect(new IPEndPoint(ip, targetPort));
            }
            catch (SocketException e)
            {
                Console.WriteLine("\"Connect error: \" {0} Error code: {1}.",
                    e.Message, e.ErrorCode);
                // Nothing outside Main catches this, so a failed connect ends the program.
                throw;
            }

            //-- Ok -- interactive loop.
            while (true)
            {
                try
                {
                    numChars = 0;
                    // Zeroes the buffer so no bytes from an earlier reply remain.
                    Array.Clear(rcvBuffer, 0, 256);
                    Console.Write("\n\nEnter SCPI cmd: ");
                    s = Console.ReadLine();

                    // ToUpper makes both "x" and "X" exit.
                    if (String.Equals(s.ToUpper(), "X")) break;

                    int nSent = mySocket.Send(Encoding.ASCII.GetBytes(s));
                    Console.WriteLine("Sent {0} bytes.", nSent);

                    //-- Now, if there's a "?" in the cmd, there should be a response.
                    if (s.IndexOf("?") >= 0)
                    {
                        mySocket.Blocking = true; //-- either blocking or ReceiveTimeout must be set to non-zero
                        // One read returns up to 256 bytes; with one byte per ASCII character, 12
                        // bytes received means the first 12 characters are shown.
                        numChars = mySocket.Receive(rcvBuffer, SocketFlags.None);
                        Console.Write("Recv {0} chars = \"{1}\"", numChars,
                               Encoding.ASCII.GetString(rcvBuffer).Substring(0, numChars));
                    }

                }
                catch (SocketException e)
                {
                    Console.WriteLine("ERROR: \n{0} Error code: {1}.",
                        e.Message, e.ErrorCode);
                }
            }
            mySocket.Close();

            Console.WriteLine("\nPress <Enter> to close console and quit.");
            s = Console.ReadLine();

        }  //-- End, Main
    }  //-- End, class Program
}
