/*
 * Wraps exports of the host application's native DLLs and its managed Akte and Foko helper classes
 * behind static methods. Connection settings come from an INI file under the database path that
 * the native layer reports, and matter numbers move between integer, display string and XML forms
 * through the Matter* helpers. The Foko methods follow one order: GetFoko opens a handle and fills
 * string buffers with counts, ReadFokoZeile and the native GetFokoData read named columns of table
 * 1 row by row, and ReleaseFoko closes the handle. In between, the aggregating methods walk the
 * rows, group each payment row with the rows that follow it, and credit changes in running totals
 * to buckets.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using NorriZo.Framework.Basis.Connector;
using NorriZo.Framework.Basis.Extensions;
using NorriZo.Framework.Basis.Utilities;

namespace NorriZo
{
    /// <summary>
    /// Every method except GetFokoSummenUndSalden is static, and the only managed field that keeps
    /// state is errorProcDelegate. All other state lives in the native libraries and in the INI
    /// file.
    /// </summary>
    public sealed class PhantasyWrapper
    {
        /// <summary>
        /// These three user32 imports are used only by the fallback branch of OpenMatter, which
        /// reaches a started process by posting a registered window message when automation fails.
        /// </summary>
        [DllImport("user32", EntryPoint = "RegisterWindowMessage")]
        private static extern int RegisterWindowMessage(string lpString);
        [DllImport("user32", EntryPoint = "PostMessage")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);
        [DllImport("user32", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// A non-null return pointer means the user confirmed a choice. The choice is written into
        /// the struct passed by ref, so the layout of AkteNr and Adresse has to match the native
        /// structs field by field.
        /// </summary>
        [DllImport("dvphandlg001.dll", EntryPoint = "DialogOpenAkte")]
        private static extern IntPtr DialogOpenAkte(IntPtr hwndParent, ref AkteNr tIdStart, ref AkteNr tIdResult, int iActId);
        [DllImport("dvphandlg001.dll", EntryPoint = "DialogAdressListe")]
        private static extern IntPtr DialogAdressListe(IntPtr hwndParent, ref Adresse tIdResult);
        /// <summary>
        /// The native side writes the active matter text into the caller's buffer. GetActiveMatter
        /// gives it 100 characters and uses the text only when the call returns true.
        /// </summary>
        [DllImport("dvphantext001.dll", EntryPoint = "GetAktiveAkte")]
        private static extern bool GetAktiveAkte([MarshalAs(UnmanagedType.LPStr)] StringBuilder lpAkte);
        /// <summary>
        /// Each StringBuilder is marshalled as an ANSI in/out buffer, and the native code may write
        /// up to its capacity. OpenAktAdrDialog sizes every buffer at 255 and fills only lpAkte
        /// before the call.
        /// </summary>
        [DllImport("dvphantext001.dll", EntryPoint = "AkteBetundAdressAuswahl")]
        private static extern int AkteBetundAdressAuswahl(IntPtr hwndParent, int locStart, int actStart,
                                                          [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpBetrieb,
                                                          [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpAkte,
                                                          [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpRubrum,
                                                          [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpAdressText,
                                                          [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpInhalt,
                                                          [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpAdrName1,
                                                          [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpAdrName2,
                                                          [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpAdrName3,
                                                          [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpAdressBetArt,
                                                          [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpAdressLfdNr);
        /// <summary>
        /// The caller sets cnBufferMax to the capacity of cBuffer before the call, as
        /// GetPhantasyTextFolder does with 255. The int result is not read anywhere in this class.
        /// </summary>
        [DllImport("dvphanparam001.dll", EntryPoint = "GetParamString")]
        private static extern int GetParamString(int iParam, [MarshalAs(UnmanagedType.LPStr)] StringBuilder cBuffer, ref int cnBufferMax);
        /// <summary>
        /// Login is called with database 0 and flag 0. The user and location it writes back through
        /// ref are dropped by LoginPhantasy.
        /// </summary>
        [DllImport("dvphanparam001.dll", EntryPoint = "Login")]
        private static extern bool Login(int iDb, ref int iUser, ref int iLocation, int iKennzeichen);
        [DllImport("dvphanparam001.dll", EntryPoint = "Logout")]
        private static extern bool Logout();
        /// <summary>
        /// Fills location and user id only when it returns true. GetActiveUser zeroes both on
        /// false, so callers never see stale ref values from a failed check.
        /// </summary>
        [DllImport("dvphanparam001.dll", EntryPoint = "IsLoggedIn")]
        private static extern bool IsLoggedIn(ref int iLocation, ref int iID);
        /// <summary>
        /// Both DB getters return a pointer to an ANSI string. GetDBPath and GetDBName only copy
        /// the text with PtrToStringAnsi and never free the pointer.
        /// </summary>
        [DllImport("dvphandb002.dll", EntryPoint = "IsGetDBPath")]
        private static extern IntPtr IsGetDBPath();
        /// <summary>
        /// The native layer keeps the function pointer produced from this delegate, so the delegate
        /// object must stay reachable for as long as it is registered. errorProcDelegate below does
        /// that.
        /// </summary>
        [DllImport("dvphandb002.dll", EntryPoint = "SetErrorProc")]
        private static extern bool SetErrorProc(SetErrorProcDelegate errorProc);
        [DllImport("dvphandb002.dll", EntryPoint = "ClearErrorProc")]
        private static extern bool ClearErrorProc();
        [DllImport("dvphandb002.dll", EntryPoint = "IsGetDBName")]
        private static extern IntPtr IsGetDBName();
        /// <summary>
        /// The SQL text is sent as an ANSI string. Errors are reported through the registered error
        /// procedure rather than through this boolean alone.
        /// </summary>
        [DllImport("dvphandb002.dll", EntryPoint = "IsExecute")]
        private static extern bool IsExecute([MarshalAs(UnmanagedType.LPStr)] string sSQL);
        /// <summary>
        /// Parses a matter string into location and number, both passed by ref. MatterStrToInt then
        /// adjusts the number.
        /// </summary>
        [DllImport("dvphandb002.dll", EntryPoint = "StringToAktNrBuff")]
        private static extern void StringToAktNrBuff(ref int iLocation, ref int iMatterNr, [MarshalAs(UnmanagedType.LPStr)] string sMatter);

        /// <summary>
        /// Returns an int handle that every caller passes to ReleaseFoko. The six StringBuilders
        /// are positional outputs: callers here treat an empty or zero first buffer as the cue to
        /// run the Sonderbetreffzeile update, and parse the second buffer as the number of rows to
        /// walk.
        /// </summary>
        [DllImport("dvphanfoko001.dll", EntryPoint = "GetFoko")]
        public static extern int GetFoko(string lpszAkte,
                                         int iUnterkonto,
                                         string lpszTitelNr,
                                         int iMassnahmenNr,
                                         string lpszZinsDatum,
                                         int iRefrFoko,
                                         StringBuilder lpszAnzBuchungen,
                                         StringBuilder lpszAnzFordAufst,
                                         StringBuilder lpszAnzTitel,
                                         StringBuilder lpszAnzMassnahmen,
                                         StringBuilder lpszAnzZinsStaffeln,
                                         StringBuilder lpszTageszins);

        /// <summary>
        /// Closes a handle from GetFoko. Every Foko method here calls it before returning on its
        /// normal path.
        /// </summary>
        [DllImport("dvphanfoko001.dll", EntryPoint = "ReleaseFoko")]
        public static extern int ReleaseFoko(int iFokoHdl);

        /// <summary>
        /// Reads one cell as text: table nTabelle, row nZeile, column named lpszSpalte. It shares
        /// its name with the managed GetFokoData overloads and differs from them by taking a
        /// StringBuilder as its last parameter; ReadFokoZeile and the grouping loops always ask for
        /// table 1.
        /// </summary>
        [DllImport("dvphanfoko001.dll", EntryPoint = "GetFokoData")]
        public static extern int GetFokoData(int hFoko,
                                             int nTabelle,
                                             int nZeile,
                                             string lpszSpalte,
                                             StringBuilder lpszInhalt);

        /// <summary>
        /// With sequential layout and default packing, the short is followed by two bytes of
        /// padding, so Nr sits at offset 4 and the struct takes 8 bytes. The native struct must use
        /// the same layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct AkteNr
        {
            /// <summary>
            /// Narrower than Adresse.Standort; ShowMatterSelectDialog widens it to int when copying
            /// it out.
            /// </summary>
            public short Standort;
            public int Nr;
        }

        /// <summary>
        /// Two ints, no padding; OpenAdressDialog copies both out on success.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Adresse
        {
            public int Standort;
            public int Nr;
        }

        /// <summary>
        /// Holds the marshalled callback so the garbage collector cannot collect it while native
        /// code still has its pointer. SetErrorProcW overwrites it on each call.
        /// </summary>
        private static SetErrorProcDelegate errorProcDelegate;

        /// <summary>
        /// Public and mutable, and appended directly to GetDBPath() by every ODBC_* property. The
        /// native path therefore has to end with a separator, and changing this field redirects all
        /// of those properties at once.
        /// </summary>
        public static string INI_FILE = "PhantasyServer.ini";

        /// <summary>
        /// The encrypted key Account_CryptKey is used first and Account only when it is empty. The
        /// setter writes Account_CryptKey.
        /// </summary>
        public static string ODBC_ACCOUNT
        {
            get
            {
                // Each property access builds its own IniReader over the database path, so each
                // read or write of any ODBC_* property calls the native path lookup again.
                var ini = new IniReader(GetDBPath() + INI_FILE) { Section = "ODBC" };
                // Getter and setter call the same Encrypt extension with the same key, passing
                // true here and false in the setter.
                var ret = ini.ReadString("Account_CryptKey").Encrypt(312211, true);
                if (string.IsNullOrEmpty(ret))
                {
                    return ini.ReadString("Account").Encrypt(312211, true);
                }
                else
                {
                    return ret;
                }
            }
            set
            {
                var ini = new IniReader(GetDBPath() + INI_FILE) { Section = "ODBC" };
                ini.Write("Account_CryptKey", value.Encrypt(312211, false));
            }
        }

        public static string ODBC_PASSWORD
        {
            // Das OBDC Passwort ist verschlüsselt in der PhantasyServer.ini im
            // Datanterut gespeichert
            get
            {
                var ini = new IniReader(GetDBPath() + INI_FILE) { Section = "ODBC" };
                // The Password key is read with the same Encrypt call and key as the account; the
                // setter writes it back with the false flag.
                var sret = ini.ReadString("Password").Encrypt(312211, true);
                return sret;
            }
            set
            {
                var ini = new IniReader(GetDBPath() + INI_FILE) { Section = "ODBC" };
                ini.Write("Password", value.Encrypt(312211, false));
            }
        }

        public static string ODBC_DATABASE
        {
            // Die ODB - Datenbank.
            get
            {
                var ini = new IniReader(GetDBPath() + INI_FILE) { Section = "ODBC" };
                // Only this property trims. An empty or whitespace-only Database entry falls back
                // to the name the native database layer reports, and there is no setter for it.
                var sret = ini.ReadString("Database").Trim();
                if (string.IsNullOrEmpty(sret))
                {
                    return GetDBName();
                }
                else
                {
                    return sret;
                }
            }
        }

        public static string ODBC_INSTANCE
        {
            get
            {
                var ini = new IniReader(GetDBPath() + INI_FILE) { Section = "ODBC" };
                // Returned as stored. GetDBInstance upper-cases it, and GetSQLServerInstance lets
                // it override the instance part.
                var sret = ini.ReadString("Instance");
                return sret;
            }
            set
            {
                var ini = new IniReader(GetDBPath() + INI_FILE) { Section = "ODBC" };
                ini.Write("Instance", value);
            }
        }

        public static string ODBC_SERVER
        {
            get
            {
                var ini = new IniReader(GetDBPath() + INI_FILE) { Section = "ODBC" };
                // When non-empty, GetSQLServerInstance uses this as the host part instead of the
                // host taken from the database name or the machine name.
                var sret = ini.ReadString("Server");
                return sret;
            }
            set
            {
                var ini = new IniReader(GetDBPath() + INI_FILE) { Section = "ODBC" };
                ini.Write("Server", value);
            }
        }

        /// <summary>
        /// Tries the automation object first and falls back to starting the executable and posting
        /// a window message. Any exception escaping both paths is shown in a message box instead of
        /// reaching the caller.
        /// </summary>
        public static void OpenMatter(int iRegisterNr, int iStandortO)
        {
            try
            {
                try
                {
                    var act = new Akte.AkteAutomation();

                    // The automation Open call takes the matter as the XML built by
                    // MatterIntToXml, so both register number and location reach it.
                    var matter = MatterIntToXml(iRegisterNr, iStandortO);
                    act.Open(matter);
                }
                catch
                {
                    // Reached on any exception from the automation path. Only the register number
                    // is passed on from here, and the location is not used.
                    int iPhantasyId = 0;
                    IntPtr hwnd = IntPtr.Zero;

                    // StartPhantasyAkteExe returns 0 only when starting the process throws, and in
                    // that case nothing is posted.
                    if (StartPhantasyAkteExe() == 0)
                    {
                        return;
                    }
                    // The registered message id and the window found by class name carry the
                    // request. The register number travels in lParam with wParam 0, and a register
                    // number of 0 or less posts nothing.
                    iPhantasyId = RegisterWindowMessage("PHANTASY_IPC_MSG");
                    hwnd = FindWindow("thePhantasyIpcWindow", null);
                    if (iRegisterNr > 0)
                    {
                        PostMessage(hwnd, iPhantasyId, 0, iRegisterNr);
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows only the message text; the exception is not rethrown, so callers get no
                // error signal.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns 1 once the process has started and 0 when starting it throws. A Start call that
        /// yields no Process object also lands in the outer catch, because reading Id then throws.
        /// </summary>
        public static int StartPhantasyAkteExe()
        {
            try
            {
                int iProcessId = Process.Start("Dvp_Akte.exe").Id;

                try
                {
                    var p = Process.GetProcessById(iProcessId);
                    // Four WaitForInputIdle calls separated by 333 ms sleeps give the new process
                    // about a second on top of its own idle waits before the caller posts to its
                    // window.
                    p.WaitForInputIdle();
                    System.Threading.Thread.Sleep(333);
                    p.WaitForInputIdle();
                    System.Threading.Thread.Sleep(333);
                    p.WaitForInputIdle();
                    System.Threading.Thread.Sleep(333);
                    p.WaitForInputIdle();
                    return 1;
                }
                catch (Exception)
                {
                    // Wait failures still count as success, because the process has already been
                    // started at this point.
                    return 1;
                }
            }
            catch
            {
                return 0;
            }
        }

        #region Adress / Matter Selection
        /// <summary>
        /// Opens the native matter dialog with no parent, a zeroed start struct and act id 0. The
        /// ref outputs are written only when the dialog returns a non-null pointer; on cancel they
        /// keep the caller's values and 0 is returned.
        /// </summary>
        public static int ShowMatterSelectDialog(ref int iMatterNr, ref int iLocation)
        {
            AkteNr stStart = new AkteNr();
            AkteNr stRueck = new AkteNr();

            if (DialogOpenAkte(IntPtr.Zero, ref stStart, ref stRueck, 0) != IntPtr.Zero)
            {
                iMatterNr = stRueck.Nr;
                iLocation = stRueck.Standort;
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Same contract as ShowMatterSelectDialog: 1 with location and number copied out on
        /// confirmation, 0 with the ref values untouched otherwise.
        /// </summary>
        public static int OpenAdressDialog(ref int AdressNr, ref int StandortO)
        {
            Adresse stRueck = new Adresse();
            if (DialogAdressListe(IntPtr.Zero, ref stRueck) != IntPtr.Zero)
            {
                StandortO = stRueck.Standort;
                AdressNr = stRueck.Nr;
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Shows the combined matter and address dialog and returns 1 when it reports a selection.
        /// On success RegisterNr and StandortO_Akt are rewritten from the chosen matter, and BetArt
        /// and LfdNr from the address text.
        /// </summary>
        public static int OpenAktAdrDialog(ref int AdressNr, ref int StandortO,
                                           ref string BetArt, ref string LfdNr,
                                           ref int RegisterNr, ref int StandortO_Akt)
        {
            try
            {
                IntPtr hhandle = IntPtr.Zero;

                var bBet = new StringBuilder(255);
                var bBetreff = new StringBuilder(255);
                var bRubrum = new StringBuilder(255);
                var bAdressText = new StringBuilder(255);
                var bInhalt = new StringBuilder(255);
                var bAdrName1 = new StringBuilder(255);
                var bAdrName2 = new StringBuilder(255);
                var bAdressName3 = new StringBuilder(255);
                var bAdressBetArt = new StringBuilder(255);
                var bAdressLfdNr = new StringBuilder(255);

                // füllen der Felder
                if (RegisterNr > 0)
                {
                    // The dialog is pre-filled with the current matter only when both register
                    // number and location are positive. The matter is converted to its display
                    // string through MatterIntToStr.
                    if (StandortO_Akt > 0)
                    {
                        try
                        {
                            string sMatterNr = null;
                            MatterIntToStr(RegisterNr, StandortO_Akt, ref sMatterNr);
                            bBetreff.Append(sMatterNr);
                        }
                        catch
                        {
                            // If the conversion throws, the dialog opens with an empty matter
                            // buffer instead of failing.
                            bBetreff = new StringBuilder(255);
                        }
                    }
                }

                // Parent window zero, locStart 1 and actStart 1. A non-zero result means the user
                // confirmed, and every buffer may then hold native output.
                if (AkteBetundAdressAuswahl(hhandle,
                                            1,
                                            1,
                                            bBet, bBetreff,
                                            bRubrum, bAdressText,
                                            bInhalt, bAdrName1,
                                            bAdrName2, bAdressName3,
                                            bAdressBetArt, bAdressLfdNr) != 0)
                {
                    // Both outputs are zeroed first, so a matter text that StringToAktNrBuff
                    // cannot fill leaves 0 rather than the pre-dialog values.
                    RegisterNr = 0;
                    StandortO_Akt = 0;
                    MatterStrToInt(bBetreff.ToString(), ref RegisterNr, ref StandortO_Akt);
                    // The address text is split on '.', for example "12.345" gives BetArt "12" and
                    // LfdNr "345". Text without a '.' makes index 1 throw, which reaches the catch
                    // below.
                    BetArt = bAdressText.ToString().Split('.')[0];
                    LfdNr = bAdressText.ToString().Split('.')[1];

                    return 1;
                }

                return 0;
            }
            catch (Exception ex)
            {
                // On any exception the address ref values are zeroed before the exception is
                // thrown on to the caller.
                AdressNr = StandortO = 0;
                throw ex;
            }
        }

        /// <summary>
        /// Only the matter number is returned and the location is dropped. Any exception from the
        /// native parse gives 0.
        /// </summary>
        public static int MatterNrStrToInt(string sMatterNr)
        {
            int iMatterNr = 0;
            int iLocation = 0;
            try
            {
                MatterStrToInt(sMatterNr, ref iMatterNr, ref iLocation);

                return iMatterNr;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Converts a matter number to "ddddd / dd" text, where the first part is the last five
        /// digits and the second part is the first two of the last eight digits. For example,
        /// 120345678 gives "45678 / 20" and 12345678 gives "45678 / 12". Numbers with fewer than
        /// eight characters give an empty string.
        /// </summary>
        public static string MatterNrIntToStr(int iAktennr)
        {
            if (Convert.ToString(iAktennr).Length < 8)
            {
                return "";
            }
            else
            {
                return Convert.ToString(iAktennr).Substring(Convert.ToString(iAktennr).Length - 5) + " / " + Microsoft.VisualBasic.Strings.Right(Convert.ToString(iAktennr), 8).Substring(0, 2);
            }
        }

        /// <summary>
        /// Parses with the native routine and then moves numbers into a higher range. Whenever the
        /// millions part (integer division by 1000000) is below 40, 100000000 is added.
        /// </summary>
        public static void MatterStrToInt(string sMatter, ref int iMatterNr, ref int iLocation)
        {
            StringToAktNrBuff(ref iLocation, ref iMatterNr, sMatter);
            // For example, a parsed 20012345 has millions part 20 and becomes 120012345, while
            // 45012345 has 45 and stays as it is. Zero and negative numbers also have a part below
            // 40 and get the offset.
            if (iMatterNr / 1000000 < 40)
            {
                iMatterNr = iMatterNr + 100000000;
            }
        }

        /// <summary>
        /// Goes through the XML form: MatterIntToXml builds the matter document, and
        /// AkteTools.AktNrToString renders it with both extra arguments 0.
        /// </summary>
        public static void MatterIntToStr(int iMatterNr, int iLocation, ref string sMatternr)
        {
            var at = new Akte.AkteTools();
            sMatternr = at.AktNrToString(MatterIntToXml(iMatterNr, iLocation), 0, 0);
        }
        #endregion

        #region User
        /// <summary>
        /// Asks the native login state for the current user. When nobody is logged in, both id and
        /// location are forced to 0 rather than left as passed.
        /// </summary>
        public static void GetActiveUser(ref int iID, ref int iLocation)
        {
            if (!IsLoggedIn(ref iLocation, ref iID))
            {
                iID = 0;
                iLocation = 0;
            }
        }
        #endregion

        #region AktFunctions
        /// <summary>
        /// Reads the active matter into a 100-character buffer. A false result from the native call
        /// gives an empty string.
        /// </summary>
        public static string GetActiveMatter()
        {
            StringBuilder sB = new StringBuilder(100);
            if (GetAktiveAkte(sB))
            {
                return sB.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Takes the text path from parameter P_DP_TEXTPATH and adds a trailing backslash when it is
        /// missing. Matter numbers with fewer than 8 digits give an empty string.
        /// </summary>
        public static string GetPhantasyTextFolder(int iMatterNr, int iLocation)
        {
            // Only the matter number matters here: the path comes from MatterNrIntToStr and the
            // P_DP_TEXTPATH parameter, and iLocation is not read.
            int cnBufferMax = 0;
            StringBuilder sB = new StringBuilder(255);
            string aktNr = null;

            aktNr = MatterNrIntToStr(iMatterNr);
            cnBufferMax = 255;
            GetParamString((int)PhantasyWrapperConstants.ParamCode.P_DP_TEXTPATH, sB, ref cnBufferMax);
            var sTpath = sB.ToString();
            // The trailing backslash is added to the builder, not to sTpath, which is why the
            // return uses sB. An empty parameter value makes Substring(-1) throw.
            if (sTpath.Substring(sTpath.Length - 1) != "\\") sB.Append("\\");
            if (aktNr.Length >= 8)
            {
                // The folder is built from the display string. For 120345678 the string "45678 /
                // 20" gives Substring(8,2) = "20" and Substring(3,2) = "78", so a text path of
                // C:\Texte becomes C:\Texte\20\78\.
                return sB.ToString() + aktNr.Substring(8, 2) + "\\" + aktNr.Substring(3, 2) + "\\";
            }
            else
            {
                return "";
            }
        }
        #endregion

        #region Login/ out
        /// <summary>
        /// Logs in with database 0 and flag 0 and returns the native result. The user and location
        /// written back are discarded.
        /// </summary>
        public static bool LoginPhantasy()
        {
            int iUser = 0;
            int iLocation = 0;
            return Login(0, ref iUser, ref iLocation, 0);
        }

        /// <summary>
        /// The native boolean result is discarded.
        /// </summary>
        public static void LogoffPhantasy()
        {
            Logout();
        }
        #endregion

        #region odbc
        /// <summary>
        /// PtrToStringAnsi returns null when the native pointer is zero. GetSQLServerInstance and
        /// ODBC_DATABASE pass the result on without a null check.
        /// </summary>
        public static string GetDBName()
        {
            return Marshal.PtrToStringAnsi(IsGetDBName());
        }

        /// <summary>
        /// Every ODBC_* property prefixes INI_FILE with this value.
        /// </summary>
        public static string GetDBPath()
        {
            return Marshal.PtrToStringAnsi(IsGetDBPath());
        }

        /// <summary>
        /// Registers SetErrorProcFunction as the native error callback and stores the delegate in
        /// errorProcDelegate first, so it stays reachable. Until this is called, native database
        /// errors do not reach the callback.
        /// </summary>
        public static bool SetErrorProcW()
        {
            errorProcDelegate = new SetErrorProcDelegate(SetErrorProcFunction);
            return SetErrorProc(errorProcDelegate);
        }

        /// <summary>
        /// Invoked by the native layer. It replaces a null table or statement with a single space
        /// and then throws, putting the native error code, table, statement and fuStyle into the
        /// message; the return value is never produced.
        /// </summary>
        public static int SetErrorProcFunction(string sBenutzer, string sTabelle, string sSQL, long iNativeError, long iFuStyle)
        {
            if (sTabelle == null) sTabelle = " ";
            if (sSQL == null) sSQL = " ";
            throw new Exception(string.Format("ODBC Error:{0} im Statement auf Tabelle {1}" + "\r\n" + "im Aufruf von {3}{1}statement {2}", iNativeError, sTabelle, sSQL, iFuStyle));
        }

        /// <summary>
        /// Unregisters the callback. errorProcDelegate keeps its last value.
        /// </summary>
        public static bool ClearErrorProcW()
        {
            return ClearErrorProc();
        }

        /// <summary>
        /// The two string parameters are marshalled as ANSI pointers, and the layout must match
        /// what SetErrorProc expects for its callback.
        /// </summary>
        public delegate int SetErrorProcDelegate(
            [MarshalAs(UnmanagedType.LPStr)] string sBenutzer,
            [MarshalAs(UnmanagedType.LPStr)] string sTabelle,
            [MarshalAs(UnmanagedType.LPStr)] string sSource,
            long nNativeError,
            long fuStyle);

        /// <summary>
        /// Returns the native success flag. Callers in this class ignore it and rely on exceptions
        /// from the error callback instead.
        /// </summary>
        public static bool ExecuteSQL(string sSQL)
        {
            return IsExecute(sSQL);
        }

        /// <summary>
        /// Passing null selects the fixed default instance below unless the INI has an Instance
        /// value.
        /// </summary>
        public static string GetSQLServerInstance()
        {
            return GetSQLServerInstance(null);
        }

        /// <summary>
        /// Fixed default instance name, used by GetSQLServerInstance when neither the argument nor
        /// the INI Instance entry supplies one.
        /// </summary>
        public static string DatevDBInstance
        {
            get
            {
                return "HOFP1005\\PELSALIX";
            }
        }

        /// <summary>
        /// Builds "server\instance". The host comes from ODBC_SERVER when set, otherwise from the
        /// database name when it contains a backslash, otherwise from the machine name. The
        /// instance comes from the INI Instance entry (upper-cased), else the argument, else the
        /// fixed default.
        /// </summary>
        public static string GetSQLServerInstance(string instance)
        {
            // Both variables start from the same choice; the first is used when the database name
            // has a backslash and the second when it does not.
            string serverInstance = !string.IsNullOrEmpty(instance) ? instance : DatevDBInstance;
            string testInstance = !string.IsNullOrEmpty(instance) ? instance : DatevDBInstance;

            string DBName = GetDBName();
            // IndexOf > 0 requires a backslash after at least one character, so a name starting
            // with a backslash is handled by the else branch like a name without one.
            if (DBName.IndexOf("\\") > 0)
            {
                if (DBName.IndexOf("tcp:") >= 0)
                {
                    DBName = DBName.Replace("tcp:", "");
                }
                // Only the host part before the first backslash is kept, and the instance part of
                // the database name is not used. For example, "tcp:SRV1\OLD" with INI Instance
                // "main" and no Server entry gives "SRV1\MAIN".
                DBName = DBName.Substring(0, DBName.IndexOf("\\"));

                if (!string.IsNullOrEmpty(GetDBInstance())) serverInstance = GetDBInstance();

                if (string.IsNullOrEmpty(ODBC_SERVER))
                {
                    return DBName + "\\" + serverInstance;
                }
                else
                {
                    return ODBC_SERVER + "\\" + serverInstance;
                }
            }
            else
            {
                // With no backslash in the database name and no Server entry, the result is the
                // local machine name plus the instance, such as MachineName + "\X" when "X" is
                // passed and the INI has no Instance.
                if (!string.IsNullOrEmpty(GetDBInstance())) testInstance = GetDBInstance();
                if (string.IsNullOrEmpty(ODBC_SERVER))
                {
                    return Environment.MachineName + "\\" + testInstance;
                }
                else
                {
                    return ODBC_SERVER + "\\" + testInstance;
                }
            }
        }

        /// <summary>
        /// Any exception while reading or upper-casing the INI value gives null, which the callers
        /// treat like an empty entry.
        /// </summary>
        public static string GetDBInstance()
        {
            try
            {
                return ODBC_INSTANCE.ToUpper();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces German umlauts, ß and backslashes with '_', one character for each. For example
        /// "Müller\Maß" becomes "M_ller_Ma_". Other characters are left unchanged.
        /// </summary>
        public static string NormaizeFileName(string sFileName)
        {
            return sFileName.Replace("ü", "_").Replace("Ü", "_").Replace("\\", "_").Replace("ö", "_").Replace("Ö", "_").Replace("ä", "_").Replace("Ä", "_").Replace("ß", "_");
        }
        #endregion

        #region Foko
        public static void RefreshFoko(int iMatterNr, int iLocation, int iSubAccount, DateTime dtCalculation)
        {
            // Es ist notwendig das Foko mindestens einmal aus der Sicht von Phantasy zu refreshen, sonst kommt es zu Fehlern
            StringBuilder sAnzBuchungen = new StringBuilder(255);
            StringBuilder sAnzFordAufst = new StringBuilder(255);
            StringBuilder sAnzTitel = new StringBuilder(255);
            StringBuilder sAnzMassnahmen = new StringBuilder(255);
            StringBuilder sAnzZinsStaffeln = new StringBuilder(255);
            int iFoko;
            StringBuilder sTageszins = new StringBuilder(255);
            string sMatterNr = null;
            MatterIntToStr(iMatterNr, iLocation, ref sMatterNr);
            // Opens the account with refresh flag 1, title "" and measure -1. The date is passed
            // as dd.MM.yyyy, and the dots stay literal whatever the culture, because '.' is not a
            // date separator in a custom format. Unlike the readers, this call passes its
            // Tageszins buffer in the first output position.
            iFoko = GetFoko(sMatterNr, iSubAccount, "", -1, dtCalculation.ToString("dd.MM.yyyy"), 1, sTageszins, sAnzBuchungen, sAnzFordAufst, sAnzTitel, sAnzMassnahmen, sAnzZinsStaffeln);
            // An empty first output buffer, or one that parses to 0, triggers the update of
            // Sonderbetreffzeile for this number, location and sub-account. Text that is not
            // numeric makes Convert.ToInt32 throw here.
            if (sTageszins.Length == 0 || Convert.ToInt32(sTageszins.ToString()) == 0)
            {
                try
                {
                    string sSQL;
                    sSQL = "UPDATE Sonderbetreffzeile SET ArLohnfall_0=1, ArLohnfallDat_0='1899-12-30'";
                    sSQL += " WHERE Nr=" + iMatterNr.ToString() + " AND L1_K0=" + iLocation.ToString() + " AND Unterkontonr=" + iSubAccount.ToString();
                    ExecuteSQL(sSQL);
                }
                catch
                {
                    // Any failure of the update is reported with this message. The exception is
                    // thrown before ReleaseFoko below is reached.
                    throw new Exception("Foko mit Aktennummer " + sMatterNr + "unterkonto " + iSubAccount.ToString() + " nicht gefunden");
                }
            }
            // Runs on the normal path whether or not the update was needed.
            ReleaseFoko(iFoko);
        }

        /// <summary>
        /// Reads the fixed set of columns of row nr in table 1 into the ref parameters. A column
        /// whose text comes back empty leaves the caller's value unchanged, which is why the loops
        /// reset their locals before most calls. br and brt are the exceptions: they start at -2
        /// and keep it when their column is empty.
        /// </summary>
        private static void ReadFokoZeile(int hFoko, int nr, ref int br, ref string buchungstext, ref int brt, ref string datum, ref string buchungsart, ref double zins, ref double insgesammt, ref double haupt, ref double haupt_sum, ref double haupt_zins, ref double nbz, ref double nb, ref string nf, ref double nbs, ref int akt)
        {
            StringBuilder buff = new StringBuilder(255);
            // The same builder is reused for every column, so each length check depends on
            // GetFokoData replacing the buffer content for the current cell.
            GetFokoData(hFoko, 1, nr, "FTCI_ARTBUCHUNG", buff);

            // -2 marks a row with no booking kind. The callers treat it as the opening data block
            // and the text becomes "Anfangsdaten".
            br = -2;
            if (buff.ToString().Length > 0) br = Convert.ToInt32(buff.ToString());
            // Booking kinds not listed leave buchungstext as the caller set it. Kinds 22, 24 and
            // 25 all map to the same text.
            switch (br)
            {
                case -2: // über der Linie
                    buchungstext = "Anfangsdaten";
                    break;
                case 0: // kein Eintrag
                    buchungstext = "Keine Buchungen";
                    break;
                case 1: // Eingabe Hauptforderung
                    buchungstext = "Hauptforderung";
                    break;
                case 2: // Erhöhung Hauptforderung
                    buchungstext = "Erhöhung Hauptforderung";
                    break;
                case 3: // Unterkontenauflösung Hauptforderung
                    buchungstext = "Unterkontenauflösung Hauptf.";
                    break;
                case 4: // Rücknahme Hauptforderung
                    buchungstext = "Rücknahme Hauptforderung";
                    break;
                case 20: // Zahlung NF
                    buchungstext = "Zahlung";
                    break;
                case 21: // Eingabe  NF
                    buchungstext = "Nebenforderung";
                    break;
                case 22: // Erhöhung NF
                    buchungstext = "Erhöhung Nebenf.";
                    break;
                case 23: // Rücknahme Nebenforderung
                    buchungstext = "Rücknahme Nebenforderung";
                    break;
                case 24: // Auffüllung Nebenforderung
                    buchungstext = "Erhöhung Nebenf.";
                    break;
                case 25: // Auffüllung Nebenforderung
                    buchungstext = "Erhöhung Nebenf.";
                    break;
            }

            // Buchungsart
            brt = -2;
            // brt (FTCI_BRT_ID) is the value the grouping loops test with brt <= 0 and write out
            // as the first column of their result rows.
            GetFokoData(hFoko, 1, nr, "FTCI_BRT_ID", buff);

            if (buff.ToString().Length > 0)
            {
                brt = Convert.ToInt32(buff.ToString());
            }

            // Datum nach String konvertiert
            GetFokoData(hFoko, 1, nr, "FTCD_DATUM", buff);

            if (buff.ToString().Length > 0)
            {
                datum = buff.ToString();
            }

            // Buchungsart Buchungstext nach String konvertiert
            GetFokoData(hFoko, 1, nr, "FTCS_AUFBUCH", buff);

            if (buff.ToString().Length > 0)
            {
                buchungsart = buff.ToString();
            }

            // Erhöhung in % nach Double konvertiert
            GetFokoData(hFoko, 1, nr, "FTCD_ZINS", buff);

            if (buff.ToString().Length > 0)
            {
                zins = Convert.ToDouble(buff.ToString());
            }

            // The remaining reads map columns to parameters: ERHOEH_FF to insgesammt, FORD_FF to
            // haupt, DISKONTIERUNG to haupt_sum, ZINS_HF to haupt_zins, ERHOEH_FF_NF to nb,
            // ZINS_NF to nbz, KZINS_BIS to nf, FORD_FF_NF to nbs and BURO_NR to akt.
            GetFokoData(hFoko, 1, nr, "FTCD_ERHOEH_FF", buff);

            if (buff.ToString().Length > 0)
            {
                insgesammt = Convert.ToDouble(buff.ToString());
            }

            GetFokoData(hFoko, 1, nr, "FTCD_FORD_FF", buff);

            if (buff.ToString().Length > 0)
            {
                haupt = Convert.ToDouble(buff.ToString());
            }

            // Diskontierung nach Double konvertiert
            GetFokoData(hFoko, 1, nr, "FTCD_DISKONTIERUNG", buff);

            if (buff.ToString().Length > 0)
            {
                haupt_sum = Convert.ToDouble(buff.ToString());
            }

            GetFokoData(hFoko, 1, nr, "FTCD_ZINS_HF", buff);

            if (buff.ToString().Length > 0)
            {
                haupt_zins = Convert.ToDouble(buff.ToString());
            }

            GetFokoData(hFoko, 1, nr, "FTCD_ERHOEH_FF_NF", buff);
            if (buff.ToString().Length > 0)
            {
                nb = Convert.ToDouble(buff.ToString());
            }

            GetFokoData(hFoko, 1, nr, "FTCD_ZINS_NF", buff);
            if (buff.ToString().Length > 0)
            {
                nbz = Convert.ToDouble(buff.ToString());
            }

            GetFokoData(hFoko, 1, nr, "FTCD_KZINS_BIS", buff);
            if (buff.ToString().Length > 0)
            {
                nf = buff.ToString();
            }

            GetFokoData(hFoko, 1, nr, "FTCD_FORD_FF_NF", buff);
            if (buff.ToString().Length > 0)
            {
                nbs = Convert.ToDouble(buff.ToString());
            }

            // akt selects between the GK and RAGeb buckets in the five-argument GetFokoData, where
            // the value 5 routes amounts to gezahlteGK.
            GetFokoData(hFoko, 1, nr, "FTCI_BURO_NR", buff);
            if (buff.ToString().Length > 0)
            {
                akt = Convert.ToInt32(buff.ToString());
            }
        }

        /// <summary>
        /// Summarises each payment of one sub-account as a row of nine formatted strings. It walks
        /// the booking rows, groups each payment row with the following rows of the same or earlier
        /// date, and splits the payment into buckets from the changes in running totals. iDetails
        /// is not read.
        /// </summary>
        public static string[][] GetFokoData(int iMatterNr, int iLocation, int iSubAccount, DateTime dtCalculation, int iDetails)
        {
            StringBuilder buff = new StringBuilder(255);
            StringBuilder sFokositzHdl = new StringBuilder(255);
            StringBuilder sAnzBuchungen = new StringBuilder(255);
            StringBuilder sAnzFordAufst = new StringBuilder(255);
            StringBuilder sAnzTitel = new StringBuilder(255);
            StringBuilder sAnzMassnahmen = new StringBuilder(255);
            StringBuilder sTageszins = new StringBuilder(255);
            int iAnzBuchungen;
            int iFoko;
            string sMatterNr = null;
            MatterIntToStr(iMatterNr, iLocation, ref sMatterNr);
            // Output buffers are positional: the second one is parsed below as the row count, and
            // the first one is only parsed.
            iFoko = GetFoko(sMatterNr, iSubAccount, "", -1, dtCalculation.ToString("dd.MM.yyyy"), 0, sFokositzHdl, sAnzBuchungen, sAnzFordAufst, sAnzTitel, sAnzMassnahmen, sTageszins);
            if (sFokositzHdl.Length > 0)
            {
                Convert.ToInt32(sFokositzHdl.ToString());
            }
            // An empty count buffer means zero rows; the loop then does not run and an empty array
            // is returned.
            if (sAnzBuchungen.Length > 0)
            {
                iAnzBuchungen = Convert.ToInt32(sAnzBuchungen.ToString());
            }
            else
            {
                iAnzBuchungen = 0;
            }
            if (sAnzFordAufst.Length > 0)
            {
                Convert.ToInt32(sAnzFordAufst.ToString());
            }
            if (sAnzTitel.Length > 0)
            {
                Convert.ToInt32(sAnzTitel.ToString());
            }
            if (sAnzMassnahmen.Length > 0)
            {
                Convert.ToInt32(sAnzMassnahmen.ToString());
            }
            if (sTageszins.Length > 0)
            {
                Convert.ToDouble(sTageszins.ToString());
            }

            // Sized by the row count. Each recorded payment consumes at least one row, so
            // anzZahlungen can never exceed it.
            stCurantZahlung[] zahlungen = new stCurantZahlung[iAnzBuchungen];
            int row = -2;
            int brt = -1;
            string sBuchungstext = "";
            string datum = "";
            string sBuchungsart = "";
            string nf = "";
            double zins, insgesammt, haupt_sum, haupt_zins, haupt, nb, nbz, nbs;
            double lastInsgesammt = 0.0;
            double lastHaupt = 0.0;
            double lastHauptZins = 0.0;
            double lastNb = 0.0;
            double lastNbz = 0.0;
            int akt = 0;
            int anzZahlungen = 0;
            string[][] result;

            // Rows are 1-based. i can jump forward inside an iteration, and the re-read at the end
            // of the loop always works on the last row consumed.
            int i = 1;
            while (i <= iAnzBuchungen)
            {
                DateTime rowDate = DateTime.MinValue;
                buff = new StringBuilder(255);
                row = -2;
                sBuchungstext = "";
                datum = "";
                nf = "";
                zins = insgesammt = haupt = haupt_sum = haupt_zins = nbz = nb = nbs = 0.0;
                ReadFokoZeile(iFoko, i, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                // The date is parsed as day.month.year from the dot-separated text. A failed parse
                // leaves DateTime.MinValue, and the grouping test below then ends the group at the
                // first row with a parsable date.
                if (row != -2)
                {
                    try
                    {
                        rowDate = new DateTime(Convert.ToInt32(datum.Split('.')[2]), Convert.ToInt32(datum.Split('.')[1]), Convert.ToInt32(datum.Split('.')[0]));
                    }
                    catch
                    {
                    }
                }
                // An opening row skips forward to the first later row whose FTCD_DISKONTIERUNG
                // equals the opening value. For example, with the opening at row 1 holding 500 and
                // row 3 holding 500 again, y becomes 4 and i becomes 3. Without a match i becomes
                // the last row.
                if (row == -2)
                {
                    // Die erste Zeile ist die Forderungserfassung
                    double startValue = haupt_sum;
                    int y = i + 1;
                    for (; y <= iAnzBuchungen; y++)
                    {
                        // Locals are not reset inside this scan, so a row whose FTCD_DISKONTIERUNG
                        // is empty keeps the previous row's value and can match straight away.
                        ReadFokoZeile(iFoko, y, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                        if (haupt_sum == startValue)
                        {
                            y++;
                            break;
                        }
                    }
                    i = y - 1;
                }
                else if (row >= 20 && row < 90)
                {
                    // Kinds 20 to 89 start a payment. Zahlung is stored negated here and negated
                    // again when the result is built, so it ends equal to this row's FTCD_ZINS.
                    zahlungen[anzZahlungen].Datum = datum;
                    zahlungen[anzZahlungen].Zahlung = -zins;
                    zahlungen[anzZahlungen].gezahlteHF = 0.0;
                    zahlungen[anzZahlungen].gezahlteZinsen = 0.0;
                    zahlungen[anzZahlungen].gezahlteNF = 0.0;
                    zahlungen[anzZahlungen].gezahlteGK = 0.0;
                    zahlungen[anzZahlungen].gezahlteRAGeb = 0.0;
                    zahlungen[anzZahlungen].SummeAnTC = 0.0;
                    // Only booking id and date are read cheaply first, to decide whether the next
                    // row still belongs to the payment before it is read in full.
                    int next = i + 1;
                    while (next <= iAnzBuchungen)
                    {
                        brt = -1;
                        GetFokoData(iFoko, 1, next, "FTCI_BRT_ID", buff);
                        if (buff.ToString().Length > 0)
                        {
                            brt = Convert.ToInt32(buff.ToString());
                        }
                        GetFokoData(iFoko, 1, next, "FTCD_DATUM", buff);
                        if (buff.ToString().Length > 0)
                        {
                            datum = buff.ToString();
                        }
                        DateTime nextDate = DateTime.MaxValue;
                        try
                        {
                            nextDate = new DateTime(Convert.ToInt32(datum.Split('.')[2]), Convert.ToInt32(datum.Split('.')[1]), Convert.ToInt32(datum.Split('.')[0]));
                        }
                        catch
                        {
                        }
                        // A following row joins the group only if its date parses, is not later
                        // than the payment date, and its booking id is positive. For example, a
                        // payment on 10.03.2020 in row 5 takes rows 6 and 7 dated 10.03.2020 and
                        // stops at row 8 dated 11.03.2020.
                        if (nextDate > rowDate || brt <= 0)
                        {
                            break;
                        }
                        // Captures the previous row's FTCD_DISKONTIERUNG before the reset, because
                        // the final else branch credits its change to gezahlteNF.
                        double lastHauptSum = haupt_sum;
                        buff = new StringBuilder(255);
                        sBuchungstext = "";
                        datum = "";
                        nf = "";
                        zins = insgesammt = haupt = haupt_sum = haupt_zins = nbz = nb = nbs = 0.0;
                        ReadFokoZeile(iFoko, next, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                        // A row that raises the FTCD_ZINS_HF total while its own FTCD_ZINS is
                        // positive ends the group without being consumed, so the outer loop
                        // processes it next.
                        if (lastHauptZins < haupt_zins && zins > 0.0)
                        {
                            break;
                        }
                        // Only the first total that moved is credited, tested in the order
                        // insgesammt, haupt, nb, haupt_zins, nbz, and that total's last value is
                        // advanced so the next grouped row is measured from it. For example,
                        // lastHaupt 1000 and haupt 900 add -100 to gezahlteHF.
                        if (lastInsgesammt != insgesammt)
                        {
                            zahlungen[anzZahlungen].gezahlteZinsen += insgesammt - lastInsgesammt;
                            zahlungen[anzZahlungen].SummeAnTC += insgesammt - lastInsgesammt;
                            lastInsgesammt = insgesammt;
                        }
                        else if (lastHaupt != haupt)
                        {
                            zahlungen[anzZahlungen].gezahlteHF += haupt - lastHaupt;
                            lastHaupt = haupt;
                        }
                        else if (lastNb != nb)
                        {
                            // For nb and haupt_zins changes, an akt of 5 goes to gezahlteGK and
                            // any other value to gezahlteRAGeb; both also count toward SummeAnTC.
                            if (akt == 5)
                            {
                                zahlungen[anzZahlungen].gezahlteGK += nb - lastNb;
                            }
                            else
                            {
                                zahlungen[anzZahlungen].gezahlteRAGeb += nb - lastNb;
                            }
                            zahlungen[anzZahlungen].SummeAnTC += nb - lastNb;
                            lastNb = nb;
                        }
                        else if (lastHauptZins != haupt_zins)
                        {
                            if (akt == 5)
                            {
                                zahlungen[anzZahlungen].gezahlteGK += haupt_zins - lastHauptZins;
                            }
                            else
                            {
                                zahlungen[anzZahlungen].gezahlteRAGeb += haupt_zins - lastHauptZins;
                            }
                            zahlungen[anzZahlungen].SummeAnTC += haupt_zins - lastHauptZins;
                            lastHauptZins = haupt_zins;
                        }
                        else if (lastNbz != nbz)
                        {
                            zahlungen[anzZahlungen].gezahlteZinsen += nbz - lastNbz;
                            zahlungen[anzZahlungen].SummeAnTC += nbz - lastNbz;
                            lastNbz = nbz;
                        }
                        else
                        {
                            // When none of the five totals moved, the change in FTCD_DISKONTIERUNG
                            // is credited to secondary claims and to SummeAnTC.
                            zahlungen[anzZahlungen].gezahlteNF += haupt_sum - lastHauptSum;
                            zahlungen[anzZahlungen].SummeAnTC += haupt_sum - lastHauptSum;
                        }
                        next++;
                    }
                    // next points at the first row not consumed, so i = next - 1 is the last
                    // grouped row, and i++ at the bottom resumes at next.
                    anzZahlungen++;
                    i = next - 1;
                }
                // Re-reading row i resets every last* total to the last consumed row, so the next
                // payment is measured against the state just before it, whatever the group loop
                // advanced.
                ReadFokoZeile(iFoko, i, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                lastInsgesammt = insgesammt;
                lastHaupt = haupt;
                lastNb = nb;
                lastHauptZins = haupt_zins;
                lastNbz = nbz;
                i++;
            }

            ReleaseFoko(iFoko);

            // Only the filled payment slots become result rows, in the order the payments appear
            // in the rows.
            result = new string[anzZahlungen][];
            for (int k = 0; k < result.Length; k++)
            {
                // Zahlung returns to the row's FTCD_ZINS value, and each bucket becomes the
                // decrease of its total; a principal drop from 1000 to 900 ends as gezahlteHF 100.
                zahlungen[k].Zahlung = -zahlungen[k].Zahlung;
                zahlungen[k].gezahlteHF = -zahlungen[k].gezahlteHF;
                zahlungen[k].gezahlteZinsen = -zahlungen[k].gezahlteZinsen;
                zahlungen[k].gezahlteNF = -zahlungen[k].gezahlteNF;
                zahlungen[k].gezahlteGK = -zahlungen[k].gezahlteGK;
                zahlungen[k].gezahlteRAGeb = -zahlungen[k].gezahlteRAGeb;
                zahlungen[k].SummeAnTC = -zahlungen[k].SummeAnTC;
                // gezahlteHF is the one bucket not added to SummeAnTC, so KontrollSumme equals
                // SummeAnTC plus gezahlteHF up to floating-point rounding.
                zahlungen[k].KontrollSumme = zahlungen[k].gezahlteHF + zahlungen[k].gezahlteZinsen + zahlungen[k].gezahlteNF + zahlungen[k].gezahlteGK + zahlungen[k].gezahlteRAGeb;
                // Columns: date, payment, principal, interest, secondary claims, GK, RAGeb,
                // SummeAnTC, KontrollSumme. The amounts use "0.00" with the current culture's
                // decimal separator.
                result[k] = new string[9];
                result[k][0] = zahlungen[k].Datum;
                result[k][1] = zahlungen[k].Zahlung.ToString("0.00");
                result[k][2] = zahlungen[k].gezahlteHF.ToString("0.00");
                result[k][3] = zahlungen[k].gezahlteZinsen.ToString("0.00");
                result[k][4] = zahlungen[k].gezahlteNF.ToString("0.00");
                result[k][5] = zahlungen[k].gezahlteGK.ToString("0.00");
                result[k][6] = zahlungen[k].gezahlteRAGeb.ToString("0.00");
                result[k][7] = zahlungen[k].SummeAnTC.ToString("0.00");
                result[k][8] = zahlungen[k].KontrollSumme.ToString("0.00");
            }
            return result;
        }

        /// <summary>
        /// One payment's totals while the five-argument GetFokoData accumulates it. All amounts are
        /// summed as differences of running totals and flipped in sign only when the result is
        /// built.
        /// </summary>
        public struct stCurantZahlung
        {
            public string Datum;
            public double Zahlung;
            public double gezahlteHF;
            public double gezahlteZinsen;
            public double gezahlteNF;
            public double gezahlteGK;
            public double gezahlteRAGeb;
            public double SummeAnTC;
            public double KontrollSumme;
        }

        /// <summary>
        /// Sends text to the configured Trace listeners; GetZahlungenHF and GetZahlungenDetail use
        /// it to trace their progress and errors.
        /// </summary>
        public static void Log(string sText)
        {
            Trace.WriteLine(sText);
        }

        /// <summary>
        /// Lists every change of the principal total (FTCD_FORD_FF) inside payment groups as
        /// [booking id, change]. It walks and groups the rows the same way as the five-argument
        /// GetFokoData, and any exception is logged and turned into an empty array after the handle
        /// is released.
        /// </summary>
        public static string[][] GetZahlungenHF(int iMatterNr, int iLocation, int iSubAccount, DateTime dtCalculation)
        {
            int iFoko = -1;
            StringBuilder buff;
            StringBuilder sFokositzHdl;
            StringBuilder sAnzBuchungen;
            StringBuilder sAnzFordAufst;
            StringBuilder sAnzTitel;
            StringBuilder sAnzMassnahmen;
            StringBuilder sTageszins;
            int iAnzBuchungen;
            string sMatterNr;
            try
            {
                buff = new StringBuilder(255);
                sFokositzHdl = new StringBuilder(255);
                sAnzBuchungen = new StringBuilder(255);
                sAnzFordAufst = new StringBuilder(255);
                sAnzTitel = new StringBuilder(255);
                sAnzMassnahmen = new StringBuilder(255);
                sTageszins = new StringBuilder(255);

                sMatterNr = null;
                MatterIntToStr(iMatterNr, iLocation, ref sMatterNr);
                Log("MatterIntToStr geklapppt mit " + sMatterNr + " " + iSubAccount.ToString());
                iFoko = GetFoko(sMatterNr, iSubAccount, "", -1, dtCalculation.ToString("dd.MM.yyyy"), 0, sFokositzHdl, sAnzBuchungen, sAnzFordAufst, sAnzTitel, sAnzMassnahmen, sTageszins);
                Log("Das Foko liegt zurück");
                // A handle of zero or below ends the call with no rows; it is still passed to
                // ReleaseFoko.
                if (iFoko <= 0)
                {
                    ReleaseFoko(iFoko);
                    return new string[0][];
                }
                string sSQL;
                // Same update as RefreshFoko when the first output buffer is empty or zero, except
                // that a failing update is ignored here.
                if (sFokositzHdl.Length == 0 || Convert.ToInt32(sFokositzHdl.ToString()) == 0)
                {
                    try
                    {
                        Log("update foko");
                        sSQL = "UPDATE Sonderbetreffzeile SET ArLohnfall_0=1, ArLohnfallDat_0='1899-12-30'";
                        sSQL += " WHERE Nr=" + iMatterNr.ToString() + " AND L1_K0=" + iLocation.ToString() + " AND Unterkontonr=" + iSubAccount.ToString();
                        Log("Update Foko soll ");
                        ExecuteSQL(sSQL);
                    }
                    catch
                    {
                    }
                }
                if (sFokositzHdl.Length > 0)
                {
                    Convert.ToInt32(sFokositzHdl.ToString());
                }
                if (sAnzBuchungen.Length > 0)
                {
                    iAnzBuchungen = Convert.ToInt32(sAnzBuchungen.ToString());
                }
                else
                {
                    iAnzBuchungen = 0;
                }
                if (sAnzFordAufst.Length > 0)
                {
                    Convert.ToInt32(sAnzFordAufst.ToString());
                }
                if (sAnzTitel.Length > 0)
                {
                    Convert.ToInt32(sAnzTitel.ToString());
                }
                if (sAnzMassnahmen.Length > 0)
                {
                    Convert.ToInt32(sAnzMassnahmen.ToString());
                }
                if (sTageszins.Length > 0)
                {
                    Convert.ToDouble(sTageszins.ToString());
                }

                Log("Zahlungen summieren");
                // Sized by the row count as an upper bound and trimmed into str2 at the end.
                string[][] str = new string[iAnzBuchungen][];
                int row = -2;
                int brt = -1;
                string sBuchungstext = "";
                string datum = "";
                string sBuchungsart = "";
                string nf = "";
                double zins, insgesammt, haupt_sum, haupt_zins, haupt, nb, nbz, nbs;
                double lastInsgesammt = 0.0;
                double lastHaupt = 0.0;
                double lastHauptZins = 0.0;
                double lastNb = 0.0;
                double lastNbz = 0.0;
                int akt = 0;
                int anzZahlungen = 0;

                int i = 1;
                while (i <= iAnzBuchungen)
                {
                    DateTime rowDate = DateTime.MinValue;
                    buff = new StringBuilder(255);
                    row = -2;
                    sBuchungstext = "";
                    datum = "";
                    nf = "";
                    zins = insgesammt = haupt = haupt_sum = haupt_zins = nbz = nb = nbs = 0.0;
                    Log("h -> ausführen für");
                    ReadFokoZeile(iFoko, i, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                    Log("ende h ");
                    if (row != -2)
                    {
                        try
                        {
                            rowDate = new DateTime(Convert.ToInt32(datum.Split('.')[2]), Convert.ToInt32(datum.Split('.')[1]), Convert.ToInt32(datum.Split('.')[0]));
                        }
                        catch
                        {
                        }
                    }
                    if (row == -2)
                    {
                        double startValue = haupt_sum;
                        int y = i + 1;
                        for (; y <= iAnzBuchungen; y++)
                        {
                            Log("h -> Anfangsdaten");
                            ReadFokoZeile(iFoko, y, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                            Log("ende h Anfangsdaten");
                            if (haupt_sum == startValue)
                            {
                                y++;
                                break;
                            }
                        }
                        i = y - 1;
                    }
                    else if (row >= 20 && row < 90)
                    {
                        Log("Zahlung gefunden");
                        int next = i + 1;
                        while (next <= iAnzBuchungen)
                        {
                            brt = -1;
                            GetFokoData(iFoko, 1, next, "FTCI_BRT_ID", buff);
                            if (buff.ToString().Length > 0)
                            {
                                brt = Convert.ToInt32(buff.ToString());
                            }
                            GetFokoData(iFoko, 1, next, "FTCD_DATUM", buff);
                            if (buff.ToString().Length > 0)
                            {
                                datum = buff.ToString();
                            }
                            DateTime nextDate = DateTime.MaxValue;
                            try
                            {
                                nextDate = new DateTime(Convert.ToInt32(datum.Split('.')[2]), Convert.ToInt32(datum.Split('.')[1]), Convert.ToInt32(datum.Split('.')[0]));
                            }
                            catch
                            {
                            }
                            if (nextDate > rowDate || brt <= 0)
                            {
                                break;
                            }
                            buff = new StringBuilder(255);
                            sBuchungstext = "";
                            datum = "";
                            nf = "";
                            zins = insgesammt = haupt = haupt_sum = haupt_zins = nbz = nb = nbs = 0.0;
                            Log("h -> Zahlungszeile");
                            ReadFokoZeile(iFoko, next, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                            if (lastHauptZins < haupt_zins && zins > 0.0)
                            {
                                break;
                            }
                            // The same first-changed-total order as the five-argument GetFokoData
                            // applies, but only a principal change produces output; the other
                            // branches just advance their last value.
                            if (lastInsgesammt != insgesammt)
                            {
                                lastInsgesammt = insgesammt;
                            }
                            else if (lastHaupt != haupt)
                            {
                                // zahlung merken
                                str[anzZahlungen] = new string[2];
                                // The change is not negated: a principal drop from 1000 to 900 in
                                // a row with booking id 7 gives ["7", "-100.00"].
                                str[anzZahlungen][0] = brt.ToString();
                                str[anzZahlungen][1] = (haupt - lastHaupt).ToString("0.00");
                                anzZahlungen++;
                                lastHaupt = haupt;
                            }
                            else if (lastNb != nb)
                            {
                                lastNb = nb;
                            }
                            else if (lastHauptZins != haupt_zins)
                            {
                                lastHauptZins = haupt_zins;
                            }
                            else if (lastNbz != nbz)
                            {
                                lastNbz = nbz;
                            }
                            next++;
                        }
                        i = next - 1;
                    }
                    ReadFokoZeile(iFoko, i, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                    lastInsgesammt = insgesammt;
                    lastHaupt = haupt;
                    lastNb = nb;
                    lastHauptZins = haupt_zins;
                    lastNbz = nbz;
                    i++;
                }

                Log("Enstandenes Array in ein naues schreiben");
                // Copies only the filled entries, so the caller gets exactly one entry per
                // recorded change.
                string[][] str2 = new string[anzZahlungen][];
                for (int k = 0; k < str2.Length; k++)
                {
                    str2[k] = str[k];
                }
                Log("ReleaseFoko ");
                ReleaseFoko(iFoko);
                return str2;
            }
            catch (Exception ex)
            {
                // Message and source go to Trace only; the caller sees an empty array, the same
                // result as a handle of zero.
                Log("Fehler: " + ex.Message + "\r\nim Modul: " + ex.Source);
                ReleaseFoko(iFoko);
                return new string[0][];
            }
        }

        /// <summary>
        /// Like GetZahlungenHF, but each recorded entry is [booking id, change, payment date], and
        /// the art flags choose which kinds of change are recorded. Errors are handled the same
        /// way: log, release, empty array.
        /// </summary>
        public static string[][] GetZahlungenDetail(int iMatterNr, int iLocation, int iSubAccount, DateTime dtCalculation, fokoArt art)
        {
            int iFoko = -1;
            StringBuilder buff;
            StringBuilder sFokositzHdl;
            StringBuilder sAnzBuchungen;
            StringBuilder sAnzFordAufst;
            StringBuilder sAnzTitel;
            StringBuilder sAnzMassnahmen;
            StringBuilder sTageszins;
            int iAnzBuchungen;
            string sMatterNr;
            try
            {
                buff = new StringBuilder(255);
                sFokositzHdl = new StringBuilder(255);
                sAnzBuchungen = new StringBuilder(255);
                sAnzFordAufst = new StringBuilder(255);
                sAnzTitel = new StringBuilder(255);
                sAnzMassnahmen = new StringBuilder(255);
                sTageszins = new StringBuilder(255);

                sMatterNr = null;
                MatterIntToStr(iMatterNr, iLocation, ref sMatterNr);
                Log("MatterIntToStr geklapppt mit " + sMatterNr + " " + iSubAccount.ToString());
                iFoko = GetFoko(sMatterNr, iSubAccount, "", -1, dtCalculation.ToString("dd.MM.yyyy"), 0, sFokositzHdl, sAnzBuchungen, sAnzFordAufst, sAnzTitel, sAnzMassnahmen, sTageszins);
                Log("Das Foko liegt zurück");
                if (iFoko <= 0)
                {
                    ReleaseFoko(iFoko);
                    return new string[0][];
                }
                string sSQL;
                if (sFokositzHdl.Length == 0 || Convert.ToInt32(sFokositzHdl.ToString()) == 0)
                {
                    try
                    {
                        Log("update foko");
                        sSQL = "UPDATE Sonderbetreffzeile SET ArLohnfall_0=1, ArLohnfallDat_0='1899-12-30'";
                        sSQL += " WHERE Nr=" + iMatterNr.ToString() + " AND L1_K0=" + iLocation.ToString() + " AND Unterkontonr=" + iSubAccount.ToString();
                        Log("Update Foko soll ");
                        ExecuteSQL(sSQL);
                    }
                    catch
                    {
                    }
                }
                if (sFokositzHdl.Length > 0)
                {
                    Convert.ToInt32(sFokositzHdl.ToString());
                }
                if (sAnzBuchungen.Length > 0)
                {
                    iAnzBuchungen = Convert.ToInt32(sAnzBuchungen.ToString());
                }
                else
                {
                    iAnzBuchungen = 0;
                }
                if (sAnzFordAufst.Length > 0)
                {
                    Convert.ToInt32(sAnzFordAufst.ToString());
                }
                if (sAnzTitel.Length > 0)
                {
                    Convert.ToInt32(sAnzTitel.ToString());
                }
                if (sAnzMassnahmen.Length > 0)
                {
                    Convert.ToInt32(sAnzMassnahmen.ToString());
                }
                if (sTageszins.Length > 0)
                {
                    Convert.ToDouble(sTageszins.ToString());
                }

                Log("Zahlungen summieren");
                string[][] str = new string[iAnzBuchungen][];
                int row = -2;
                int brt = -1;
                string sBuchungstext = "";
                string datum = "";
                string sBuchungsart = "";
                string nf = "";
                double zins, insgesammt, haupt_sum, haupt_zins, haupt, nb, nbz, nbs;
                double lastInsgesammt = 0.0;
                double lastHaupt = 0.0;
                double lastHauptZins = 0.0;
                double lastNb = 0.0;
                double lastNbz = 0.0;
                int akt = 0;
                int anzZahlungen = 0;

                int i = 1;
                while (i <= iAnzBuchungen)
                {
                    DateTime rowDate = DateTime.MinValue;
                    buff = new StringBuilder(255);
                    row = -2;
                    sBuchungstext = "";
                    datum = "";
                    string sZahlungsDatum = "";
                    nf = "";
                    zins = insgesammt = haupt = haupt_sum = haupt_zins = nbz = nb = nbs = 0.0;
                    Log("h -> ausführen für");
                    ReadFokoZeile(iFoko, i, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                    // Kept from the row that starts the iteration, so every entry in a payment
                    // group carries the payment row's date even though datum is overwritten by
                    // each grouped row.
                    sZahlungsDatum = datum;
                    Log("ende h ");
                    if (row != -2)
                    {
                        try
                        {
                            rowDate = new DateTime(Convert.ToInt32(datum.Split('.')[2]), Convert.ToInt32(datum.Split('.')[1]), Convert.ToInt32(datum.Split('.')[0]));
                        }
                        catch
                        {
                        }
                    }
                    if (row == -2)
                    {
                        double startValue = haupt_sum;
                        int y = i + 1;
                        for (; y <= iAnzBuchungen; y++)
                        {
                            Log("h -> Anfangsdaten");
                            ReadFokoZeile(iFoko, y, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                            Log("ende h Anfangsdaten");
                            if (haupt_sum == startValue)
                            {
                                y++;
                                break;
                            }
                        }
                        i = y - 1;
                    }
                    else if (row >= 20 && row < 90) // Nur dann darstellen, wenn eine Zahlung stattgefunden hat
                    {
                        Log("Zahlung gefunden");
                        int next = i + 1;
                        while (next <= iAnzBuchungen)
                        {
                            brt = -1;
                            GetFokoData(iFoko, 1, next, "FTCI_BRT_ID", buff);
                            if (buff.ToString().Length > 0)
                            {
                                brt = Convert.ToInt32(buff.ToString());
                            }
                            GetFokoData(iFoko, 1, next, "FTCD_DATUM", buff);
                            if (buff.ToString().Length > 0)
                            {
                                datum = buff.ToString();
                            }
                            DateTime nextDate = DateTime.MaxValue;
                            try
                            {
                                nextDate = new DateTime(Convert.ToInt32(datum.Split('.')[2]), Convert.ToInt32(datum.Split('.')[1]), Convert.ToInt32(datum.Split('.')[0]));
                            }
                            catch
                            {
                            }
                            if (nextDate > rowDate || brt <= 0)
                            {
                                break;
                            }
                            buff = new StringBuilder(255);
                            sBuchungstext = "";
                            datum = "";
                            nf = "";
                            zins = insgesammt = haupt = haupt_sum = haupt_zins = nbz = nb = nbs = 0.0;
                            Log("h -> Zahlungszeile");
                            ReadFokoZeile(iFoko, next, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                            if (lastHauptZins < haupt_zins && zins > 0.0)
                            {
                                break;
                            }
                            if (lastInsgesammt != insgesammt)
                            {
                                if ((art & fokoArt.ZHF) == fokoArt.HF) // damit keine Zins-Verluste dargestellt werden
                                {
                                    str[anzZahlungen] = new string[3];
                                    str[anzZahlungen][0] += brt.ToString();
                                    str[anzZahlungen][1] += (insgesammt - lastInsgesammt).ToString("0.00");
                                    str[anzZahlungen][2] = sZahlungsDatum;
                                    anzZahlungen++;
                                }
                                lastInsgesammt = insgesammt;
                            }
                            else if (lastHaupt != haupt)
                            {
                                // With art = HF | ZKF, a principal change from 1000 to 900 records
                                // ["7", "-100.00", payment date] and an nbz change from 50 to 40
                                // records "-10.00". Principal changes are skipped when art lacks
                                // HF, but lastHaupt still advances.
                                if ((art & fokoArt.HF) == fokoArt.HF) // damit keine andere Forderung auf diesem Wege dargestellt wird (ungefilterte PayCalculation)
                                {
                                    str[anzZahlungen] = new string[3];
                                    str[anzZahlungen][0] += brt.ToString();
                                    str[anzZahlungen][1] += (haupt - lastHaupt).ToString("0.00");
                                    str[anzZahlungen][2] = sZahlungsDatum;
                                    anzZahlungen++;
                                }
                                lastHaupt = haupt;
                            }
                            else if (lastNb != nb)
                            {
                                if ((art & fokoArt.KF) == fokoArt.ZHF) // damit keine Zins-Verluste dargestellt werden
                                {
                                    str[anzZahlungen] = new string[3];
                                    str[anzZahlungen][0] += brt.ToString();
                                    str[anzZahlungen][1] += (nb - lastNb).ToString("0.00");
                                    str[anzZahlungen][2] = sZahlungsDatum;
                                    anzZahlungen++;
                                }
                                lastNb = nb;
                            }
                            else if (lastHauptZins != haupt_zins)
                            {
                                // Changes of the FTCD_ZINS_HF total are recorded only when art
                                // contains UKF.
                                if ((art & fokoArt.UKF) == fokoArt.UKF)
                                {
                                    str[anzZahlungen] = new string[3];
                                    str[anzZahlungen][0] += brt.ToString();
                                    str[anzZahlungen][1] += (haupt_zins - lastHauptZins).ToString("0.00");
                                    str[anzZahlungen][2] = sZahlungsDatum;
                                    anzZahlungen++;
                                }
                                lastHauptZins = haupt_zins;
                            }
                            else if (lastNbz != nbz)
                            {
                                if ((art & fokoArt.ZKF) == fokoArt.ZKF) // damit keine andere Forderung auf diesem Wege dargestellt wird (ungefilterte PayCalculation)
                                {
                                    str[anzZahlungen] = new string[3];
                                    str[anzZahlungen][0] += brt.ToString();
                                    str[anzZahlungen][1] += (nbz - lastNbz).ToString("0.00");
                                    str[anzZahlungen][2] = sZahlungsDatum;
                                    anzZahlungen++;
                                }
                                lastNbz = nbz;
                            }
                            next++;
                        }
                        i = next - 1;
                    }
                    ReadFokoZeile(iFoko, i, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                    lastInsgesammt = insgesammt;
                    lastHaupt = haupt;
                    lastNb = nb;
                    lastHauptZins = haupt_zins;
                    lastNbz = nbz;
                    i++;
                }

                Log("Enstandenes Array in ein naues schreiben");
                string[][] str2 = new string[anzZahlungen][];
                for (int k = 0; k < str2.Length; k++)
                {
                    str2[k] = str[k];
                }
                Log("ReleaseFoko ");
                ReleaseFoko(iFoko);
                return str2;
            }
            catch (Exception ex)
            {
                Log("Fehler: " + ex.Message + "\r\nim Modul: " + ex.Source);
                ReleaseFoko(iFoko);
                return new string[0][];
            }
        }

        /// <summary>
        /// Bit flags combined with | by callers of GetZahlungenDetail; each value is a distinct
        /// power of two, so any subset can be passed at once.
        /// </summary>
        [Flags]
        public enum fokoArt
        {
            ZHF = 1,
            HF = 2,
            ZKF = 4,
            KF = 8,
            UKF = 16
        }

        /// <summary>
        /// Builds a full statement table with one FokoDataRow-shaped row for each opening block,
        /// for each payment and for each row grouped under a payment, plus rows for any other
        /// booking kind. The handle is released on the normal path, and there is no exception
        /// handling here, so parse errors reach the caller.
        /// </summary>
        public static string[][] GetFokoData(int iMatterNr, int iLocation, int iSubAccount, DateTime dtCalculation)
        {
            string[][] str;
            StringBuilder buff = new StringBuilder(255);
            StringBuilder sFokositzHdl = new StringBuilder(255);
            StringBuilder sAnzBuchungen = new StringBuilder(255);
            StringBuilder sAnzFordAufst = new StringBuilder(255);
            StringBuilder sAnzTitel = new StringBuilder(255);
            StringBuilder sAnzMassnahmen = new StringBuilder(255);
            StringBuilder sTageszins = new StringBuilder(255);
            int iAnzBuchungen;
            int iFoko;
            string sMatterNr = null;
            MatterIntToStr(iMatterNr, iLocation, ref sMatterNr);
            iFoko = GetFoko(sMatterNr, iSubAccount, "", -1, dtCalculation.ToString("dd.MM.yyyy"), 0, sFokositzHdl, sAnzBuchungen, sAnzFordAufst, sAnzTitel, sAnzMassnahmen, sTageszins);
            if (sFokositzHdl.Length > 0)
            {
                Convert.ToInt32(sFokositzHdl.ToString());
            }
            if (sAnzBuchungen.Length > 0)
            {
                iAnzBuchungen = Convert.ToInt32(sAnzBuchungen.ToString());
            }
            else
            {
                iAnzBuchungen = 0;
            }
            if (sAnzFordAufst.Length > 0)
            {
                Convert.ToInt32(sAnzFordAufst.ToString());
            }
            if (sAnzTitel.Length > 0)
            {
                Convert.ToInt32(sAnzTitel.ToString());
            }
            if (sAnzMassnahmen.Length > 0)
            {
                Convert.ToInt32(sAnzMassnahmen.ToString());
            }
            if (sTageszins.Length > 0)
            {
                Convert.ToDouble(sTageszins.ToString());
            }

            // Each output row uses up at least one input row, so the row count is enough capacity;
            // j counts the rows filled so far.
            str = new string[iAnzBuchungen][];
            int row = -2;
            int brt = -1;
            int j = 0;
            int akt = 0;
            DateTime lastDate = DateTime.MinValue;
            string sBuchungstext = "";
            string datum = "";
            string sBuchungsart = "";
            string nf = "";
            double zins, insgesammt, haupt_sum, haupt_zins, haupt, nb, nbz, nbs;
            double lastInsgesammt = 0.0;
            double lastHaupt = 0.0;
            double lastHauptZins = 0.0;
            double lastNb = 0.0;
            double lastNbz = 0.0;
            string[][] str_2;

            int i = 1;
            while (i <= iAnzBuchungen)
            {
                buff = new StringBuilder(255);
                row = -2;
                sBuchungstext = "";
                datum = "";
                nf = "";
                zins = insgesammt = haupt = haupt_sum = haupt_zins = nbz = nb = nbs = 0.0;
                // Every output row has RowLength columns, laid out as in FokoDataRow. Columns that are
                // never set stay null.
                str[j] = new string[(int)FokoDataRow.RowLength];
                ReadFokoZeile(iFoko, i, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                if (row != -2)
                {
                    try
                    {
                        // Kept across iterations and updated for every non-opening row with a
                        // parsable date; payment groups compare their rows against it.
                        lastDate = new DateTime(Convert.ToInt32(datum.Split('.')[2]), Convert.ToInt32(datum.Split('.')[1]), Convert.ToInt32(datum.Split('.')[0]));
                    }
                    catch
                    {
                    }
                }
                if (row == -2)
                {
                    // The opening row shows the opening totals. Its Buchungsart is "Anfangsdaten",
                    // because ReadFokoZeile sets that text for booking kind -2.
                    str[j][(int)FokoDataRow.Buchungsart] = sBuchungstext;
                    str[j][(int)FokoDataRow.unverzinslicheKosten] = haupt_zins.ToString("0.00");
                    str[j][(int)FokoDataRow.ZinsenAufHF] = insgesammt.ToString("0.00");
                    str[j][(int)FokoDataRow.Hauptforderung] = haupt.ToString("0.00");
                    // The Betrag column of the opening row is the interest accrued on principal and on
                    // secondary claims since the last totals. Those are still zero on the first
                    // pass.
                    str[j][(int)FokoDataRow.Betrag] = (insgesammt - lastInsgesammt + (nbz - lastNbz)).ToString("0.00");
                    str[j][(int)FokoDataRow.verzinzlicheKosten] = nb.ToString("0.00");
                    str[j][(int)FokoDataRow.KZins] = nbz.ToString("0.00");
                    str[j][(int)FokoDataRow.ZinsDisk] = nbs.ToString("0.00");
                    // Same skip-ahead as in the five-argument GetFokoData, except that the row
                    // after the match is read to date the opening row.
                    double nextrow = haupt_sum;
                    int y = i + 1;
                    for (; y <= iAnzBuchungen; y++)
                    {
                        ReadFokoZeile(iFoko, y, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                        if (haupt_sum == nextrow)
                        {
                            y++;
                            // The row after the match supplies the date for "Forderungserfassung".
                            // If that date is empty the loop stops and Datum stays null.
                            ReadFokoZeile(iFoko, y, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                            if (datum.Length <= 0)
                            {
                                break;
                            }
                            str[j][(int)FokoDataRow.Datum] = datum;
                            str[j][(int)FokoDataRow.Buchungstext] = "Forderungserfassung " + str[j][(int)FokoDataRow.Datum];
                            break;
                        }
                    }
                    // Without a match, or when the match is the last row, the calculation date is
                    // used as the opening date instead.
                    if (y > iAnzBuchungen)
                    {
                        str[j][(int)FokoDataRow.Datum] = dtCalculation.ToString("dd.MM.yyyy");
                        str[j][(int)FokoDataRow.Buchungstext] = "Forderungserfassung " + str[j][(int)FokoDataRow.Datum];
                    }
                    i = y - 1;
                }
                else if (row >= 20 && row < 90)
                {
                    // The payment row itself is written in full, with its FTCD_KZINS_BIS text as
                    // Buchungstext.
                    str[j][(int)FokoDataRow.BuchNr] = brt.ToString();
                    str[j][(int)FokoDataRow.Datum] = datum;
                    str[j][(int)FokoDataRow.Buchungsart] = sBuchungstext;
                    str[j][(int)FokoDataRow.Buchungstext] = nf;
                    str[j][(int)FokoDataRow.unverzinslicheKosten] = haupt_zins.ToString("0.00");
                    str[j][(int)FokoDataRow.ZinsenAufHF] = insgesammt.ToString("0.00");
                    str[j][(int)FokoDataRow.verzinzlicheKosten] = nb.ToString("0.00");
                    str[j][(int)FokoDataRow.KZins] = nbz.ToString("0.00");
                    // Betrag is the negated FTCD_ZINS of the payment row; other booking kinds
                    // write it without negation.
                    str[j][(int)FokoDataRow.Betrag] = (zins * -1.0).ToString("0.00");
                    str[j][(int)FokoDataRow.Hauptforderung] = haupt.ToString("0.00");
                    int y = i + 1;
                    // Advances to a fresh output slot for the grouped rows. The same grouping rule
                    // as the other readers applies, using lastDate as the payment date.
                    j++;
                    while (y <= iAnzBuchungen)
                    {
                        brt = -1;
                        DateTime fd = DateTime.MaxValue;
                        GetFokoData(iFoko, 1, y, "FTCI_BRT_ID", buff);
                        if (buff.ToString().Length > 0)
                        {
                            brt = Convert.ToInt32(buff.ToString());
                        }
                        GetFokoData(iFoko, 1, y, "FTCD_DATUM", buff);
                        if (buff.ToString().Length > 0)
                        {
                            datum = buff.ToString();
                        }
                        try
                        {
                            fd = new DateTime(Convert.ToInt32(datum.Split('.')[2]), Convert.ToInt32(datum.Split('.')[1]), Convert.ToInt32(datum.Split('.')[0]));
                        }
                        catch
                        {
                        }
                        if (fd > lastDate || brt <= 0)
                        {
                            break;
                        }
                        buff = new StringBuilder(255);
                        sBuchungstext = "";
                        datum = "";
                        nf = "";
                        double lastHauptSum = haupt_sum;
                        zins = insgesammt = haupt = haupt_sum = haupt_zins = nbz = nb = nbs = 0.0;
                        // Each grouped row gets its own output row. If the FTCD_ZINS_HF check
                        // below breaks, this slot is left unfinished and is reallocated by the
                        // next outer iteration.
                        str[j] = new string[(int)FokoDataRow.RowLength];
                        ReadFokoZeile(iFoko, y, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                        if (lastHauptZins < haupt_zins && zins > 0.0)
                        {
                            break;
                        }
                        // Defaults used when none of the tracked totals moved: the row's own
                        // negated FTCD_ZINS with the secondary-claims text.
                        str[j][(int)FokoDataRow.Buchungstext] = "Zahlung auf NF" + nf;
                        str[j][(int)FokoDataRow.Betrag] = (zins * -1.0).ToString("0.00");
                        // The first moved total in the usual order sets Betrag to its change.
                        // Changes of insgesammt and nbz also switch the text, and the last
                        // fallback uses the FTCD_DISKONTIERUNG change when only that moved.
                        if (lastInsgesammt != insgesammt)
                        {
                            str[j][(int)FokoDataRow.Buchungstext] = "Zahlung auf eingangsgebührenFG" + nf;
                            str[j][(int)FokoDataRow.Betrag] = (insgesammt - lastInsgesammt).ToString("0.00");
                            lastInsgesammt = insgesammt;
                        }
                        else if (lastHaupt != haupt)
                        {
                            str[j][(int)FokoDataRow.Betrag] = (haupt - lastHaupt).ToString("0.00");
                            lastHaupt = haupt;
                        }
                        else if (lastNb != nb)
                        {
                            str[j][(int)FokoDataRow.Betrag] = (nb - lastNb).ToString("0.00");
                            lastNb = nb;
                        }
                        else if (lastHauptZins != haupt_zins)
                        {
                            str[j][(int)FokoDataRow.Betrag] = (haupt_zins - lastHauptZins).ToString("0.00");
                            lastHauptZins = haupt_zins;
                        }
                        else if (lastNbz != nbz)
                        {
                            str[j][(int)FokoDataRow.Betrag] = (nbz - lastNbz).ToString("0.00");
                            str[j][(int)FokoDataRow.Buchungstext] = "Zahlung auf eingangsgebührenFG" + nf;
                            lastNbz = nbz;
                        }
                        else if (haupt_sum != lastHauptSum)
                        {
                            str[j][(int)FokoDataRow.Betrag] = (haupt_sum - lastHauptSum).ToString("0.00");
                        }
                        y++;
                        j++;
                    }
                    i = y - 1;
                    // j already points past the last written row, and the outer loop adds one
                    // again, so this decrement prevents an empty row being counted.
                    j--;
                }
                else
                {
                    // Any other booking kind becomes a single row copied from the booking, with
                    // Betrag unchanged in sign.
                    str[j][(int)FokoDataRow.BuchNr] = brt.ToString();
                    str[j][(int)FokoDataRow.Datum] = datum;
                    str[j][(int)FokoDataRow.Buchungsart] = sBuchungstext;
                    str[j][(int)FokoDataRow.Buchungstext] = nf;
                    str[j][(int)FokoDataRow.Betrag] = zins.ToString("0.00");
                    str[j][(int)FokoDataRow.verzinzlicheKosten] = nb.ToString("0.00");
                    str[j][(int)FokoDataRow.KZins] = nbz.ToString("0.00");
                    str[j][(int)FokoDataRow.unverzinslicheKosten] = haupt_zins.ToString("0.00");
                    str[j][(int)FokoDataRow.ZinsenAufHF] = insgesammt.ToString("0.00");
                    str[j][(int)FokoDataRow.Hauptforderung] = haupt.ToString("0.00");
                }
                // As in the other readers, the last* totals are reset from the last consumed row
                // before moving on.
                ReadFokoZeile(iFoko, i, ref row, ref sBuchungstext, ref brt, ref datum, ref sBuchungsart, ref zins, ref insgesammt, ref haupt, ref haupt_sum, ref haupt_zins, ref nbz, ref nb, ref nf, ref nbs, ref akt);
                lastInsgesammt = insgesammt;
                lastHaupt = haupt;
                lastNb = nb;
                lastHauptZins = haupt_zins;
                lastNbz = nbz;
                i++;
                j++;
            }

            // Only the j filled rows are returned; unused slots of str are dropped.
            str_2 = new string[j][];
            for (int k = 0; k < j; k++)
            {
                str_2[k] = str[k];
            }
            ReleaseFoko(iFoko);
            return str_2;
        }
        #endregion

        #region Adress
        public static int ShowAddressSelectDialog(ref int iAddressNr, ref int iLocation)
        {
            // Test Code
            Microsoft.VisualBasic.Interaction.MsgBox("Hier öffnet sich der Adressdialog!", Microsoft.VisualBasic.MsgBoxStyle.OkOnly, null);
            iAddressNr = 1;
            iLocation = 100;
            return 1;
        }

        /// <summary>
        /// Opens the address given as text through the automation object and returns that call's
        /// result unchanged.
        /// </summary>
        public static int ShowAddressSelectDialog(string Adresse_K0)
        {
            var adr = new Akte.AkteAutomation();
            return adr.OpenAdresse(Adresse_K0);
        }

        public static string GetAddressDescription(int iAddressNr, int iLocation)
        {
            return "Bundesrepublik Deutschland - ";
        }
        #endregion

        public static string GetRubrum(int iNr, int iStandortO)
        {
            return "EV: Calnelin  ut GmbH % 6 / SR 607/17 TAX R";
        }

        /// <summary>
        /// Starts from the empty matter XML that AkteTools.StringToAktNr(null) returns and loads it
        /// into a DataSet. Location and number are written into the first row of table "akte" and
        /// the DataSet is serialised back to XML. The template must contain that table with at
        /// least one row, or the indexers throw.
        /// </summary>
        public static string MatterIntToXml(int iRegisterNr, int iStandortO)
        {
            new Akte.AkteDaten();
            Akte.AkteTools m = new Akte.AkteTools();
            StringReader tr = new StringReader(m.StringToAktNr(null));
            DataSet ds = new DataSet();
            ds.ReadXml(tr);
            // The location goes into column L1_K0 and the register number into column nr;
            // MatterIntToStr, OpenMatter and the Foko readers all build their matter from this
            // XML.
            ds.Tables["akte"].Rows[0]["L1_K0"] = iStandortO;
            ds.Tables["akte"].Rows[0]["nr"] = iRegisterNr;
            StringWriter sw = new StringWriter();
            ds.WriteXml(sw);
            return sw.ToString();
        }

        /// <summary>
        /// RowLength shares the enum with the column indices. Its value 13 is one more than the
        /// highest index 12, and it is used only as the array length.
        /// </summary>
        public enum FokoDataRow
        {
            RowLength = 13,
            BuchNr = 0,
            Datum = 1,
            Buchungsart = 2,
            Buchungstext = 3,
            KZins = 4,
            unverzinslicheKosten = 5,
            verzinzlicheKosten = 6,
            ZinsenAufHF = 7,
            Hauptforderung = 8,
            Betrag = 9,
            ZinsDisk = 10,
            Nebenforderung = 11,
            ZinsenAufNF = 12
        }

        /// <summary>
        /// Uses the managed Foko classes instead of the native imports. It builds a key XML for the
        /// matter and account number, opens the account, and shows the handle and the status text
        /// read from table 3 row 0 in message boxes. Any exception is shown with its source as the
        /// caption.
        /// </summary>
        public void GetFokoSummenUndSalden(int iRegisterNr, int iStandortO, int iFokoNr)
        {
            try
            {
                string sAktennr = null, sFoko = null, sStatus = null;
                int iFokoNummer = -1;
                int iAnzBuchungen = 0, iAnzFordAufst = 0, iAnzTitel = 0, iAnzMassnahmen = 0, iAnzZinsStaffeln = 0;
                double dTageszins = 0;
                Foko.FokoTools fokoTools = new Foko.FokoTools();

                Foko.FokoDaten fokoDaten = new Foko.FokoDaten();
                MatterIntToStr(iRegisterNr, iStandortO, ref sAktennr);
                sFoko = fokoTools.FokoKeyToXML(sAktennr, iFokoNr);

                iFokoNummer = fokoDaten.GetFoko(sFoko, out iAnzBuchungen, out iAnzFordAufst, out iAnzTitel, out iAnzMassnahmen, out iAnzZinsStaffeln, out dTageszins);

                MessageBox.Show(iFokoNummer.ToString());
                fokoDaten.GetFokoData(iFokoNummer, 3, 0, null, out sStatus);
                MessageBox.Show(sStatus);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ex.Source);
            }
        }

        #region Anrechnung,Vorbelastung Gelder - Buchungsparameter
        /// <summary>
        /// Calls the five-argument GetFokoData once for each entry of SubFokoNr, so result [i]
        /// belongs to SubFokoNr[i]. An empty array gives an empty result.
        /// </summary>
        public static string[][][] GetFokosFromMatter(int iMatterNr, int iLocation, DateTime dtCalculation, int[] SubFokoNr, int iDetails)
        {
            string[][][] Fs = new string[SubFokoNr.Length][][];
            for (int i = 0; i < SubFokoNr.Length; i++)
            {
                Fs[i] = GetFokoData(iMatterNr, iLocation, SubFokoNr[i], dtCalculation, iDetails);
            }
            return Fs;
        }
        #endregion

        /// <summary>
        /// Reads the first nr and l1_k0 elements under any akte element. XPath is case-sensitive,
        /// so the element names must match exactly, and a missing element leaves the matching ref
        /// value as the caller passed it.
        /// </summary>
        public static void MatterXmlAsInt(string xmlMatter, ref int iMatterNr, ref int iLocation)
        {
            // DTDs are skipped and no resolver is set, so parsing uses only the given string and
            // loads nothing external.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            XPathDocument doc = new XPathDocument(XmlReader.Create(new StringReader(xmlMatter), settings));
            XPathNavigator nav = doc.CreateNavigator();
            XPathNodeIterator sl;
            sl = nav.Select("//akte/nr");
            if (sl.Count > 0)
            {
                sl.MoveNext();
                iMatterNr = Convert.ToInt32(sl.Current.Value);
            }
            sl = nav.Select("//akte/l1_k0");
            if (sl.Count > 0)
            {
                sl.MoveNext();
                iLocation = Convert.ToInt32(sl.Current.Value);
            }
        }

        /// <summary>
        /// Builds an aMessage XML document and hands its InnerXml to AkteDaten.CopyToSdd. The info
        /// part names the address through L1_K0 (location, default 100) and Link (number), and the
        /// body holds one akte element for each row the query returns.
        /// </summary>
        public static void AdresssynchronisationEODB(int adressNr, int adressSO = 100)
        {
            DatevConnection datev = new DatevConnection("db-drametia01", "KDKZRMDSEPA", "TELSAREX_V01_KDKZRMDSEPA");
            Akte.AkteDaten dat = new Akte.AkteDaten();
            string sql = "SELECT IBAN, BIC, Mandatsreferenz, Mandatsdatum, AdressNr, Adresslochung, IBAN_Datum ";
            XmlDocument xMessage_out = new XmlDocument();
            XmlNode root = xMessage_out.CreateElement("aMessage");
            XmlNode info = xMessage_out.CreateElement("info");
            XmlNode ADR = xMessage_out.CreateElement("akte");
            XmlNode Link = xMessage_out.CreateElement("Link");
            Link.InnerText = adressNr.ToString();
            XmlNode LochNr = xMessage_out.CreateElement("L1_K0");
            LochNr.InnerText = adressSO.ToString();
            ADR.AppendChild(LochNr);
            ADR.AppendChild(Link);
            info.AppendChild(ADR);
            root.AppendChild(info);
            // The info variable is reused for the body element after the real info element has
            // been attached to root, so root ends up with info first and body second.
            info = xMessage_out.CreateElement("body");
            sql = "SELECT Nachname, Vorname1, AdrBetreffzeilen, IsNatPerson ";
            sql = string.Format(sql, adressNr.ToString(), adressSO.ToString());
            // The rows returned here drive the body; with no rows the body element is still added,
            // just empty.
            DataTable dT = datev.GetSqlAsDataTable(sql, null);
            Console.WriteLine("Datatatable " + dT.Rows.Count.ToString() + "zeilen bereit gestellt");
            foreach (DataRow dRow in dT.Rows)
            {
                ADR = xMessage_out.CreateElement("akte");
                XmlNode nachname = xMessage_out.CreateElement("Nachname");
                XmlNode vorname = xMessage_out.CreateElement("Vorname1");
                XmlNode adr2 = xMessage_out.CreateElement("AdrBetreffzeilen");
                XmlNode isNatPerson = xMessage_out.CreateElement("IsNatPerson");
                nachname.InnerText = dRow["Nachname"].ToString();
                vorname.InnerText = dRow["Vorname1"].ToString();
                adr2.InnerText = dRow["AdrBetreffzeilen"].ToString();
                isNatPerson.InnerText = dRow["IsNatPerson"].ToString();
                // Vorname1 is appended before Nachname, so each body akte element lists the first
                // name, last name, AdrBetreffzeilen and IsNatPerson in that order.
                ADR.AppendChild(vorname);
                ADR.AppendChild(nachname);
                ADR.AppendChild(adr2);
                ADR.AppendChild(isNatPerson);
                info.AppendChild(ADR);
            }
            root.AppendChild(info);
            xMessage_out.AppendChild(root);
            // InnerXml of the document is the serialised aMessage element, without an XML
            // declaration, since none was added.
            dat.CopyToSdd(xMessage_out.InnerXml);
        }
    }
}
