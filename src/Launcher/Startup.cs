/*
 * Starts the desktop application: it checks for the Mono runtime, shows a gray splash only outside
 * Mono while a client session is built, then runs the message loop on the form held by
 * Client.client.
 */
namespace Launcher
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using LANSALOR;
    using LANSALOR.Splasher;

    internal static class Startup
    {
        internal static bool Ready;
        internal static Type MonoRuntimeType;
        internal static Client.ClientSession Session;
        internal static int StartupStatus;
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Ready = false;
            // Type.GetType returns null when no Mono.Runtime type can be found, so a non-null
            // result marks a Mono host.
            MonoRuntimeType = Type.GetType("Mono.Runtime");
            if (MonoRuntimeType != null)
            {
                Client.mono = true;
            }
            if (!Client.mono)
            {
                SplashForm.StartSplash(0, Color.Gray);
            }
            Session = new Client.ClientSession();
            if (!Client.mono)
            {
                // The splash covers only the session construction and closes before the main form
                // runs.
                SplashForm.CloseSplash();
            }
            Application.Run(Client.client.form);
        }
    }
}
