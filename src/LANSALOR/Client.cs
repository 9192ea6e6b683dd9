namespace LANSALOR
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// The running client: its main window, which opens a model and shows it with each rule's
    /// rate.
    /// </summary>
    public class Client
    {
        public static bool mono;
        public static Client client;
        public Form form;

        public class ClientSession
        {
            public ClientSession()
            {
                client = new Client();
                client.form = new ClientForm();
            }
        }
    }

    internal class ClientForm : Form
    {
        internal readonly TextBox view;
        /// <summary>
        /// Shows an error; a message box, which a test may replace so that it does not block.
        /// </summary>
        internal Action<string> showError;

        public ClientForm()
        {
            Text = "LANSALOR";
            Size = new Size(800, 600);
            view = new TextBox();
            view.Multiline = true;
            view.ReadOnly = true;
            view.WordWrap = false;
            view.ScrollBars = ScrollBars.Both;
            view.Dock = DockStyle.Fill;
            view.Font = new Font(FontFamily.GenericMonospace, 10);
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&Open...", null, (sender, e) => OpenWithDialog());
            menu.Items.Add(file);
            Controls.Add(view);
            Controls.Add(menu);
            MainMenuStrip = menu;
            showError = message => MessageBox.Show(this, message, "LANSALOR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void OpenWithDialog()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Open(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Reads the model file, compiles each rule's rate and shows the model followed by each
        /// rule's rate on the term. An error is shown in a message box, and the window keeps what
        /// it showed.
        /// </summary>
        internal void Open(string path)
        {
            try
            {
                Model model = ModelReader.Read(path);
                StringBuilder text = new StringBuilder(model.ToString());
                text.Append("\n----RATES :");
                long[] state = model.term.getConcentrations(model.symbols.table.Count);
                foreach (Rule r in model.rules)
                {
                    r.init(model.symbols);
                    text.Append("\n" + r.name + " : " + r.getRate(state).ToString(CultureInfo.InvariantCulture));
                }
                view.Text = text.ToString().Replace("\n", Environment.NewLine);
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }
    }
}
