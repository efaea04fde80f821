/*
 * Sends one SCPI command or query as ASCII text in a UDP datagram to a host the user enters, then
 * shows the reply and the outcome in the form. The Run click handler checks both text boxes and
 * resolves the host name. It sends the command to a fixed port and waits for one reply datagram
 * only when the command ends with a question mark. Any exception from lookup, send or receive
 * lands in the catch, which shows the exception message as the status and closes the socket.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace UDPSocketClient
{
    public class FormUDPSocketClient : Form
    {
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private TextBox TextBoxIpAddress;
        private Label label8;
        private TextBox TextBoxScpiCmd;
        private Button ButtonRun;
        private Label label9;
        private TextBox TextBoxResponse;
        private Label label10;
        private TextBox TextBoxStatus;
        private Button ButtonQuit;
        /// <summary>
        /// Destination UDP port for every command, set with the other constants in the static
        /// constructor.
        /// </summary>
        private static int PORT;
        /// <summary>
        /// Receive timeout in milliseconds, applied through Socket.ReceiveTimeout, so a query with
        /// no reply gives up after 10000 ms, ten seconds.
        /// </summary>
        private static int RCV_TIME_OUT;
        /// <summary>
        /// Size in bytes of the buffer allocated for each reply datagram.
        /// </summary>
        private static int MAX_BUF_SIZE;
        /// <summary>
        /// ASCII code of '?', compared with the last byte of the command to decide whether a reply
        /// should be awaited.
        /// </summary>
        private static int QUESTION_MARK;
        private System.ComponentModel.Container components;

        static FormUDPSocketClient()
        {
            QUESTION_MARK = 63;
            MAX_BUF_SIZE = 255;
            RCV_TIME_OUT = 10000;
            PORT = 8005;
        }

        /// <summary>
        /// If InitializeComponent throws, flag stays false and the finally block disposes the base
        /// form before the exception propagates.
        /// </summary>
        public FormUDPSocketClient()
        {
            bool flag = false;
            try
            {
                this.InitializeComponent();
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        private void DisposeComponents()
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.label7 = new Label();
            this.TextBoxIpAddress = new TextBox();
            this.label8 = new Label();
            this.TextBoxScpiCmd = new TextBox();
            this.ButtonRun = new Button();
            this.label9 = new Label();
            this.TextBoxResponse = new TextBox();
            this.label10 = new Label();
            this.TextBoxStatus = new TextBox();
            this.ButtonQuit = new Button();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Verdana", 12.5f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            var newLabel1locationToAssign = new Point(102, 21);
            this.label1.Location = newLabel1locationToAssign;
            this.label1.Name = "label1";
            var newSize1toAssign = new Size(282, 20);
            this.label1.Size = newSize1toAssign;
            this.label1.TabIndex = 0;
            this.label1.Text = "UDP Socket Sample Program";
            this.label2.AutoSize = true;
            var newLabel2locationToAssign = new Point(51, 59);
            this.label2.Location = newLabel2locationToAssign;
            this.label2.Name = "label2";
            var newSize2toAssign = new Size(315, 16);
            this.label2.Size = newSize2toAssign;
            this.label2.TabIndex = 1;
            this.label2.Text = "For the Lambda Genesys Power Supply Rev 01";
            this.label3.AutoSize = true;
            var newLabel3locationToAssign = new Point(49, 79);
            this.label3.Location = newLabel3locationToAssign;
            this.label3.Name = "label3";
            var newSize3toAssign = new Size(117, 16);
            this.label3.Size = newSize3toAssign;
            this.label3.TabIndex = 2;
            this.label3.Text = "with LAN option.";
            this.label4.AutoSize = true;
            var newLabel4locationToAssign = new Point(49, 109);
            this.label4.Location = newLabel4locationToAssign;
            this.label4.Name = "label4";
            var newSize4toAssign = new Size(195, 16);
            this.label4.Size = newSize4toAssign;
            this.label4.TabIndex = 3;
            this.label4.Text = "Using MS Visual Studio 2005";
            this.label5.AutoSize = true;
            var newLabel5locationToAssign = new Point(48, 137);
            this.label5.Location = newLabel5locationToAssign;
            this.label5.Name = "label5";
            var newSize5toAssign = new Size(355, 16);
            this.label5.Size = newSize5toAssign;
            this.label5.TabIndex = 4;
            this.label5.Text = "Enter the IP Address and a SCPI command or query.";
            this.label6.AutoSize = true;
            var newLabel6locationToAssign = new Point(47, 159);
            this.label6.Location = newLabel6locationToAssign;
            this.label6.Name = "label6";
            var newSize6toAssign = new Size(187, 16);
            this.label6.Size = newSize6toAssign;
            this.label6.TabIndex = 5;
            this.label6.Text = "Then click the RUN button.";
            this.label7.AutoSize = true;
            var newLabel7locationToAssign = new Point(142, 203);
            this.label7.Location = newLabel7locationToAssign;
            this.label7.Name = "label7";
            var newSize7toAssign = new Size(166, 16);
            this.label7.Size = newSize7toAssign;
            this.label7.TabIndex = 6;
            this.label7.Text = "IP Address or Hostname";
            this.label7.TextAlign = ContentAlignment.MiddleCenter;
            this.TextBoxIpAddress.Font = new Font("Verdana", 12f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            var newTextBoxIpAddresslocationToAssign = new Point(118, 226);
            this.TextBoxIpAddress.Location = newTextBoxIpAddresslocationToAssign;
            this.TextBoxIpAddress.Name = "TextBoxIpAddress";
            var newSize8toAssign = new Size(238, 27);
            this.TextBoxIpAddress.Size = newSize8toAssign;
            this.TextBoxIpAddress.TabIndex = 0;
            this.TextBoxIpAddress.Text = "169.254.1.1";
            this.label8.AutoSize = true;
            var newLabel8 = new Point(138, 269);
            this.label8.Location = newLabel8;
            this.label8.Name = "label8";
            var newSize9toAssign = new Size(168, 16);
            this.label8.Size = newSize9toAssign;
            this.label8.TabIndex = 8;
            this.label8.Text = "SCPI command or Query";
            this.label8.TextAlign = ContentAlignment.MiddleCenter;
            this.TextBoxScpiCmd.Font = new Font("Verdana", 12f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            var newTextBoxScpiCmdlocationToAssign = new Point(85, 294);
            this.TextBoxScpiCmd.Location = newTextBoxScpiCmdlocationToAssign;
            this.TextBoxScpiCmd.Name = "TextBoxScpiCmd";
            var newSize10toAssign = new Size(294, 27);
            this.TextBoxScpiCmd.Size = newSize10toAssign;
            this.TextBoxScpiCmd.TabIndex = 1;
            this.TextBoxScpiCmd.Text = "*IDN?";
            var newButton1locationToAssign = new Point(169, 340);
            this.ButtonRun.Location = newButton1locationToAssign;
            this.ButtonRun.Name = "ButtonRun";
            var newSize11toAssign = new Size(110, 30);
            this.ButtonRun.Size = newSize11toAssign;
            this.ButtonRun.TabIndex = 2;
            this.ButtonRun.Text = "RUN";
            this.ButtonRun.UseVisualStyleBackColor = true;
            this.ButtonRun.Click += new EventHandler(this.ButtonRun_Click);
            this.label9.AutoSize = true;
            var newLabel9 = new Point(169, 389);
            this.label9.Location = newLabel9;
            this.label9.Name = "label9";
            var newSize12toAssign = new Size(114, 16);
            this.label9.Size = newSize12toAssign;
            this.label9.TabIndex = 11;
            this.label9.Text = "Query Response";
            this.label9.TextAlign = ContentAlignment.MiddleCenter;
            this.TextBoxResponse.Font = new Font("Verdana", 12f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            var newTextBoxResponselocationToAssign = new Point(92, 412);
            this.TextBoxResponse.Location = newTextBoxResponselocationToAssign;
            this.TextBoxResponse.Multiline = true;
            this.TextBoxResponse.Name = "TextBoxResponse";
            this.TextBoxResponse.ReadOnly = true;
            this.TextBoxResponse.ScrollBars = ScrollBars.Vertical;
            var newSize13toAssign = new Size(284, 64);
            this.TextBoxResponse.Size = newSize13toAssign;
            this.TextBoxResponse.TabIndex = 3;
            this.TextBoxResponse.Text = "none";
            this.label10.AutoSize = true;
            var newLabel10locationToAssign = new Point(192, 490);
            this.label10.Location = newLabel10locationToAssign;
            this.label10.Name = "label10";
            var newSize14toAssign = new Size(52, 16);
            this.label10.Size = newSize14toAssign;
            this.label10.TabIndex = 13;
            this.label10.Text = "Status";
            this.label10.TextAlign = ContentAlignment.MiddleCenter;
            this.TextBoxStatus.Font = new Font("Verdana", 12f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            var newTextBoxStatuslocationToAssign = new Point(93, 511);
            this.TextBoxStatus.Location = newTextBoxStatuslocationToAssign;
            this.TextBoxStatus.Multiline = true;
            this.TextBoxStatus.Name = "TextBoxStatus";
            this.TextBoxStatus.ReadOnly = true;
            this.TextBoxStatus.ScrollBars = ScrollBars.Vertical;
            var newSize15toAssign = new Size(284, 84);
            this.TextBoxStatus.Size = newSize15toAssign;
            this.TextBoxStatus.TabIndex = 4;
            this.TextBoxStatus.Text = "none";
            var newbuttonLocation = new Point(177, 612);
            this.ButtonQuit.Location = newbuttonLocation;
            this.ButtonQuit.Name = "ButtonQuit";
            var newSizeToAssign = new Size(101, 27);
            this.ButtonQuit.Size = newSizeToAssign;
            this.ButtonQuit.TabIndex = 5;
            this.ButtonQuit.Text = "QUIT";
            this.ButtonQuit.UseVisualStyleBackColor = true;
            this.ButtonQuit.Click += new EventHandler(this.ButtonQuit_Click);
            this.AutoScaleDimensions = new SizeF(8f, 16f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(471, 669);
            this.Controls.Add(this.ButtonQuit);
            this.Controls.Add(this.TextBoxStatus);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.TextBoxResponse);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.ButtonRun);
            this.Controls.Add(this.TextBoxScpiCmd);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.TextBoxIpAddress);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Font = new Font("Verdana", 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.Name = "FormUDPSocketClient";
            this.Text = "UDPSocketClient";
            this.Load += new EventHandler(this.FormUDPSocketClient_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void ButtonQuit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ButtonRun_Click(object sender, EventArgs e)
        {
            Socket socket = null;
            try
            {
                this.TextBoxResponse.Text = "none";
                // Update repaints the box at once, because this handler blocks the UI thread
                // during the network calls that follow.
                this.TextBoxResponse.Update();
                if (this.TextBoxIpAddress.Text == "")
                {
                    this.TextBoxStatus.Text = "IP field is empty";
                    this.TextBoxStatus.Update();
                }
                else
                {
                    if (this.TextBoxScpiCmd.Text != "")
                    {
                        this.TextBoxStatus.Text = "Running";
                        this.TextBoxStatus.Update();
                        // A new IPv4 datagram socket is made on each click and closed on both the
                        // success and the error path.
                        socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        socket.Blocking = true;
                        socket.ReceiveTimeout = FormUDPSocketClient.RCV_TIME_OUT;
                        byte[] buffer;
                        // The first address in the DNS result for the entered text becomes the
                        // target.
                        IPEndPoint point = new IPEndPoint(Dns.GetHostEntry(this.TextBoxIpAddress.Text).AddressList[0], FormUDPSocketClient.PORT);
                        buffer = Encoding.ASCII.GetBytes(this.TextBoxScpiCmd.Text);
                        socket.SendTo(buffer, point);
                        // The command's last character is at TextLength - 1, and each character is
                        // one byte in the ASCII buffer. With "*IDN?" the length is 5 and buffer[4]
                        // is '?', so a reply is awaited; a command not ending in '?' skips the
                        // receive.
                        int textLength = this.TextBoxScpiCmd.TextLength;
                        if (FormUDPSocketClient.QUESTION_MARK == buffer[textLength - 1])
                        {
                            buffer = new byte[FormUDPSocketClient.MAX_BUF_SIZE];
                            EndPoint endpoint = point;
                            // Blocks until a datagram arrives or the receive timeout elapses; a
                            // timeout raises a SocketException handled by the catch below.
                            socket.ReceiveFrom(buffer, ref endpoint);
                            this.TextBoxResponse.Text = Encoding.ASCII.GetString(buffer);
                            this.TextBoxResponse.Update();
                        }
                        socket.Close();
                        this.TextBoxStatus.Text = "Success";
                        this.TextBoxStatus.Update();
                        return;
                    }
                    // Reached only when the host field is filled but the command field is empty,
                    // because the send path returns early.
                    this.TextBoxStatus.Text = "SCPI command field is empty";
                    this.TextBoxStatus.Update();
                }
            }
            catch (Exception ex)
            {
                this.TextBoxResponse.Text = "none";
                this.TextBoxResponse.Update();
                this.TextBoxStatus.Text = ex.Message;
                this.TextBoxStatus.Update();
                // The socket is still null if the failure came before it was created, hence the
                // null-conditional close.
                socket?.Close();
            }
        }

        private void FormUDPSocketClient_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// With disposing true, the components container is released first, and the finally block
        /// still disposes the base form if that throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
                if (disposing)
                {
                    try
                    {
                        this.DisposeComponents();
                    }
                    finally
                    {
                        base.Dispose(true);
                    }
                }
                else
                {
                    base.Dispose(false);
                }
         }
    }
}
