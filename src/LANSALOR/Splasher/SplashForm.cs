/*
 * Keeps a borderless name window on its own thread for at least a minimum time. StartSplash
 * records the earliest close time and starts the window's message loop; CloseSplash, which must
 * come after it, waits for the window to be shown, sleeps out the time left, closes it and waits
 * for its thread.
 */
namespace LANSALOR.Splasher
{
    using System;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// A borderless window with the program's name, shown on a thread of its own while the
    /// session is built.
    /// </summary>
    public class SplashForm : Form
    {
        private static SplashForm splash;
        private static Thread thread;
        private static DateTime closeNoEarlierThan;
        /// <summary>
        /// Set once the form is shown, so CloseSplash never touches splash before it exists.
        /// </summary>
        private static readonly ManualResetEvent shown = new ManualResetEvent(false);

        private SplashForm(Color background)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            Size = new Size(400, 200);
            BackColor = background;
            Label name = new Label();
            name.Text = "LANSALOR";
            name.Dock = DockStyle.Fill;
            name.TextAlign = ContentAlignment.MiddleCenter;
            name.ForeColor = Color.White;
            name.Font = new Font(FontFamily.GenericSansSerif, 28, FontStyle.Bold);
            Controls.Add(name);
            Shown += (sender, e) => shown.Set();
        }

        /// <summary>
        /// Shows the splash; it stays at least the given number of milliseconds.
        /// </summary>
        public static void StartSplash(int minimumMilliseconds, Color background)
        {
            closeNoEarlierThan = DateTime.Now.AddMilliseconds(minimumMilliseconds);
            thread = new Thread(() =>
            {
                splash = new SplashForm(background);
                Application.Run(splash);
            });
            thread.IsBackground = true;
            // Windows Forms needs a single-threaded apartment; as a background thread it does not
            // keep the process alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void CloseSplash()
        {
            shown.WaitOne();
            TimeSpan left = closeNoEarlierThan - DateTime.Now;
            if (left > TimeSpan.Zero)
            {
                Thread.Sleep(left);
            }
            // Close has to run on the thread that owns the form; closing it ends Application.Run,
            // which lets Join return.
            splash.Invoke(new MethodInvoker(splash.Close));
            thread.Join();
        }
    }
}
