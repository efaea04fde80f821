using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GenesysStandIn;
using UDPSocketClient;
using Xunit;

//-- The stand-in's ports are fixed: the tests share one running stand-in, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanTools.Tests
{
    public class LanToolsTests
    {
        /// <summary>
        /// One PowerSupply serves all tests, so values set by one test stay set for later ones.
        /// </summary>
        static readonly PowerSupply Device = new PowerSupply();

        //-- A static constructor, not a field initializer alone: it runs before any test, whether or not the test reads Device.
        static LanToolsTests()
        {
            Device.Start();
        }

        //-- Runs a program's own Main with Console's input and output redirected; returns what it printed.
        static string RunMain(string assembly, string program, string input, params string[] args)
        {
            // NonPublic is needed because each Program declares Main without an access modifier,
            // which makes it private.
            MethodInfo main = Assembly.Load(assembly).GetType(program)
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            StringWriter output = new StringWriter();
            // The original streams are restored in finally, even when Main throws; otherwise later
            // output would land in this run's StringWriter.
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            Console.SetIn(new Typist(input));
            Console.SetOut(output);
            try
            {
                main.Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException e)
            {
                // Invoke wraps whatever Main throws in a TargetInvocationException. Unwrapping it
                // here, and carrying the output along, lets a test check both the real exception
                // type and what was printed before it.
                throw new OutputException(output.ToString(), e.InnerException);
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
            }
            return output.ToString();
        }

        //-- Input typed by a person: a pause before each line, so that each command the program
        //-- sends without a terminator reaches the instrument in a segment of its own.
        class Typist : StringReader
        {
            public Typist(string input) : base(input) { }
            public override string ReadLine() { Thread.Sleep(100); return base.ReadLine(); }
        }

        class OutputException : Exception
        {
            public readonly string Output;
            public OutputException(string output, Exception inner) : base(inner.Message, inner) { Output = output; }
        }

        [Fact]
        public void DiscoveryToolFindsTheCoreChannelThroughThePortmapper()
        {
            string output = RunMain("VXI-11_Discovery_Tool", "VXI_11_Discovery_Tool.Program", "", "127.0.0.1");
            Assert.Contains("Found 127.0.0.1: VXI-11 core channel at port " + PowerSupply.VXI11_CORE_PORT + ".", output);
            Assert.Contains("1 instrument(s) found.", output);
        }

        [Fact]
        public void DiscoveryToolReportsNoneWhenNothingAnswers()
        {
            string output = RunMain("VXI-11_Discovery_Tool", "VXI_11_Discovery_Tool.Program", "", "127.0.0.2");
            Assert.Contains("0 instrument(s) found.", output);
        }

        [Fact]
        public void CmdArraySendsItsHundredCommandsAndPrintsTheAnswers()
        {
            string output = RunMain("TCPSocketCSCmdArray", "TCPSocketCSCmdArray.Program", "127.0.0.1\n\n");
            Assert.Contains(" 100: Send 10 chars = \"SYST:ERR?;\"", output);
            Assert.Contains("Recv  4 chars   \"3.3\n\"", output);
            Assert.Contains("Recv 13 chars   \"0,\"No error\"\n\"", output);
        }

        [Fact]
        public void CmdLineSessionPrintsTheVoltageMeasured()
        {
            // ":VOLT 5.0" is stored under the header VOLT once the leading colon is trimmed. With
            // OUTP:STAT set to ON, MEAS:VOLT? answers "5.0" plus a line feed, which is 4 chars.
            string output = RunMain("TCPSocketCSCmdLine", "TCPSocketCSCmdLine.Program",
                "127.0.0.1\n:VOLT 5.0\nOUTP:STAT ON\nMEAS:VOLT?\nx\n");
            Assert.Contains("Recv 4 chars = \"5.0\n\"", output);
            Assert.EndsWith("Press <Enter> to close console and quit.\n", output.Replace("\r", ""));
        }

        [Fact]
        public void CmdLineSessionGoesOnAfterAnUnansweredQuery()
        {
            // NEVER:SET? has no stored value, so nothing is sent back and -113 is queued.
            // SYST:ERR? then dequeues that error.
            string output = RunMain("TCPSocketCSCmdLine", "TCPSocketCSCmdLine.Program",
                "127.0.0.1\nNEVER:SET?\nSYST:ERR?\nx\n");
            Assert.Contains("ERROR: ", output);
            Assert.Contains("\"-113,\"Undefined header\"\n\"", output);
        }

        [Fact]
        public void CmdLineReportsAndRethrowsAConnectError()
        {
            OutputException e = Assert.Throws<OutputException>(() =>
                RunMain("TCPSocketCSCmdLine", "TCPSocketCSCmdLine.Program", "127.0.0.2\n"));
            Assert.IsAssignableFrom<SocketException>(e.InnerException);
            Assert.Contains("\"Connect error: \"", e.Output);
        }

        //-- Sets the form's fields, clicks RUN through its own handler; returns the response and status boxes.
        static string[] Run(string ip, string command)
        {
            using (FormUDPSocketClient form = new FormUDPSocketClient())
            {
                form.Controls["TextBoxIpAddress"].Text = ip;
                form.Controls["TextBoxScpiCmd"].Text = command;
                // The click handler is private, so it is called through reflection with a null
                // sender.
                typeof(FormUDPSocketClient).GetMethod("ButtonRun_Click", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(form, new object[] { null, EventArgs.Empty });
                // The boxes are read before the using block disposes the form.
                return new string[] { form.Controls["TextBoxResponse"].Text, form.Controls["TextBoxStatus"].Text };
            }
        }

        [Fact]
        public void UdpClientShowsTheAnswerToAQuery()
        {
            string[] boxes = Run("127.0.0.1", "*IDN?");
            Assert.StartsWith("LAMBDA,GENESYS STAND-IN,", boxes[0]);
            Assert.Equal("Success", boxes[1]);
        }

        [Fact]
        public void UdpClientSendsACommandWithoutWaitingForAnAnswer()
        {
            // The command has no '?', so Handle returns null and nothing is sent back. The form
            // reports "none" with a Success status.
            string[] boxes = Run("127.0.0.1", ":VOLT:LIM:LOW 1.25");
            Assert.Equal(new string[] { "none", "Success" }, boxes);
            // Handle answers from the stored value plus a line feed, which shows that the form's
            // command reached Device.
            Assert.Equal("1.25\n", Device.Handle("VOLT:LIM:LOW?"));
        }

        [Theory]
        [InlineData("", "*IDN?", "IP field is empty")]
        [InlineData("127.0.0.1", "", "SCPI command field is empty")]
        public void UdpClientReportsAnEmptyField(string ip, string command, string status)
        {
            Assert.Equal(new string[] { "none", status }, Run(ip, command));
        }
    }
}
