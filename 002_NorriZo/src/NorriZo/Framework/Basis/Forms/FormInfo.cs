using NorriZo.Framework.Basis.Forms.ExceptionMessenger;
using NorriZo.Framework.Basis.Forms.Licensing;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Threading.Tasks;
using NorriZo.Framework.Basis.Connector;

namespace NorriZo.Framework.Basis.Forms
{
    /// <summary>
    /// Class information dialog.
    /// </summary>
    public class FormInfo : Form
    {
        /// <summary>
        /// _dbPath is handed to FormLicense and, in the short constructor, decides whether the
        /// license button is visible. _license is passed by ref to LicenseInput. A null
        /// _leistungsStufen selects the plain license dialog.
        /// </summary>
        private string _dbPath;
        private int _license;
        private string _programmName;
        private Dictionary<string, int> _leistungsStufen = null;

        /// <summary>
        /// Runs the short constructor first, so lizenzPfad becomes _dbPath and the version check
        /// has already started before these fields are set. The license button is then shown even
        /// when lizenzPfad is empty.
        /// </summary>
        public FormInfo(Dictionary<string, int> leistungsStufen, int license, string programmName, string lizenzPfad)
            : this(lizenzPfad)
        {
            this._leistungsStufen = leistungsStufen;
            this._license = license;
            this._programmName = programmName;
            labelLicense.Visible = true;
        }

        /// <summary>
        /// Matches UpdateNews so that it can be passed to BeginInvoke.
        /// </summary>
        private delegate void VersionCheckCallback(string value);

        public FormInfo(string DbPath = null)
        {
            InitializeComponent();
            // AssemblyTitle returns Application.ProductName, so the title reads "Über" followed by
            // the product name.
            this.Text = string.Format("Über {0}", AssemblyTitle);
            this.labelProductName.Text = Application.ProductName;
            this.labelVersion.Text = AssemblyVersion;
            this.labelCopyright.Text = AssemblyCopyright + " " + DateTime.Now.Year + " " + AssemblyCompany;
            _dbPath = DbPath;

            labelLicense.Visible = !string.IsNullOrEmpty(_dbPath);
                        

            // The task runs on a thread-pool thread and the constructor does not wait for it, so
            // the dialog appears while the check is still running.
            Task t = new Task(CheckNews);
            t.Start();
        }

        private void CheckNews()
        {
            // UpdateNews treats a null result as "no newer version" and any other string as one
            // found.
            var neueVersion = ZalsalorModuleWeb.CheckNewerVersion(Application.ProductName, AssemblyVersion);
            UpdateNews(neueVersion);
        }

        /// <summary>
        /// Führt Thread unabhängige Aufgabe in der Form aus.
        /// </summary>
        private void UpdateNews(string version)
        {
            // When called from the worker thread, InvokeRequired is true, so the call is queued to
            // the UI thread and returns at once. The queued call comes back in with InvokeRequired
            // false and updates the controls.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new VersionCheckCallback(UpdateNews), new object[] { version });
                return;
            }

            // A version string hides the waiting label and reveals the update button; null
            // replaces the waiting text with a no-news message.
            if (version != null)
            {
                labelNoNews.Visible = false;
                buttonStartMSInstaller.Visible = true;
            }
            else
            {
                labelNoNews.Visible = true;
                labelNoNews.Text = "No compatible NEWS found";
                buttonStartMSInstaller.Visible = false;
            }
        }

        #region Assemblyattribute-Zugriff

        public string AssemblyTitle
        {
            get
            {   
                return Application.ProductName;
            }
        }

        /// <summary>
        /// Application.ProductVersion describes the running application and is also sent to the
        /// version check. It can differ from the attribute-based properties below.
        /// </summary>
        public string AssemblyVersion
        {
            get { return Application.ProductVersion; }
        }

        public string AssemblyDescription
        {
            get
            {
                // GetExecutingAssembly is the assembly holding FormInfo, not necessarily the
                // running application. A missing attribute yields an empty string, and the next
                // three properties follow the same pattern.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion

        /// <summary>
        /// Wired to both the help button and the offers link label. Any exception from ShowHelp is
        /// replaced by an information box captioned with AssemblyProduct.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                Help.ShowHelp(this, "http://www.zalsalor-soft.de/Seiten/Systeme2/Download/Downloads.html");
            }
            catch
            { 
                MessageBox.Show(
                    "Die Hilfedatei für dieses Programm konnte nicht geöffnet werden.",
                    AssemblyProduct,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information); }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                Help.ShowHelp(this, "http://www.zalsalor-soft.de/Hilfedateien_nach_Produkten/SERVICES.htm#InterfaceOnBasis" );
            }
            catch
            {
                MessageBox.Show(
                    "Die Hilfedatei für das Framework konnte nicht geöffnet werden.",
                    AssemblyProduct,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// parOKButton also carries DialogResult OK, which closes a modal dialog by itself; Close
        /// additionally covers a dialog opened with Show.
        /// </summary>
        private void parOKButton_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// labelLicense carries DialogResult OK, so a modal FormInfo closes once this handler and
        /// any dialog it opens have returned.
        /// </summary>
        private void labelLicense_Click(object sender, EventArgs e)
        {
            if (_leistungsStufen != null) {
                FormLicense lic = new FormLicense(this._dbPath, null, this._programmName);
                var productVersion = Assembly.GetExecutingAssembly().GetName().Version;
                string versionMunor = productVersion.Major.ToString() + "." + productVersion.Minor.ToString() + "." + productVersion.Build.ToString();

                bool result = lic.LicenseInput(this._programmName, versionMunor, "", ref _license, _leistungsStufen);

            } else {
                FormLicense cr = new FormLicense(this._dbPath, null, null);
                cr.StartPosition = FormStartPosition.CenterParent;
                // Only an OK result is checked, and an expiry message follows when the license
                // then reports itself as not valid.
                if (cr.ShowDialog() == DialogResult.OK)
                {
                    if (!cr.IsValid)
                    {
                        DialogResult result = MessageBox.Show("ACHTUNG: Ihre Lizenz ist abgelaufen. Bitte setzen Sie sich mit dem Zalsalor-Team in Verbindung (http://www.zalsalor-soft.de).");
                    }
                }
            }
        }

        /// <summary>
        /// Aufruf des ExceptionHandler
        /// </summary>
        private void buttonStartExceptionHandler_Click(object sender, EventArgs e)
        {
            using FBHandler eh = new FBHandler();
            // The using declaration disposes eh when the handler ends, after the modal ShowDialog
            // has returned.
            eh.ApplicationName = Application.ProductName;
            eh.ShowDialog();
        }

        /// <summary>
        /// Aufruf NewsDialog, das vom Download unabhängig ist
        /// </summary>
        private void buttonStartMSInstaller_Click(object sender, EventArgs e)
        {
            // Exceptions from creating or showing the update dialog are shown under a fixed
            // caption instead of reaching the caller.
            try
            {
                using FormUpdateNews news = new FormUpdateNews();
                news.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fehler bei der Update-Prüfung");
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form Designer generierter Code

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.SplitContainer ContainerMain;
        private System.Windows.Forms.Button parHelpButton;
        private System.Windows.Forms.Button parOKButton;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label labelCopyright;
        private System.Windows.Forms.Label labelReleaseInfo;
        private System.Windows.Forms.Label labelDisclaimer;
        private System.Windows.Forms.Label labelLinkSuppOffers;
        private System.Windows.Forms.Label labelLinkSuppReq;
        /// <summary>
        /// Despite its name this is a Button; the designer hides it and the constructors decide
        /// whether to show it.
        /// </summary>
        private System.Windows.Forms.Button labelLicense;
        private System.Windows.Forms.Button buttonStartExceptionHandler;
        /// <summary>
        /// Public, so callers can overwrite the version and product name text after construction.
        /// </summary>
        public System.Windows.Forms.Label labelVersion;
        public System.Windows.Forms.Label labelProductName;
        private System.Windows.Forms.Label labelCredits;
        /// <summary>
        /// Stays hidden until UpdateNews receives a version, while labelNoNews shows waiting text.
        /// </summary>
        private System.Windows.Forms.Button buttonStartMSInstaller;
        private System.Windows.Forms.Label labelNoNews;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormInfo));
            this.ContainerMain = new System.Windows.Forms.SplitContainer();
            this.buttonStartMSInstaller = new System.Windows.Forms.Button();
            this.labelNoNews = new System.Windows.Forms.Label();
            this.labelLinkSuppOffers = new System.Windows.Forms.Label();
            this.labelLinkSuppReq = new System.Windows.Forms.Label();
            this.labelDisclaimer = new System.Windows.Forms.Label();
            this.labelReleaseInfo = new System.Windows.Forms.Label();
            this.labelCredits = new System.Windows.Forms.Label();
            this.labelCopyright = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelProductName = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.buttonStartExceptionHandler = new System.Windows.Forms.Button();
            this.labelLicense = new System.Windows.Forms.Button();
            this.parHelpButton = new System.Windows.Forms.Button();
            this.parOKButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.ContainerMain)).BeginInit();
            this.ContainerMain.Panel1.SuspendLayout();
            this.ContainerMain.Panel2.SuspendLayout();
            this.ContainerMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // ContainerMain
            // 
            this.ContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ContainerMain.IsSplitterFixed = true;
            this.ContainerMain.Location = new System.Drawing.Point(9, 9);
            this.ContainerMain.Name = "ContainerMain";
            this.ContainerMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // ContainerMain.Panel1
            // 
            this.ContainerMain.Panel1.BackColor = System.Drawing.Color.White;
            this.ContainerMain.Panel1.Controls.Add(this.buttonStartMSInstaller);
            this.ContainerMain.Panel1.Controls.Add(this.labelNoNews);
            this.ContainerMain.Panel1.Controls.Add(this.labelLinkSuppOffers);
            this.ContainerMain.Panel1.Controls.Add(this.labelLinkSuppReq);
            this.ContainerMain.Panel1.Controls.Add(this.labelDisclaimer);
            this.ContainerMain.Panel1.Controls.Add(this.labelReleaseInfo);
            this.ContainerMain.Panel1.Controls.Add(this.labelCredits);
            this.ContainerMain.Panel1.Controls.Add(this.labelCopyright);
            this.ContainerMain.Panel1.Controls.Add(this.labelVersion);
            this.ContainerMain.Panel1.Controls.Add(this.labelProductName);
            this.ContainerMain.Panel1.Controls.Add(this.pictureBox1);
            this.ContainerMain.Panel1.ImeMode = System.Windows.Forms.ImeMode.On;
            this.ContainerMain.Panel1.Margin = new System.Windows.Forms.Padding(1);
            // 
            // ContainerMain.Panel2
            // 
            this.ContainerMain.Panel2.Controls.Add(this.buttonStartExceptionHandler);
            this.ContainerMain.Panel2.Controls.Add(this.labelLicense);
            this.ContainerMain.Panel2.Controls.Add(this.parHelpButton);
            this.ContainerMain.Panel2.Controls.Add(this.parOKButton);
            this.ContainerMain.Size = new System.Drawing.Size(299, 347);
            this.ContainerMain.SplitterDistance = 313;
            this.ContainerMain.SplitterWidth = 1;
            this.ContainerMain.TabIndex = 0;
            // 
            // buttonStartMSInstaller
            // 
            this.buttonStartMSInstaller.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonStartMSInstaller.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.buttonStartMSInstaller.Location = new System.Drawing.Point(18, 279);
            this.buttonStartMSInstaller.Name = "buttonStartMSInstaller";
            this.buttonStartMSInstaller.Size = new System.Drawing.Size(216, 23);
            this.buttonStartMSInstaller.TabIndex = 11;
            this.buttonStartMSInstaller.Text = "Suche nach Produkt-Updates";
            this.buttonStartMSInstaller.UseVisualStyleBackColor = true;
            this.buttonStartMSInstaller.Visible = false;
            this.buttonStartMSInstaller.Click += new System.EventHandler(this.buttonStartMSInstaller_Click);
            // 
            // labelNoNews
            // 
            this.labelNoNews.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNoNews.AutoSize = true;
            this.labelNoNews.Location = new System.Drawing.Point(60, 291);
            this.labelNoNews.Name = "labelNoNews";
            this.labelNoNews.Size = new System.Drawing.Size(155, 13);
            this.labelNoNews.TabIndex = 10;
            this.labelNoNews.Text = "... noch werden nach Updates ...";
            // 
            // labelLinkSuppOffers
            // 
            this.labelLinkSuppOffers.AutoSize = true;
            this.labelLinkSuppOffers.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelLinkSuppOffers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLinkSuppOffers.ForeColor = System.Drawing.Color.RoyalBlue;
            this.labelLinkSuppOffers.Location = new System.Drawing.Point(65, 253);
            this.labelLinkSuppOffers.Name = "dbServerNameLabel";
            this.labelLinkSuppOffers.Size = new System.Drawing.Size(141, 13);
            this.labelLinkSuppOffers.TabIndex = 9;
            this.labelLinkSuppOffers.Text = "http://www.zalsalor-soft.de/Seiten/Systeme2/Download/Downloads.html";
            this.labelLinkSuppOffers.Click += new System.EventHandler(this.button1_Click);
            // 
            // labelLinkSuppReq
            // 
            this.labelLinkSuppReq.AutoSize = true;
            this.labelLinkSuppReq.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelLinkSuppReq.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLinkSuppReq.ForeColor = System.Drawing.Color.RoyalBlue;
            this.labelLinkSuppReq.Location = new System.Drawing.Point(65, 240);
            this.labelLinkSuppReq.Name = "passwordLabel";
            this.labelLinkSuppReq.Size = new System.Drawing.Size(109, 13);
            this.labelLinkSuppReq.TabIndex = 8;
            this.labelLinkSuppReq.Text = "Support-Angebote";
            this.labelLinkSuppReq.Click += new System.EventHandler(this.button2_Click);
            // 
            // labelDisclaimer
            // 
            this.labelDisclaimer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDisclaimer.Location = new System.Drawing.Point(65, 201);
            this.labelDisclaimer.Name = "customDbUserIdLabel";
            this.labelDisclaimer.Size = new System.Drawing.Size(177, 41);
            this.labelDisclaimer.TabIndex = 7;
            this.labelDisclaimer.Text = "Weitere Informationen zum Support finden Sie in der Hilfedatei der SERVICES.";
            // 
            // labelReleaseInfo
            // 
            this.labelReleaseInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelReleaseInfo.Location = new System.Drawing.Point(15, 162);
            this.labelReleaseInfo.Name = "serverInstanceLabel";
            this.labelReleaseInfo.Size = new System.Drawing.Size(92, 104);
            this.labelReleaseInfo.TabIndex = 6;
            this.labelReleaseInfo.Text = "Mit dem Erwerb dieser Software gewährt DATEV dem Kunden ein Recht zur Nutzung auf Dauer. ";
            // 
            // labelCredits
            // 
            this.labelCredits.AutoSize = true;
            this.labelCredits.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelCredits.Location = new System.Drawing.Point(15, 122);
            this.labelCredits.Name = "labelCredits";
            this.labelCredits.Size = new System.Drawing.Size(42, 13);
            this.labelCredits.TabIndex = 5;
            this.labelCredits.Text = "label3";
            // 
            // labelCopyright
            // 
            this.labelCopyright.AutoSize = true;
            this.labelCopyright.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelCopyright.Location = new System.Drawing.Point(15, 138);
            this.labelCopyright.Name = "labelCopyright";
            this.labelCopyright.Size = new System.Drawing.Size(54, 13);
            this.labelCopyright.TabIndex = 3;
            this.labelCopyright.Text = "Copyright";
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelVersion.Location = new System.Drawing.Point(63, 122);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(42, 13);
            this.labelVersion.TabIndex = 2;
            this.labelVersion.Text = "label3";
            // 
            // labelProductName
            // 
            this.labelProductName.AutoSize = true;
            this.labelProductName.Font = new System.Drawing.Font("Microsoft Sans Serif", 17.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelProductName.Location = new System.Drawing.Point(13, 94);
            this.labelProductName.Name = "labelProductName";
            this.labelProductName.Size = new System.Drawing.Size(148, 28);
            this.labelProductName.TabIndex = 1;
            this.labelProductName.Text = "ProductName";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.InitialImage")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(299, 86);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // buttonStartExceptionHandler
            // 
            this.buttonStartExceptionHandler.Location = new System.Drawing.Point(144, 2);
            this.buttonStartExceptionHandler.Name = "buttonStartExceptionHandler";
            this.buttonStartExceptionHandler.Size = new System.Drawing.Size(75, 23);
            this.buttonStartExceptionHandler.TabIndex = 3;
            this.buttonStartExceptionHandler.Text = "Fehler lesen";
            this.buttonStartExceptionHandler.UseVisualStyleBackColor = true;
            this.buttonStartExceptionHandler.Click += new System.EventHandler(this.buttonStartExceptionHandler_Click);
            // 
            // labelLicense
            // 
            this.labelLicense.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.labelLicense.Location = new System.Drawing.Point(63, 2);
            this.labelLicense.Name = "labelLicense";
            this.labelLicense.Size = new System.Drawing.Size(75, 23);
            this.labelLicense.TabIndex = 2;
            this.labelLicense.Text = "Lizenz";
            this.labelLicense.UseVisualStyleBackColor = true;
            this.labelLicense.Visible = false;
            this.labelLicense.Click += new System.EventHandler(this.labelLicense_Click);
            // 
            // parHelpButton
            // 
            this.parHelpButton.Location = new System.Drawing.Point(224, 2);
            this.parHelpButton.Name = "parHelpButton";
            this.parHelpButton.Size = new System.Drawing.Size(75, 23);
            this.parHelpButton.TabIndex = 1;
            this.parHelpButton.Text = "&Hilfe";
            this.parHelpButton.UseVisualStyleBackColor = true;
            this.parHelpButton.Click += new System.EventHandler(this.button1_Click);
            // 
            // parOKButton
            // 
            this.parOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.parOKButton.Location = new System.Drawing.Point(3, 2);
            this.parOKButton.Name = "parOKButton";
            this.parOKButton.Size = new System.Drawing.Size(54, 23);
            this.parOKButton.TabIndex = 0;
            this.parOKButton.Text = "OK";
            this.parOKButton.UseVisualStyleBackColor = true;
            this.parOKButton.Click += new System.EventHandler(this.parOKButton_Click);
            // 
            // FormInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(317, 365);
            this.Controls.Add(this.ContainerMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormInfo";
            this.Padding = new System.Windows.Forms.Padding(9);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FormInfo";
            this.ContainerMain.Panel1.ResumeLayout(false);
            this.ContainerMain.Panel1.PerformLayout();
            this.ContainerMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ContainerMain)).EndInit();
            this.ContainerMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
