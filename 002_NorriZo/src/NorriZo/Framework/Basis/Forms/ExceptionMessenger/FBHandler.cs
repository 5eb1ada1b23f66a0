using System;
using System.IO;
using System.Windows.Forms;

namespace NorriZo.Framework.Basis.Forms.ExceptionMessenger
{
    /// <summary>
    /// Error report dialog: shows the error log of an application, the file that Logger writes
    /// into the user's application data folder.
    /// </summary>
    public class FBHandler : Form
    {
        private readonly TextBox textBoxLog;

        public FBHandler()
        {
            textBoxLog = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };
            Controls.Add(textBoxLog);
            Size = new System.Drawing.Size(600, 400);
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// The application whose log is shown.
        /// </summary>
        public string ApplicationName { get; set; }

        public string LogFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationName + ".log"); }
        }

        protected override void OnLoad(EventArgs e)
        {
            Text = "Fehlerbericht " + ApplicationName;
            textBoxLog.Text = File.Exists(LogFile) ? File.ReadAllText(LogFile) : "";
            base.OnLoad(e);
        }
    }
}
