/*
 * A Windows Forms dialog that reads, shows, checks and stores a license record kept as XML in a
 * file named after the product with extension .LZB, in the folder given to the constructor. The
 * constructor and the ProductName setter load that file into the text boxes. LicenseInput shows
 * the dialog modally, writes the edited values through SaveLicense (which first copies the old
 * file to .BAK) and then checks them. CheckLicense looks at the serial's last dash-separated part:
 * three characters or fewer count as a numeric level checked through the ref overload, longer ones
 * mean the whole serial is compared by CheckLicense_. CheckLicense_ calls CheckLocal, which
 * compares a weighted character sum of the inputs with the number in the serial.
 */
using Support;
using NorriZo.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace NorriZo.Framework.Basis.Forms.Licensing
{
    using NorriZo.Framework.Basis.Forms.Licensing.LicenseCheck;
    using System.Collections.Generic;
    using System.Linq;

    public class FormLicense : Form
    {
        /// <summary>
        /// Optional level provider; CheckLicense reports the level it finds to it, and the ref
        /// overload appends its level name to the program name before checking.
        /// </summary>
        private LicenseCheck.ILicenseLevel _licenseLevel;

        private GroupBox groupBox1;

        private Label label_Kanzleiname;

        private Label label_tel;

        private Label label2;

        private Label label3;

        private Button button_OK;

        private Button button_Abort;

        public TextBox textBoxLizenznummer;

        public TextBox textBox_Kanzleiname;

        public TextBox textBox_Standort;

        public TextBox textBox_Programmname;

        private string _sProductVersion = System.Windows.Forms.Application.ProductVersion.Substring(0, System.Windows.Forms.Application.ProductVersion.LastIndexOf('.'));

        /// <summary>
        /// Default product name, replaced by the constructor's produktName or the ProductName
        /// setter; it forms both license file names.
        /// </summary>
        private string _sProductName = AppTexts.AppProductName;

        private readonly string _sLizenzpfad = NorriZo.Properties.Settings.Default.Lizensierungspfad;

        private GroupBox groupBox2;

        private Panel panel1;

        /// <summary>
        /// Joins the program name and the level name in the ref CheckLicense overload.
        /// </summary>
        private readonly char LICENSE_SEPARATOR_SPACE = ' ';

        /// <summary>
        /// Splits the serial; its last part is either a short level number or the checksum, and
        /// CheckLocal also uses it to split off an expiry prefix.
        /// </summary>
        private readonly char LICENSE_SEPARATOR = '-';

        /// <summary>
        /// Folder of the license files, stored by the constructor without a trailing backslash so
        /// the file paths below get a single separator.
        /// </summary>
        private string _path = string.Empty;

        public NumericUpDown nudLicenseCount;
        private Label label1;

        private IContainer components = null;

        /// <summary>
        /// E.g. folder "X" and product "P" give "X\P.LZB"; changing ProductName changes which file
        /// is read and written.
        /// </summary>
        private string _filePath => _path + "\\" + ProductName + ".LZB";

        /// <summary>
        /// Receives a copy of the previous license file each time SaveLicense writes a new one.
        /// </summary>
        private string _filePathBak => _path + "\\" + ProductName + ".BAK";

        /// <summary>
        /// Uses the CheckLicense overload without a record, so each read reloads the file from
        /// disk.
        /// </summary>
        public bool IsValid => CheckLicense(ProductName, ProductVersion, EmbeddedData.cp(13504));

        // 
        // SetIcon
        // 
        public void SetIcon(Icon ico)
        {
            // Shows the given icon in the title bar and lists the form on the taskbar.
            this.Icon = ico;
            this.ShowIcon = true;
            this.ShowInTaskbar = true;
        }

        // 
        // LicenseInput
        // 
        public bool LicenseInput(string sProgramName, string sVersion, string sLocation, ref int iLicense, Dictionary<string, int> leistungsStufen)
        {
            string[] sSeparator = null;
            LicenseCheck.License iLicenseCount = null;

            // Load_ never leaves the record null and raises a count of 0 to 1, so the fields below
            // can be read straight away.
            Load_(ref iLicenseCount);

            if (iLicenseCount.LicenseSN != null)
            {
                // Only a serial with exactly three dash parts, e.g. "AB-CD-5", sets iLicense (here
                // to 5) before the dialog opens; other shapes leave the caller's value.
                sSeparator = iLicenseCount.LicenseSN.Split(LICENSE_SEPARATOR);
                if (sSeparator.Length == 3)
                    iLicense = int.Parse(sSeparator[sSeparator.Length - 1]);
            }

            this.textBox_Programmname.Text = sProgramName;
            this.textBox_Standort.Text = sLocation;
            this.textBox_Kanzleiname.Text = iLicenseCount.CompanyName;
            this.nudLicenseCount.Value = iLicenseCount.LicenseCount;
            this.textBoxLizenznummer.Text = iLicenseCount.LicenseSN;

            // Level check boxes and the count panel are built only when levels are given;
            // otherwise the form keeps its designer height.
            if (leistungsStufen != null && leistungsStufen.Count > 0)
            {
                LoadLevelUI(iLicense, leistungsStufen, iLicenseCount.LicenseCount);
            }

            // button_OK has DialogResult.OK, so its Click handler runs before this branch and may
            // already have saved a long serial.
            if (ShowDialog() == DialogResult.OK)
            {
                iLicenseCount.CompanyName = this.textBox_Kanzleiname.Text;
                iLicenseCount.LicenseCount = Convert.ToInt32(this.nudLicenseCount.Value);
                iLicenseCount.LicenseSN = this.textBoxLizenznummer.Text;
                SaveLicense(iLicenseCount);

                // Only level serials (last part of three characters or fewer) are checked here;
                // for others the method returns true with no further message.
                if (iLicenseCount.LicenseSN.Split(LICENSE_SEPARATOR)[iLicenseCount.LicenseSN.Split(LICENSE_SEPARATOR).Length - 1].Length <= 3)
                {
                    sSeparator = iLicenseCount.LicenseSN.Split(LICENSE_SEPARATOR);
                    iLicense = int.Parse(sSeparator[sSeparator.Length - 1]);
                    // The ref overload reloads the file just saved, and the level must also be
                    // greater than zero.
                    if (CheckLicense(sProgramName, sVersion, sLocation, ref iLicense) && Convert.ToInt64(iLicense) > Convert.ToInt64(0))
                    {
                        MessageBox.Show(string.Format(EmbeddedData.cp(13511), sProgramName), EmbeddedData.cp(13653), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return true;
                    }
                    // A failed level check removes the saved file, so the next load gives an empty
                    // record; the method still returns true below because the dialog ended with
                    // OK.
                    System.IO.File.Delete(_filePath);
                    MessageBox.Show(EmbeddedData.cp(13668), EmbeddedData.cp(13653), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Benutzeroberfläche für Leistungsstufen erstellen.
        /// </summary>
        /// <param name="iLicense"></param>
        /// <param name="leistungsStufen"></param>
        private void LoadLevelUI(int iLicense, Dictionary<string, int> leistungsStufen, int countLicense)
        {
            // y offset of the next check box inside groupBox2, starting below its caption; each
            // box adds 24 pixels to both this offset and the group height.
            int i = 20;
            this.groupBox2.Top = this.groupBox1.Top + this.groupBox1.Height + 5;

            foreach (var item in leistungsStufen)
            {
                CheckBox cbx = new CheckBox();
                cbx.Text = item.Key;
                // A level is ticked when its value shares any bit with iLicense, e.g. iLicense 5
                // ticks levels with values 1 and 4 but not 2; the boxes are read-only.
                if (Convert.ToDouble(iLicense & item.Value) > 0) { cbx.Checked = true; }
                cbx.Enabled = false;
                cbx.Left = 10;
                cbx.Top = i;
                cbx.AutoSize = true;
                groupBox2.Controls.Add(cbx);
                groupBox2.Height += 24;
                i += 24;
            }

            this.groupBox2.Visible = true;
            this.Height = this.Height + this.groupBox2.Height + 5;

            // Load_ raises a stored count of 0 to 1, so the panel shows unless the file holds a
            // negative count; the form grows by the panel height plus a 5 pixel gap.
            if (countLicense > 0)
            {
                this.panel1.Top = this.groupBox2.Top + this.groupBox2.Height + 5;
                this.panel1.Enabled = true;
                this.panel1.Visible = true;
                this.Height = this.Height + this.panel1.Height + 5;
            }
        }

        /// <summary>
        /// Prüfung der Lizenz
        /// </summary>
        /// <param name="sProgramName"></param>
        /// <param name="sVersion"></param>
        /// <param name="sLocation"></param>
        /// <param name="KanzleiName"></param>
        /// <param name="LZB"></param>
        /// <param name="xorLZB"></param>
        /// <returns></returns>
        private bool CheckLocal(string sProgramName, string sVersion, string sLocation, string KanzleiName, string LZB, string xorLZB)
        {
            // Stays empty when xorLZB has no prefix, so the last summing loop adds nothing.
            string sTicksAuf = "";

            if (xorLZB == null) return false;

            // A prefix is split off only when the dash follows at least one character, e.g. "A-B"
            // gives sTicksAuf "A" and xorLZB "B"; a leading dash leaves xorLZB whole.
            if (xorLZB.IndexOf(this.LICENSE_SEPARATOR) > 0)
            {
                sTicksAuf = xorLZB.Substring(0, xorLZB.IndexOf(this.LICENSE_SEPARATOR));
                xorLZB = xorLZB.Substring(sTicksAuf.Length + 1);

                try
                {
                    // The prefix plus one, divided by 17, is compared with today's date in
                    // DateTime ticks; once today is later the license fails, and an unparsable
                    // prefix fails too.
                    double dTicksAuf = Convert.ToDouble(decimal.Parse(sTicksAuf) + decimal.One) / 17;
                    double dNow = System.DateTime.Now.Date.Ticks;
                    if (dNow > dTicksAuf) { return false; /* Datum Prüfung */ }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            #region Chars zählen
            // Each input adds weight times (character code modulo 255 minus a position offset),
            // e.g. 'A' (65) as first character of sProgramName adds 123 * (65 % 255) = 7995;
            // changing any weight, modulus or input order changes every expected number.
            int iTotal = 0;

            for (int I = 0; I <= sProgramName.Length - 1; I = I + 1)
                iTotal = iTotal + 123 * (Convert.ToInt32(sProgramName[I]) % (255 - I % 7));

            for (int I = 0; I <= sVersion.Length - 1; I = I + 1)
                iTotal = iTotal + 34 * (Convert.ToInt32(sVersion[I]) % (255 - I % 6));

            for (int I = 0; I <= sLocation.Length - 1; I = I + 1)
                iTotal = iTotal + 56 * (Convert.ToInt32(sLocation[I]) % (255 - I % 4));

            for (int I = 0; I <= KanzleiName.Length - 1; I = I + 1)
                iTotal = iTotal + 67 * (Convert.ToInt32(KanzleiName[I]) % (255 - I % 3));

            for (int I = 0; I <= LZB.Length - 1; I = I + 1)
                iTotal = iTotal + 78 * (Convert.ToInt32(LZB[I]) % (255 - I % 2));

            for (int I = 0; I <= sTicksAuf.Length - 1; I = I + 1)
                iTotal = iTotal + 89 * (Convert.ToInt32(sTicksAuf[I]) % (255 - I % 5));

            // The final value is |iTotal * 1234 - 1|, e.g. iTotal 10 gives 12339.
            iTotal = Math.Abs(iTotal * 1234 - 1);
            #endregion

            try
            {
                // The rest of xorLZB must parse as an int equal to the sum; non-numeric text
                // returns false.
                return iTotal == int.Parse(xorLZB);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the license from file.
        /// </summary>
        /// <param name="licenese">The licenese.</param>
        private void Load_(ref LicenseCheck.License licenese)
        {
            StreamReader lizenzdatei = null;
            try
            {
                // A fresh record replaces the caller's before reading; if the file is missing or
                // does not parse, an empty record is used instead.
                licenese = new LicenseCheck.License();
                XmlSerializer serializer = new XmlSerializer(licenese.GetType());
                lizenzdatei = new StreamReader(_filePath);
                licenese = (LicenseCheck.License)serializer.Deserialize(lizenzdatei);
            }
            catch (Exception)
            {
                licenese = new LicenseCheck.License();
            }
            finally
            {
                // In both cases a count of 0 becomes 1, and the reader is closed even after a
                // failure.
                if (licenese.LicenseCount == 0)
                    licenese.LicenseCount = 1;
                if (lizenzdatei != null)
                    lizenzdatei.Close();
            }
        }

        /// <summary>
        /// Prüfung der Lizenz
        /// </summary>
        /// <param name="sProgramName"></param>
        /// <param name="sVersion"></param>
        /// <param name="sLocation"></param>
        /// <param name="iLicense"></param>
        /// <returns></returns>
        public bool CheckLicense(string sProgramName, string sVersion, string sLocation, LicenseCheck.License iLicense = null)
        {
            bool ok = false;
            // Without a record passed in, the stored file is read.
            if (iLicense == null)
                Load_(ref iLicense);

            // E.g. "ABC-12" is a level serial with level 12; a null serial or a last part longer
            // than three characters goes to the else branch, where a null serial makes CheckLocal
            // return false.
            if (iLicense.LicenseSN != null && iLicense.LicenseSN.Split(LICENSE_SEPARATOR)[iLicense.LicenseSN.Split(LICENSE_SEPARATOR).Length - 1].Length <= 3)
            {
                string[] sSeparator = iLicense.LicenseSN.Split(LICENSE_SEPARATOR);
                int iLicense_ = int.Parse(sSeparator[sSeparator.Length - 1]);
                if (iLicense.LicenseCount == 0) { iLicense.LicenseCount = 1; }
                // The ref overload checks the record it loads from the file, not the one passed
                // here.
                ok = CheckLicense(sProgramName, sVersion, sLocation, ref iLicense_);
                if (_licenseLevel != null)
                {
                    _licenseLevel.CurrentLicenseLevel = iLicense_;
                }
            }
            else
            {
                // This call fills the location slot with the company name, passes an empty company
                // name and an embedded string as LZB; sLocation is not used on this path, and the
                // level is reported as 0.
                ok = CheckLicense_(sProgramName, sVersion, iLicense.CompanyName, "", EmbeddedData.cp(13504), iLicense.LicenseSN);
                if (_licenseLevel != null)
                {
                    _licenseLevel.CurrentLicenseLevel = 0;
                }
            }
            return ok;
        }

        /// <summary>
        /// Prüfung der Lizenz
        /// </summary>
        /// <param name="sProgramName"></param>
        /// <param name="sVersion"></param>
        /// <param name="sLocation"></param>
        /// <param name="lizenzStufe"></param>
        /// <returns></returns>
        public bool CheckLicense(string sProgramName, string sVersion, string sLocation, ref int lizenzStufe)
        {
            LicenseCheck.License iLicenseCount = null;

            // This overload always reads the stored file and ignores any record in memory.
            Load_(ref iLicenseCount);

            var sSeperator = iLicenseCount.LicenseSN.Split(LICENSE_SEPARATOR);
            lizenzStufe = int.Parse(sSeperator[sSeperator.Length - 1]);
            if (this._licenseLevel != null)
            {
                // E.g. program "Prog" with level name "Pro" becomes "Prog Pro".
                sProgramName = sProgramName + LICENSE_SEPARATOR_SPACE + this._licenseLevel.GetLizensStufe(lizenzStufe);
            }
            // Drops the level part, e.g. "X-Y-3" gives "X-Y", which CheckLocal splits into prefix
            // "X" and checksum "Y".
            string licenseRaw = iLicenseCount.LicenseSN.Substring(0, iLicenseCount.LicenseSN.LastIndexOf(LICENSE_SEPARATOR));
            return CheckLicense_(sProgramName, sVersion, sLocation, iLicenseCount.CompanyName, EmbeddedData.cp(6087), licenseRaw);
        }

        /// <summary>
        /// Prüfung der Lizenz
        /// </summary>
        /// <param name="sProgramName"></param>
        /// <param name="sVersion"></param>
        /// <param name="sLocation"></param>
        /// <param name="KanzleiName"></param>
        /// <param name="LZB"></param>
        /// <param name="xorLZB"></param>
        /// <returns></returns>
        private bool CheckLicense_(string sProgramName, string sVersion, string sLocation, string KanzleiName, string LZB, string xorLZB)
        {
            // A version with more than two dot parts is rebuilt from its first two parts joined by
            // an embedded string, e.g. "2.5.1" becomes "2", that string and "5".
            if (sVersion.Split('.').Length > 2)
            {
                sVersion = sVersion.Split('.')[0] + EmbeddedData.cp(8429) + sVersion.Split('.')[1];
            }
            if (CheckLocal(sProgramName, sVersion, sLocation, KanzleiName, LZB, xorLZB))
            {
                return true;
            }

            // Split always returns at least one element, so this second try always uses the text
            // before the first dot.
            if (sVersion.Split('.').Length > 0)
            {
                sVersion = sVersion.Split('.')[0];
            }
            if (CheckLocal(sProgramName, sVersion, sLocation, KanzleiName, LZB, xorLZB))
            {
                return true;
            }

            return false;
        }

        private void SaveLicense(LicenseCheck.License iLicense)
        {
            StreamWriter licensefile = null;
            XmlSerializer serialize = new XmlSerializer(typeof(LicenseCheck.License));

            try
            {
                // Replaces the .BAK copy with the current file, then deletes the current file; a
                // missing file or folder and other IO errors are ignored, so a first save still
                // writes.
                System.IO.File.Delete(_filePathBak);
                System.IO.File.Copy(_filePath, _filePathBak);
                System.IO.File.Delete(_filePath);
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                string DateiName = fnfe.Message;
            }
            catch (System.IO.DirectoryNotFoundException dnfe)
            {
                string Pfadname = dnfe.Message;
            }
            catch (System.IO.IOException ioe)
            {
                string Pfadname = ioe.Message;
            }

            try
            {
                // A write failure shows the exception text in a message box instead of throwing.
                licensefile = new StreamWriter(_filePath);
                serialize.Serialize(licensefile, iLicense);
            }
            catch (Exception e1)
            {
                DialogResult result1 = MessageBox.Show(AppTexts.SaveErrorPrefix + EmbeddedData.cp(13890) + e1.ToString(), AppTexts.AppProductName, MessageBoxButtons.OK);
            }
            finally
            {
                if (licensefile != null)
                    licensefile.Close();
            }
        }

        // 
        // button_OK_Click
        // 
        private void button_OK_Click(object Sender, EventArgs e)
        {
            // Builds a record from the text boxes with the count fixed at 1, so the count field is
            // not used on this path.
            LicenseCheck.License licenseCount = new LicenseCheck.License();
            licenseCount.CompanyName = this.textBox_Kanzleiname.Text;
            licenseCount.LicenseSN = this.textBoxLizenznummer.Text;
            licenseCount.LicenseCount = 1;
            string vers = this.ProductVersion;
            // Only serials whose last part is longer than three characters are checked and saved
            // here; level serials, and an empty serial, are left to LicenseInput after the dialog
            // closes.
            if (licenseCount.LicenseSN.Split(this.LICENSE_SEPARATOR)[licenseCount.LicenseSN.Split(this.LICENSE_SEPARATOR).Length - 1].Length > 3)
            {
                // The key is checked in memory first, so a failed key is not written by this
                // handler.
                bool a = this.CheckLicense(this.ProductName, vers, EmbeddedData.cp(13504), licenseCount);
                if (a)
                {
                    DialogResult iResult = MessageBox.Show(string.Format(AppTexts.ActivationSuccessMessage, this.ProductName), this.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    this.SaveLicense(licenseCount);
                }
                else
                {
                    DialogResult iResult = MessageBox.Show(AppTexts.ActivationFailedMessage, AppTexts.AppProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        // 
        // ProductVersion
        // 
        public new string ProductVersion
        {
            // Hides Form.ProductVersion, so code in this class gets the shortened version.
            get { return this._sProductVersion; }
            set { this._sProductVersion = value; }
        }

        // 
        // ProductName
        // 
        public new string ProductName
        {
            get { return this._sProductName; }
            set
            {
                // Setting a name reloads the record from the file named after it and refreshes the
                // text boxes; a missing or unreadable file leaves them with an empty record's
                // values.
                this._sProductName = value;

                LicenseCheck.License iLizenzanzahl = new LicenseCheck.License();
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(LicenseCheck.License));
                    using (var lizenzdatei = new System.IO.StreamReader(_filePath))
                    {
                        iLizenzanzahl = (LicenseCheck.License)serializer.Deserialize(lizenzdatei);
                    }
                }
                catch
                {
                    iLizenzanzahl = new LicenseCheck.License();
                }
                this.textBox_Kanzleiname.Text = iLizenzanzahl.CompanyName;
                this.textBoxLizenznummer.Text = iLizenzanzahl.LicenseSN;
                this.textBox_Programmname.Text = value;
            }
        }

        // 
        // Dispose
        // 
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The OK button returns DialogResult.OK and also runs button_OK_Click; the level group and
        /// count panel start hidden and are placed by LoadLevelUI.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLicense));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label_Kanzleiname = new System.Windows.Forms.Label();
            this.textBoxLizenznummer = new System.Windows.Forms.TextBox();
            this.textBox_Kanzleiname = new System.Windows.Forms.TextBox();
            this.textBox_Standort = new System.Windows.Forms.TextBox();
            this.textBox_Programmname = new System.Windows.Forms.TextBox();
            this.label_tel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Abort = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.nudLicenseCount = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudLicenseCount)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label_Kanzleiname);
            this.groupBox1.Controls.Add(this.textBoxLizenznummer);
            this.groupBox1.Controls.Add(this.textBox_Kanzleiname);
            this.groupBox1.Controls.Add(this.textBox_Standort);
            this.groupBox1.Controls.Add(this.textBox_Programmname);
            this.groupBox1.Controls.Add(this.label_tel);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Location = new System.Drawing.Point(13, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(248, 130);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Lizenzierungsdaten";
            // 
            // label_Kanzleiname
            // 
            this.label_Kanzleiname.AutoSize = true;
            this.label_Kanzleiname.Location = new System.Drawing.Point(6, 23);
            this.label_Kanzleiname.Name = "label_Kanzleiname";
            this.label_Kanzleiname.Size = new System.Drawing.Size(80, 13);
            this.label_Kanzleiname.TabIndex = 7;
            this.label_Kanzleiname.Text = "Programmname:";
            // 
            // textBoxLizenznummer
            // 
            this.textBoxLizenznummer.Location = new System.Drawing.Point(116, 98);
            this.textBoxLizenznummer.Name = "textBoxLizenznummer";
            this.textBoxLizenznummer.Size = new System.Drawing.Size(126, 20);
            this.textBoxLizenznummer.TabIndex = 6;
            // 
            // textBox_Kanzleiname
            // 
            this.textBox_Kanzleiname.Location = new System.Drawing.Point(116, 72);
            this.textBox_Kanzleiname.Name = "textBox_Kanzleiname";
            this.textBox_Kanzleiname.Size = new System.Drawing.Size(126, 20);
            this.textBox_Kanzleiname.TabIndex = 5;
            // 
            // textBox_Standort
            // 
            this.textBox_Standort.Location = new System.Drawing.Point(116, 46);
            this.textBox_Standort.Name = "textBox_Standort";
            this.textBox_Standort.ReadOnly = true;
            this.textBox_Standort.Size = new System.Drawing.Size(126, 20);
            this.textBox_Standort.TabIndex = 4;
            this.textBox_Standort.Text = "User";
            // 
            // textBox_Programmname
            // 
            this.textBox_Programmname.Location = new System.Drawing.Point(116, 20);
            this.textBox_Programmname.Name = "textBox_Programmname";
            this.textBox_Programmname.ReadOnly = true;
            this.textBox_Programmname.Size = new System.Drawing.Size(126, 20);
            this.textBox_Programmname.TabIndex = 3;
            this.textBox_Programmname.Text = "ZalsalorTerminal";
            // 
            // label_tel
            // 
            this.label_tel.AutoSize = true;
            this.label_tel.Location = new System.Drawing.Point(6, 101);
            this.label_tel.Name = "label_tel";
            this.label_tel.Size = new System.Drawing.Size(74, 13);
            this.label_tel.TabIndex = 2;
            this.label_tel.Text = "Lizenznummer:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 75);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(67, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Kanzlei-Name";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 49);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Standort";
            // 
            // button_OK
            // 
            this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Location = new System.Drawing.Point(13, 149);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 1;
            this.button_OK.Text = "S&peichern";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Abort
            // 
            this.button_Abort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_Abort.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this.button_Abort.Location = new System.Drawing.Point(94, 149);
            this.button_Abort.Name = "button_Abort";
            this.button_Abort.Size = new System.Drawing.Size(75, 23);
            this.button_Abort.TabIndex = 2;
            this.button_Abort.Text = "S&chliessen";
            this.button_Abort.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Location = new System.Drawing.Point(13, 217);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(248, 20);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Ihre Berechtigungen";
            this.groupBox2.Visible = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.nudLicenseCount);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Enabled = false;
            this.panel1.Location = new System.Drawing.Point(13, 187);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(248, 24);
            this.panel1.TabIndex = 4;
            this.panel1.Visible = false;
            // 
            // nudLicenseCount
            // 
            this.nudLicenseCount.Location = new System.Drawing.Point(116, 0);
            this.nudLicenseCount.Name = "nudLicenseCount";
            this.nudLicenseCount.Size = new System.Drawing.Size(52, 20);
            this.nudLicenseCount.TabIndex = 100;
            this.nudLicenseCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(6, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(92, 20);
            this.label1.TabIndex = 101;
            this.label1.Text = "Max. Mandanten";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FormLicense
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(273, 182);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.button_Abort);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormLicense";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Lizenzierung";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudLicenseCount)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Konstruktor der Klasse FormLicense (Bildchirmmaske für die Lizenz)
        /// </summary>
        public FormLicense(string licensePath, ILicenseLevel licenseLevel = null, string produktName = null)
        {
            InitializeComponent();
            _licenseLevel = licenseLevel;
            LicenseCheck.License licenseCount = null;
            // Cuts one trailing backslash so _filePath gets a single separator.
            if (licensePath.EndsWith("\\"))
            {
                licensePath = licensePath.Substring(0, licensePath.Length - 1);
            }
            _path = licensePath;

            try
            {
                // A given product name replaces the default and disables the OK button, so the
                // dialog can then only be closed with Abort.
                if (!string.IsNullOrEmpty(produktName))
                {
                    this._sProductName = produktName;
                    this.button_OK.Enabled = false;
                }
                // Loads like Load_ but keeps a count of 0; a failure gives an empty record.
                XmlSerializer xserialiser_ = new XmlSerializer(typeof(LicenseCheck.License));
                using (var lizenzdatei_ = new StreamReader(_filePath))
                {
                    licenseCount = (LicenseCheck.License)xserialiser_.Deserialize(lizenzdatei_);
                }
            }
            catch
            {
                licenseCount = new LicenseCheck.License();
            }
            this.textBox_Kanzleiname.Text = licenseCount.CompanyName;
            this.textBoxLizenznummer.Text = licenseCount.LicenseSN;
            // ProductName is read here, not set, so the setter's reload does not run.
            this.textBox_Programmname.Text = this.ProductName;
        }
    }
}
