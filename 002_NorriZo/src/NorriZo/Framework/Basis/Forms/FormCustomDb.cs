/*
 * Shows a dialog for SQL Server connection settings, fills its fields from an encrypted ini file
 * when it is constructed, and writes them back only after a test connection opens. RestoreDialog
 * and ccClose_Click both walk the form's top-level controls and use each TextBox or CheckBox Name
 * as the key in section PARAMETER, so reading and writing must stay symmetric. ConnectionString
 * builds the connection text from the current field values. SqlConnectionAvailable,
 * CustomConnection and ccClose_Click each dispose the shared Connection field, replace it with a
 * new connection built from that text, and try to open it.
 */
using NorriZo.Framework.Basis.Extensions;
using NorriZo.Framework.Basis.Utilities;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace NorriZo.Framework.Basis.Forms
{
    /**
     * <summary>Zeigt ein Dialogfenster, in dem der Benutzer die für SQL-Server typischen Eigenschaften wie z.B. Instanzname, 
     * Benutzername, Kennwort eingeben kann. Das Kennwort ist verdeckt. Die Werte werden in der Ini-Datei ZalsalorCustomDB.ini
     * abgelegt.
     * Die Einstellungen werden vor dem Speichern am SQL-Server geprüft. Im Falle der Abspeicherung werden die Werte codiert um die
     * Datensicherheit zu gewährleisten.
     * </summary>
     */
    public class FormCustomDb : Form
    {
        /// <summary> Die zuletzt mit den eingegebenen Daten erstellte Verbindung </summary>
        public SqlConnection Connection; 

        /// <summary> 
        /// Gibt die aktuelle Verbindungsklasse bei gesicherter Datenbankverbindung zurück.
        /// </summary>
        public SqlConnection CustomConnection
        {
            get
            {
                // Each read goes through SqlConnectionAvailable, which disposes the connection
                // returned by the previous read and opens a new one, so read this once and keep
                // the result; null means opening failed.
                return SqlConnectionAvailable ? Connection : null;
            }
        }

        /// <summary> testet, ob mit den eingegebenen Daten eine Verbindung zur SQL-Server-Instanz erstellt werden kann </summary>
        /// <returns> gibt true, wenn eine für den SQL-Server gültige Verbindung aufgebaut werden konnte, anderfalls false </returns>
        public bool SqlConnectionAvailable
        {
            get
            {
                // Any exception from building or opening the connection, such as an unreachable
                // server, leaves result false and shows no message.
                bool result = false; 
                try
                {
                    Connection?.Dispose();
                    Connection = new SqlConnection(ConnectionString);
                    Connection.Open();
                    result = Connection.State == System.Data.ConnectionState.Open;
                }
                catch (Exception)
                {
                }
                return result;
            }
        }

        /// <summary>
        /// Verzeichnis der Ini-Datei, 
        /// z.B. <c>IniPath = Application.LocalUserAppDataPath;</c>
        /// </summary>
        /// <value> string iniPath, Verzeichnis der Ini-Datei</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _iniPath;
        public string IniPath
        {
            get => _iniPath;
            set => _iniPath = value;
        }

        public FormCustomDb()
        {
            InitializeComponent();
            // InitializeComponent must run first so the controls to fill exist, and IniPath must
            // be set before RestoreDialog, which builds the ini file path from it.
            IniPath = Application.LocalUserAppDataPath ;
            RestoreDialog();
        }
        
        public FormCustomDb(string iniPath)
        {
            InitializeComponent();
            // iniPath is a directory; RestoreDialog and ccClose_Click append a backslash and the
            // fixed ini file name.
            IniPath = iniPath;
            RestoreDialog(); 
        }

        /// <summary>
        /// Ini Datei lesen und die gespeicherten Werte in die Controls des Dialogfensters übernehmen.
        /// </summary>
        private void RestoreDialog()
        {
            IniReader reader = new IniReader(IniPath + "\\ZalsalorCustomDB.ini");
            reader.Section = "PARAMETER";

            // Only direct children of the form are visited, and keys are the Name values, so
            // instanceNameTextBox is read from key serverInstanceTextBox; a field moved into a
            // panel would no longer be restored.
            foreach (Control item in this.Controls)
            {
                if (item is TextBox)
                {
                    // If reading or decrypting throws, the control keeps its current value.
                    try
                    {
                        (item as TextBox).Text = reader.ReadString((item as TextBox).Name).DecryptAES128("KSC-7");
                    }
                    catch { }
                }

                if (item is CheckBox)
                {
                    // The check box is stored as the encrypted text of bool.ToString(), so only a
                    // decrypted "True" checks it.
                    try
                    {
                        (item as CheckBox).Checked = reader.ReadString((item as CheckBox).Name).DecryptAES128("KSC-7") == "True";
                    }
                    catch { }
                }
            }
        }

        /// <summary> gibt den ConnectionString im Format "Server={0}\\{1};Database={2};User ID={3};Password={4};Integrated Security={5}";  zurück </summary> 
        public string ConnectionString
        {
            get
            {
                // Server and instance are joined by a backslash; for example, server SRV1 and
                // instance SQLEXPRESS give Server=SRV1\SQLEXPRESS. Integrated Security receives
                // True or False.
                string format = "Server={0}\\{1};Database={2};User ID={3};Password={4};Integrated Security={5}";
                return string.Format(format, new object[] { dbServerNameTextBox.Text, instanceNameTextBox.Text, dbNameTextBox.Text, userIdTextBox.Text, passwordTextBox.Text, useIntegratedSecurityCheckBox.Checked.ToString() });
            }
        }

        /// <summary>
        /// Schließt diesen Dialog und speichert die Änderungen in die Ini-Datei, falls das Server-Login erfolgreich ist.
        /// </summary>
        private void ccClose_Click(object sender, EventArgs e)
        {
            // This runs the same test as SqlConnectionAvailable, but a failure shows the exception
            // text and leaves the dialog open with nothing saved. On success, the open connection
            // stays in Connection for the caller.
            bool available = false;
            try
            {
                Connection?.Dispose();
                Connection = new System.Data.SqlClient.SqlConnection(ConnectionString);
                Connection.Open();
                available = Connection.State == System.Data.ConnectionState.Open; 

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Source);
            }

            if (available) {
                IniReader Ini = new IniReader(IniPath + "\\ZalsalorCustomDB.ini");
                // Creates the directory part of the file name, everything before the last
                // backslash, if it is missing.
                System.IO.Directory.CreateDirectory(Ini.Filename.Substring(0, Ini.Filename.LastIndexOf("\\")));
                Ini.Section = "PARAMETER";
                foreach (Control item in this.Controls)
                {
                    if (item is TextBox)
                    {
                        // Every value, the password included, is encrypted with the key
                        // RestoreDialog decrypts with, and changing either side makes stored
                        // settings unreadable.
                        Ini.Write((item as TextBox).Name, (item as TextBox).Text.EncryptAES128("KSC-7"));
                    }

                    if (item is CheckBox)
                    {
                        Ini.Write((item as CheckBox).Name, (item as CheckBox).Checked.ToString().EncryptAES128("KSC-7"));
                    }
                }

                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void ccCancel_Click(object sender, EventArgs e)
        {
            // Cancel leaves the ini file and Connection untouched.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
        private Container components = null;

        /// <summary>
        /// The Name values set in InitializeComponent differ from some field names, for example
        /// userIdTextBox is named customDbUserIdTextBox, and the ini keys follow the Name values.
        /// </summary>
        private System.Windows.Forms.TextBox instanceNameTextBox;
        private System.Windows.Forms.TextBox userIdTextBox;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label instanceNameLabel;
        private System.Windows.Forms.Label userIdLabel;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label dbNameLabel;
        private System.Windows.Forms.TextBox dbNameTextBox;
        private System.Windows.Forms.Button okBttn;
        private System.Windows.Forms.Button cancelBttn;
        private System.Windows.Forms.TextBox dbServerNameTextBox;
        private System.Windows.Forms.Label dbServerNameLabel;
        private System.Windows.Forms.CheckBox useIntegratedSecurityCheckBox;

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.instanceNameTextBox = new System.Windows.Forms.TextBox();
            this.userIdTextBox = new System.Windows.Forms.TextBox();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.instanceNameLabel = new System.Windows.Forms.Label();
            this.userIdLabel = new System.Windows.Forms.Label();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.dbNameLabel = new System.Windows.Forms.Label();
            this.dbNameTextBox = new System.Windows.Forms.TextBox();
            this.okBttn = new System.Windows.Forms.Button();
            this.cancelBttn = new System.Windows.Forms.Button();
            this.dbServerNameTextBox = new System.Windows.Forms.TextBox();
            this.dbServerNameLabel = new System.Windows.Forms.Label();
            this.useIntegratedSecurityCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // instanceNameTextBox
            // 
            this.instanceNameTextBox.Location = new System.Drawing.Point(88, 36);
            this.instanceNameTextBox.Name = "serverInstanceTextBox";
            this.instanceNameTextBox.Size = new System.Drawing.Size(266, 20);
            this.instanceNameTextBox.TabIndex = 1;
            // 
            // userIdTextBox
            // 
            this.userIdTextBox.Location = new System.Drawing.Point(88, 62);
            this.userIdTextBox.Name = "customDbUserIdTextBox";
            this.userIdTextBox.Size = new System.Drawing.Size(266, 20);
            this.userIdTextBox.TabIndex = 2;
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(88, 88);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.PasswordChar = '*';
            this.passwordTextBox.Size = new System.Drawing.Size(266, 20);
            this.passwordTextBox.TabIndex = 3;
            // 
            // instanceNameLabel
            // 
            this.instanceNameLabel.AutoSize = true;
            this.instanceNameLabel.Location = new System.Drawing.Point(12, 39);
            this.instanceNameLabel.Name = "serverInstanceLabel";
            this.instanceNameLabel.Size = new System.Drawing.Size(66, 13);
            this.instanceNameLabel.TabIndex = 3;
            this.instanceNameLabel.Text = "Instanzname:";
            // 
            // userIdLabel
            // 
            this.userIdLabel.AutoSize = true;
            this.userIdLabel.Location = new System.Drawing.Point(12, 65);
            this.userIdLabel.Name = "customDbUserIdLabel";
            this.userIdLabel.Size = new System.Drawing.Size(55, 13);
            this.userIdLabel.TabIndex = 4;
            this.userIdLabel.Text = "Benutzer:";
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(12, 91);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(53, 13);
            this.passwordLabel.TabIndex = 5;
            this.passwordLabel.Text = "Kennwort:";
            // 
            // dbNameLabel
            // 
            this.dbNameLabel.AutoSize = true;
            this.dbNameLabel.Location = new System.Drawing.Point(12, 117);
            this.dbNameLabel.Name = "dbNameLabel";
            this.dbNameLabel.Size = new System.Drawing.Size(53, 13);
            this.dbNameLabel.TabIndex = 9;
            this.dbNameLabel.Text = "PARAMETER";
            // 
            // dbNameTextBox
            // 
            this.dbNameTextBox.Location = new System.Drawing.Point(88, 114);
            this.dbNameTextBox.Name = "dbNameTextBox";
            this.dbNameTextBox.Size = new System.Drawing.Size(266, 20);
            this.dbNameTextBox.TabIndex = 4;
            // 
            // okBttn
            // 
            this.okBttn.Location = new System.Drawing.Point(279, 166);
            this.okBttn.Name = "okBttn";
            this.okBttn.Size = new System.Drawing.Size(75, 23);
            this.okBttn.TabIndex = 5;
            this.okBttn.Text = "OK";
            this.okBttn.UseVisualStyleBackColor = true;
            this.okBttn.Click += new System.EventHandler(this.ccClose_Click);
            // 
            // cancelBttn
            // 
            this.cancelBttn.Location = new System.Drawing.Point(15, 166);
            this.cancelBttn.Name = "cancelBttn";
            this.cancelBttn.Size = new System.Drawing.Size(75, 23);
            this.cancelBttn.TabIndex = 6;
            this.cancelBttn.Text = "Abbrechen";
            this.cancelBttn.UseVisualStyleBackColor = true;
            this.cancelBttn.Click += new System.EventHandler(this.ccCancel_Click);
            // 
            // dbServerNameTextBox
            // 
            this.dbServerNameTextBox.Location = new System.Drawing.Point(88, 12);
            this.dbServerNameTextBox.Name = "dbServerNameTextBox";
            this.dbServerNameTextBox.Size = new System.Drawing.Size(266, 20);
            this.dbServerNameTextBox.TabIndex = 0;
            // 
            // dbServerNameLabel
            // 
            this.dbServerNameLabel.AutoSize = true;
            this.dbServerNameLabel.Location = new System.Drawing.Point(12, 15);
            this.dbServerNameLabel.Name = "dbServerNameLabel";
            this.dbServerNameLabel.Size = new System.Drawing.Size(56, 13);
            this.dbServerNameLabel.TabIndex = 7;
            this.dbServerNameLabel.Text = "DB-Server";
            // 
            // useIntegratedSecurityCheckBox
            // 
            this.useIntegratedSecurityCheckBox.AutoSize = true;
            this.useIntegratedSecurityCheckBox.Location = new System.Drawing.Point(88, 141);
            this.useIntegratedSecurityCheckBox.Name = "useIntegratedSecurityCheckBox";
            this.useIntegratedSecurityCheckBox.Size = new System.Drawing.Size(116, 17);
            this.useIntegratedSecurityCheckBox.TabIndex = 10;
            this.useIntegratedSecurityCheckBox.Text = "Integrated Security";
            this.useIntegratedSecurityCheckBox.UseVisualStyleBackColor = true;
            // 
            // DetailsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(366, 201);
            this.Controls.Add(this.useIntegratedSecurityCheckBox);
            this.Controls.Add(this.cancelBttn);
            this.Controls.Add(this.okBttn);
            this.Controls.Add(this.dbNameLabel);
            this.Controls.Add(this.dbNameTextBox);
            this.Controls.Add(this.dbServerNameLabel);
            this.Controls.Add(this.dbServerNameTextBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.userIdLabel);
            this.Controls.Add(this.instanceNameLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.userIdTextBox);
            this.Controls.Add(this.instanceNameTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "DetailsForm";
            this.Text = "Datenbankeinstellungen";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
