using System;
using System.Linq;
using System.Windows.Forms;
using NorriZo.Framework.Basis.Connector;

namespace NorriZo.Framework.Basis.Forms
{
    /// <summary>
    /// Shows the newest version of this product that the module service lists, with its change
    /// log and update URL.
    /// </summary>
    public class FormUpdateNews : Form
    {
        private readonly TextBox textBoxNews;

        public FormUpdateNews()
        {
            textBoxNews = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };
            Controls.Add(textBoxNews);
            Size = new System.Drawing.Size(500, 350);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Update " + Application.ProductName;
        }

        protected override void OnLoad(EventArgs e)
        {
            // Only a module whose Name equals the product name exactly, case included, counts; if
            // several match, the first listed wins, and with none the no-news text is shown.
            ZalsalorModulInfo modul = ZalsalorModuleWeb.ZalsalorModule.FirstOrDefault(m => m.Name == Application.ProductName);
            textBoxNews.Text = modul == null
                ? "No compatible NEWS found"
                : "Version " + modul.LastVersion + Environment.NewLine + modul.ChangeLog + Environment.NewLine + modul.UpdateUrl;
            base.OnLoad(e);
        }
    }
}
