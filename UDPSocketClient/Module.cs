/*
 * Entry point: enables visual styles, runs the client form until it closes, then returns 0.
 */
using System.Windows.Forms;
using UDPSocketClient;

internal class Module
{
    [System.STAThread]
    internal static int Main(string[] args)
    {
        
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new FormUDPSocketClient());
        return 0;
    }
}
