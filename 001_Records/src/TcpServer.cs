/*
 * Runs a blocking TCP server that hands record data, files and query results to registered clients
 * over a framed text protocol encoded with per-client keys. The constructor reads one
 * configuration row from the SQLite store, starts the shared listener and then calls
 * StartServerThread in a loop. Each StartServerThread call prepares drive mappings and the records
 * login, blocks in AcceptTcpClient, and starts a fresh StartServerThread thread before serving its
 * own client, so another thread goes back to waiting for the next connection. A connection first
 * passes a handshake, either a registration decoded with a date-and-port key or a match against
 * registered rows, and then a command loop answers requests through WriteStringToStream. The
 * listener, port, package size, connection counter and configuration paths are static and shared
 * by every thread.
 */
using NorriZo.ZalsalorCenter.Data;
using NorriZo.Framework.Basis.Utilities;
using NorriZo.Framework.FileConvert;
using NorriZo.Lib.Phantasy;
using Records;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;


/// <summary>
/// Every field is static, so all instances and all serving threads share one listener and one
/// configuration; constructing an instance does not return until an exception leaves the accept
/// loop.
/// </summary>
public class TcpServer
{
    /// <summary>
    /// Startup path of the application.
    /// </summary>
    private static string mstPath = System.Windows.Forms.Application.StartupPath;

    #region fields

    /// <summary>
    /// Listens for connections.
    /// </summary>
    private static TcpListener listener;
    /// <summary>
    /// Number of connected users.
    /// </summary>
    private static int requestCount = 0;

    /// <summary>
    /// Framing markers shared by WriteStringToStream and WriteStringsToList: a message is the start
    /// marker, then rows that each open with the row-start marker and close with the row-end
    /// marker, each cell wrapped in the column markers, then the end marker.
    /// </summary>
    private static string constStartTransmission = Strings.ec(18633);
    private static string constEndTransmission = Strings.ec(18648);
    private static string constRowStart = Strings.ec(18696);
    private static string constRowEnd = Strings.ec(18665);
    private static string constColStart = Strings.ec(18687);
    private static string constColEnd = Strings.ec(18676);

    /// <summary>
    /// IP adress of server.
    /// </summary>
    private static string serverHostName = "";

    /// <summary>
    /// Path to Ini-File
    /// </summary>
    private static string sZalsalorIni = System.Windows.Forms.Application.StartupPath + Strings.ec(20229);
    /// <summary>
    /// Scratch directory that the constructor empties and recreates; file-list requests build their
    /// zip archives here, and the download commands read them back from here by name.
    /// </summary>
    private static string zalsalorTmpPath = System.Windows.Forms.Application.StartupPath + Strings.ec(20260);
    /// <summary>
    /// Section name that every IniReader lookup in this class reads from.
    /// </summary>
    private static string sSectionCMC = Strings.ec(20279);

    /// <summary>
    /// Filled from columns 3 to 5 of the configuration row in the constructor; strRegistryPath is
    /// cut apart in StartServerThread when the mapped drive is missing, so that row must be read
    /// before the first call.
    /// </summary>
    private static string strRegistryPath;
    private static string strRegPort;
    private static string strRemoteAppPath;

    /// <summary>
    /// Port number to listen on.
    /// </summary>
    private static int port = 12350;
    /// <summary>
    /// Number of bytes in one request package.
    /// </summary>
    private static int requestPackageSize = 1024;

    /// <summary>
    /// Chooses the branch in SQLHandle: false sends queries through mSQLHandle, true through
    /// SQLFlexibleConnection.
    /// </summary>
    internal static bool useOleDb = false;

    /// <summary>
    /// Indexed by a nibble value from 0 to 15 in GetFileSize and WriteFileAndDeleteToStream, so it
    /// must hold at least sixteen characters.
    /// </summary>
    private static string hexDigits = Strings.ec(20288);
    #endregion fields

    #region ini-file access methods

    /// <summary>
    /// Each of these getters builds a new IniReader and reads the file again on every access, so an
    /// edit to the ini file is seen on the next read; several of them are read many times per
    /// connection.
    /// </summary>
    private static string strZalsalorIni
    {
        get
        {
            IniReader ini = new IniReader(sZalsalorIni);

            return ini.ReadString(sSectionCMC, Strings.ec(1));
        }
    }

    /// <summary>
    /// A non-empty mapping selected in PhantasyDBAccess wins; only when it is empty does the ini
    /// value apply.
    /// </summary>
    private static string strLwMapping
    {
        get
        {
            if (PhantasyDBAccess.SelectedMappingLw.Length > 0)
                return PhantasyDBAccess.SelectedMappingLw;
            else
            {
                IniReader ini = new IniReader(sZalsalorIni);

                return ini.ReadString(sSectionCMC, Strings.ec(18));
            }
        }
    }

    private static string strDMSMappingLw
    {
        get
        {
            IniReader ini = new IniReader(sZalsalorIni);

            return ini.ReadString(sSectionCMC, Strings.ec(37));
        }
    }

    private static string strIpNetworkPath
    {
        get
        {
            IniReader ini = new IniReader(sZalsalorIni);

            // The configured path has two substrings stripped out before use; a second value from
            // the same section goes to the drive mapping call.
            string ipPath = ini.ReadString(sSectionCMC, Strings.ec(54)).Replace(Strings.ec(85), "").Replace(Strings.ec(88), "");
            string ipPath2 = ini.ReadString(sSectionCMC, Strings.ec(91));

            // Reading this property can map a network drive as a side effect, whenever the probed
            // directory under the path is not found.
            if (!System.IO.Directory.Exists(ipPath + Strings.ec(124)))
            {
                SystemInfo.MapNetworkDriveConnect(ipPath, ipPath2, null, null);
            }

            // The result is the stripped path wrapped in a fixed prefix and suffix; mSQLHandle
            // passes it straight to OleDbConnection as its connection string.
            string ipNetPath = Strings.ec(139) + ipPath + Strings.ec(232);
            return ipNetPath;
        }
    }
    /// <summary>
    /// Same fallback as strLwMapping: the selected home drive from PhantasyDBAccess, else the ini
    /// value.
    /// </summary>
    private static string strWorkingMappingLw
    {
        get
        {
            if (PhantasyDBAccess.SelectedHomeDrive.Length > 0)
                return PhantasyDBAccess.SelectedHomeDrive;
            else
            {
                IniReader ini = new IniReader(sZalsalorIni);

                return ini.ReadString(sSectionCMC, Strings.ec(273));
            }
        }
    }

    private static string strWorkingZalsalorPath
    {
        get
        {
            if (PhantasyDBAccess.SelectedHomeDir.Length > 0)
                return PhantasyDBAccess.SelectedHomeDir;
            else
            {
                IniReader ini = new IniReader(sZalsalorIni);

                return ini.ReadString(sSectionCMC, Strings.ec(302));
            }
        }
    }

    /// <summary>
    /// Read from the ini file on each access, so switching logging on or off affects connections
    /// that are already being served.
    /// </summary>
    private static bool bIsLogSQLActiv
    {
        get
        {
            IniReader ini = new IniReader(sZalsalorIni);

            return ini.ReadBoolean(sSectionCMC, Strings.ec(321));
        }
    }

    /// <summary>
    /// Builds a fresh license form object against the ini-derived path on each read and asks it to
    /// check the product and version.
    /// </summary>
    private bool CheckLicense
    {
        get
        {
            NorriZo.Framework.Basis.Forms.Licensing.FormLicense zalsalorLicense = new NorriZo.Framework.Basis.Forms.Licensing.FormLicense(strZalsalorIni);
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.')[0] + Strings.ec(334) + Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.')[1];
            string product = Strings.ec(337);
            return zalsalorLicense.CheckLicense(product, version, Strings.ec(370));
        }
    }
    #endregion ini-file access methods

    #region ctor

    /// <summary>
    /// Steps run in a fixed order: license files present, scratch directory reset, SQLite opened,
    /// license checked, server configuration read, listener started, accept loop entered; each
    /// later step relies on the earlier ones.
    /// </summary>
    public TcpServer()
    {
        try
        {
            // Check for license
            if (!File.Exists(strZalsalorIni + Strings.ec(19320)) && !File.Exists(strZalsalorIni + Strings.ec(19359)))
            {
                // This plain Exception skips the inner handlers and reaches the final catch, which
                // shows a message box and ends the constructor.
                throw new Exception(Strings.ec(19400));
            }

            // Create Temp Directory
            try
            {
                // A failed delete, for example when the directory does not exist yet, is ignored;
                // the finally block recreates the directory either way, so it exists before any
                // request uses it.
                Directory.Delete(zalsalorTmpPath, true);

            }
            catch
            { }
            finally
            {
                // CreateDirectory also succeeds when the delete failed and the directory is still
                // there.
                Directory.CreateDirectory(zalsalorTmpPath);
            }

            // Check for database connection
            try
            {
                // A failure here is only shown to the user; the license check and the log calls
                // after it still run against the connector.
                SQLiteConnector.InitSQLiteConnector(strZalsalorIni + Strings.ec(19320), Strings.ec(19445));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // A failed check is logged and raised as InvalidProgramException, which the outermost
            // catch turns into a silent return without a message box.
            if (!CheckLicense)
            {
                SQLiteConnector.InsertErrorLog(Strings.ec(19478));
                throw new InvalidProgramException(Strings.ec(19478));
            }

            // Write to log
            try
            {
                // Everything from here to the accept loop shares one handler that writes failures
                // to the error log and then lets the constructor finish.
                SQLiteConnector.InsertConnectLog(Strings.ec(19610));
                // Local Adress
                IPAddress localaddr;
                try
                {
                    // Read Config-File
                    string sSQL = Strings.ec(19665);
                    // The first row must hold at least six columns: host address, port, package
                    // size in KiB, registry path, remote application path and registry port; a
                    // missing row or column throws IndexOutOfRange.
                    List<List<string>> serverConfig = SQLiteConnector.GetSqlAsStringArray(sSQL, false);
                    serverHostName = serverConfig[0][0];
                    port = Convert.ToInt32(serverConfig[0][1]);
                    // The package size is configured in KiB; a stored value of 4 gives 4 × 1024 =
                    // 4096 bytes for every receive buffer and file chunk.
                    requestPackageSize = Convert.ToInt32(serverConfig[0][2]) * 1024;

                    strRegistryPath = serverConfig[0][3];
                    strRemoteAppPath = serverConfig[0][4];
                    strRegPort = serverConfig[0][5];
                }
                catch (Exception ex)
                {
                    // Any read or parse failure leaves this block, so the listener is never
                    // created and the error ends up in the error log.
                    throw ex;
                }

                // IPAddress.Parse accepts only a literal address; a host name in the configuration
                // throws a FormatException here.
                localaddr = IPAddress.Parse(serverHostName);
                listener = new TcpListener(localaddr, port);

                // Start is called once for the process; every StartServerThread thread accepts
                // from this same listener.
                listener.Start();

                // Loop to accept requests (clients).
                while (true)
                {
                    // A call returns only after its own client is done, having already started
                    // another accepting thread; the loop then calls it again, so this thread waits
                    // on the listener alongside the threads started earlier.
                    try
                    {
                        // Wait for client request
                        StartServerThread();
                    }
                    catch (System.AccessViolationException)
                    {
                        // StartServerThread raises AccessViolationException when a drive has to be
                        // mapped under the system account; rethrowing it leaves the loop, the
                        // outer handler logs it and the constructor returns.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure of one connection is logged and the loop goes on to
                        // accept the next client.
                        SQLiteConnector.InsertErrorLog(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for configuration errors and for the AccessViolationException rethrown
                // above; the message text is wrapped in two fixed strings.
                SQLiteConnector.InsertErrorLog(Strings.ec(19857) + ex.Message + Strings.ec(4088));
            }


        }
        catch (InvalidProgramException)
        {
            // Only the failed license check throws this type, and it leaves without showing
            // anything.
            return;
        }
        catch
        {
            // Catches what the inner handlers do not, such as the missing license files, and
            // reports it in a message box.
            MessageBox.Show(Strings.ec(19924), Strings.ec(20196));
        }
    }
    #endregion ctor

    #region method for serving clients

    /// <summary>
    /// Reverses the current key character by character, so "abc" becomes "cba"; the result is the
    /// password passed to AddToZip for file-list archives.
    /// </summary>
    private static string GetReversedConvMethod(int registerNr)
    {
        string key = GetCurrentConvMethod(registerNr);
        StringBuilder reversed = new StringBuilder();
        for (int i = key.Length - 1; i >= 0; i--)
        {
            reversed.Append(key[i]);
        }
        return reversed.ToString();
    }

    /// <summary>
    /// Looks up the key for a register number with one SQLite query on each call, so a key changed
    /// in the table applies to the next packet; a null or empty result falls back to a fixed key.
    /// </summary>
    private static string GetCurrentConvMethod(int registerNr)
    {
        string key = SQLiteConnector.ExecSQLstring(Strings.ec(377) + registerNr.ToString());
        // This fallback also covers register number -1, the value used while a connection has not
        // been matched to a registered row.
        if (string.IsNullOrEmpty(key))
            key = Strings.ec(458);
        return key;
    }

    /// <summary>
    /// Serves exactly one client: prepares drive mappings and the records login, blocks in
    /// AcceptTcpClient, starts its successor thread, runs the handshake and then the command loop.
    /// Every path that ends the connection decrements requestCount and closes the stream and the
    /// client.
    /// </summary>
    public void StartServerThread()
    {
        // Very Basic Debugging Check
        if (bIsLogSQLActiv)
        {
            SQLiteConnector.InsertConnectLog(Strings.ec(491));
            // Logs which of two fixed texts applies, depending on whether the mapped drive is
            // configured and the probed directory on it exists.
            string stmp = (strLwMapping.Length > 0 && Directory.Exists(strLwMapping + Strings.ec(566)) ? Strings.ec(598) : Strings.ec(593));
            SQLiteConnector.InsertConnectLog(stmp);
        }

        // Map Network Drive and Check for User-Rights
        if (strLwMapping.Length > 0 && !Directory.Exists(strLwMapping + Strings.ec(566)))
        {
            if (bIsLogSQLActiv)
            {
                SQLiteConnector.InsertConnectLog(Strings.ec(605) + System.Security.Principal.WindowsIdentity.GetCurrent().Name + Strings.ec(640) + System.Security.Principal.WindowsIdentity.GetCurrent().User);
            }

            // Mapping under the system account is refused with AccessViolationException; in the
            // constructor loop that stops the server, and inside a spawned thread nothing in this
            // method catches it.
            if (System.Security.Principal.WindowsIdentity.GetCurrent().IsSystem)
            {
                throw new AccessViolationException(Strings.ec(643) + System.Security.Principal.WindowsIdentity.GetCurrent().Name + Strings.ec(726));
            }

            // The remote path is strRegistryPath cut nine characters past where the search text
            // occurs in its upper-case copy; text found at index 10 keeps the first 19 characters,
            // and text not found gives IndexOf -1 and keeps the first 8.
            SystemInfo.MapNetworkDriveConnect(strLwMapping, Strings.ec(956) + strRegistryPath.Substring(0, strRegistryPath.ToUpper().IndexOf(Strings.ec(961)) + 9), System.Security.Principal.WindowsIdentity.GetCurrent().Name, null);
        }

        // Map Network Drive and Check for User-Rights for Terminal Service
        if (PhantasyDBAccess.bIsTerminalServer)
        {
            // On a terminal server the working drive must exist or be mappable; a configured but
            // missing drive is mapped for the current user, and no configured drive at all ends
            // the call with AccessViolationException.
            if (strWorkingMappingLw.Length > 0 && !Directory.Exists(strWorkingMappingLw + Strings.ec(982)))
            {
                if (bIsLogSQLActiv)
                {
                    SQLiteConnector.InsertConnectLog(Strings.ec(997) + strWorkingMappingLw + Strings.ec(1048) + strWorkingZalsalorPath);
                    SQLiteConnector.InsertConnectLog(Strings.ec(605) + System.Security.Principal.WindowsIdentity.GetCurrent().Name + Strings.ec(640) + System.Security.Principal.WindowsIdentity.GetCurrent().User);
                }

                if (System.Security.Principal.WindowsIdentity.GetCurrent().IsSystem)
                {
                    throw new AccessViolationException(Strings.ec(643) + System.Security.Principal.WindowsIdentity.GetCurrent().Name + Strings.ec(726));
                }

                SystemInfo.MapNetworkDriveConnect(strWorkingMappingLw, strWorkingZalsalorPath, System.Security.Principal.WindowsIdentity.GetCurrent().Name, null);
            }
            else if (strWorkingMappingLw.Length == 0)
            {
                // The message repeats the current account name twice around fixed texts.
                throw new AccessViolationException(Strings.ec(1059) +
                   System.Security.Principal.WindowsIdentity.GetCurrent().Name + Strings.ec(1134) + System.Security.Principal.WindowsIdentity.GetCurrent().Name + Strings.ec(1320));
            }

        }


        // Very Basic Debugging Check
        if (bIsLogSQLActiv)
        {
            SQLiteConnector.InsertConnectLog(Strings.ec(491));
            string stmp = (strLwMapping.Length > 0 && Directory.Exists(strLwMapping + Strings.ec(566)) ? Strings.ec(598) : Strings.ec(593));
            SQLiteConnector.InsertConnectLog(stmp);
            SQLiteConnector.InsertConnectLog(Strings.ec(1431) + strWorkingMappingLw + Strings.ec(982));
            // Logs the probe result for the working drive after mapping, in the same two fixed
            // texts used for the first drive.
            stmp = ((strLwMapping.Length > 0 && Directory.Exists(strWorkingMappingLw + Strings.ec(982))) ? Strings.ec(598) : Strings.ec(593));
            SQLiteConnector.InsertConnectLog(stmp);
            SQLiteConnector.InsertConnectLog(Strings.ec(1478));
        }

        // A non-empty DMS entry is started as a separate process and is not waited for; each
        // accepting thread starts it again.
        if (!string.IsNullOrEmpty(strDMSMappingLw))
        {
            ProcessStartInfo psiStart = new ProcessStartInfo(strDMSMappingLw);
            Process.Start(psiStart);
        }

        // Login and record setup run before AcceptTcpClient, so this work is done while the thread
        // waits rather than after a client connects.
        NorriZo.PhantasyWrapper.LoginPhantasy();

        // Very Basic Debugging Check
        if (bIsLogSQLActiv)
        {
            SQLiteConnector.InsertConnectLog(Strings.ec(1583));
        }

        //Create AkteDatenClass Object
        Akte.AkteDatenClass pAkten = new Akte.AkteDatenClass();
        pAkten.GetAkte(null);

        // Both values stay -1 until the handshake matches a registered row; the refusal check
        // treats any value of 0 or less as not admitted.
        int registerNumberOnTerminalSession = -1;
        int standortONoOnTerminalSession = -1;

        // This is the Send-Context
        TcpClient client;
        // This is the Receive-Context
        NetworkStream stream;
        // This is the Buffer for the Receive-Context
        byte[] responseHexArray = new byte[requestPackageSize];

        // Init and the text path are set before the wait for a client, and the text path is
        // derived from the same ini-based path used for the license check.
        PhantasyDBAccess.Init();
        PhantasyDBAccess.sTextPath = strZalsalorIni + Strings.ec(1642);

        // Block until request comes.
        client = listener.AcceptTcpClient();

        // Start new thread so background keeps on listening
        Thread t1 = new Thread(new ThreadStart(StartServerThread));
        // The successor is started only after a client is accepted, so each accepted connection
        // adds exactly one new accepting thread; it runs below normal priority.
        t1.Priority = ThreadPriority.BelowNormal;
        t1.Start();

        // requestCount is shared by all threads, hence the interlocked update; each exit below
        // decrements it once.
        Interlocked.Increment(ref requestCount);
        // Get network stream for reading and writing
        stream = client.GetStream();

        // Write to log
        if (bIsLogSQLActiv)
        {
            SQLiteConnector.InsertConnectLog(Strings.ec(1653) + client.Client.Handle.ToString() + Strings.ec(1684) + requestCount);
        }

        int responseCount;
        string sSql;
        try
        {
            // get content from Requestpackage and put it in buffer
            responseHexArray = new byte[requestPackageSize];
            // A stream that cannot be read is reported through the handshake catch, which logs it
            // and closes the connection.
            if (!stream.CanRead)
            {
                throw new Exception(Strings.ec(1703) + client.Client.Handle.ToString() + Strings.ec(1718));
            }

            // The whole handshake must arrive in this single Read of at most requestPackageSize
            // bytes; only those bytes are decoded.
            responseCount = stream.Read(responseHexArray, 0, responseHexArray.Length);
            if (responseCount == 0)
            {
                // Zero bytes means the client closed before sending anything; the thrown exception
                // routes this to the handshake catch.
                throw new Exception(Strings.ec(1801));
            }

            // The registration key is the current local date, each part formatted with its
            // pattern, followed by the port digits, so port 12350 appends "12350"; client and
            // server must agree on the date and port for decoding to work.
            string dailyKey = DateTime.Now.Year.ToString(Strings.ec(1878)) + DateTime.Now.Month.ToString(Strings.ec(1887)) + DateTime.Now.Day.ToString(Strings.ec(1887));
            dailyKey += port.ToString();
            // The SHA1 of that text is the actual key, and it changes when the local date changes.
            dailyKey = Encryption.Util.CalculateSHA1(dailyKey, Encoding.Default);

            // Every first packet is decoded with the daily key first; only a result with the
            // registration prefix is treated as a registration, anything else goes to the
            // registered-key search.
            string requestString = Extensions.Extensions.ToString(responseHexArray, responseCount, dailyKey);


            // Registration branch: the packet carries an identifier, a client hash and an optional
            // MAC address, separated by single spaces.
            if (requestString.StartsWith(Strings.ec(1892)))
            {
                // The first 11 characters are dropped before splitting, removing the prefix and
                // what follows it.
                requestString = Extensions.Extensions.ToString(responseHexArray, responseCount, dailyKey).Substring(11);
                string requestStringClient = "";
                string clientMACAdress = "";
                try
                {
                    // With fewer than two space-separated parts this throws, and the catch
                    // supplies fixed values; requestString then keeps the whole text, because the
                    // cleanup below is not reached. "ID HASH" gives a hash of "HASH" and the
                    // default MAC.
                    requestStringClient = requestString.Split(' ')[1];
                    if (requestString.Split(' ').Length == 3)
                        clientMACAdress = requestString.Split(' ')[2];
                    else
                        clientMACAdress = Strings.ec(1913);

                    // Three substrings are removed from the identifier before it is used in SQL.
                    requestString = requestString.Split(' ')[0].Replace(Strings.ec(1926), "").Replace(Strings.ec(1929), "").Replace(Strings.ec(1932), "");
                }
                catch
                {
                    requestStringClient = Strings.ec(1929);
                    clientMACAdress = Strings.ec(1913);
                }
                // When this count query returns more than zero, the identifier is replaced by the
                // fixed value from Strings.ec(2133), so every registration then refers to that one
                // entry.
                int checkCnt = SQLiteConnector.ExecSQLint(Strings.ec(1935));

                if (checkCnt > 0)
                {
                    requestString = Strings.ec(2133);
                }

                // Client values placed in SQL text have the Strings.ec(1932) substring replaced by
                // the Strings.ec(2386) substring, the same substitution used throughout this file.
                sSql = Strings.ec(2190) + requestString.Replace(Strings.ec(1932), Strings.ec(2386)) + Strings.ec(1932);
                List<List<string>> tempReg = SQLiteConnector.GetSqlAsStringArray(sSql, false);
                // An unknown identifier is stored with the current time and MAC and receives a
                // fixed reply; the connection is not closed here, so control continues into the
                // command loop with the register number still -1 and GetCurrentConvMethod
                // supplying the key for -1 or its fallback.
                if (tempReg.Count == 0)
                {
                    sSql = Strings.ec(2391) + DateTime.Now.ToString(Strings.ec(2675)) + Strings.ec(2708) + requestString.Replace(Strings.ec(1932), Strings.ec(2386)) + Strings.ec(2723) + clientMACAdress.Replace(Strings.ec(1932), Strings.ec(2386)) + Strings.ec(2732);
                    SQLiteConnector.ExecSQL(sSql);
                    WriteStringToStream(ref stream, Strings.ec(2761), dailyKey);
                }
                else
                {
                    // A known identifier gets one reply and the connection ends; the default reply
                    // stays in place when the row is short or the hash step throws, because the
                    // catch is empty.
                    string reply = Strings.ec(2901);
                    try
                    {
                        // The stored value in column 5 is hashed and compared with the client hash
                        // upper-cased, so the client hash must match the case produced by
                        // CalculateSHA1.
                        string tmp = Encryption.Util.CalculateSHA1(tempReg[0][5], Encoding.Default);
                        // A fixed value in column 3 takes precedence over the hash comparison and
                        // selects its own reply.
                        if (tempReg[0][3] == Strings.ec(2948))
                        {
                            reply = Strings.ec(2951);
                        }
                        else if (tmp != requestStringClient.ToUpper())
                        {
                            reply = Strings.ec(3201);
                            SQLiteConnector.InsertErrorLog(reply);
                        }
                    }
                    catch
                    { }

                    WriteStringToStream(ref stream, reply, dailyKey);

                    // The registration connection is finished here; the decrement and closes
                    // mirror the other exits.
                    Interlocked.Decrement(ref requestCount);
                    stream.Close();
                    client.Close();
                    return;
                }
            }
            else
            {
                // Finds the registered row whose key decodes the packet into that row's
                // identifier; column 0 holds the key, column 1 the identifier, column 2 the
                // register number, column 4 a status and column 5 the location number.
                sSql = Strings.ec(3483);
                List<List<string>> tempReg = SQLiteConnector.GetSqlAsStringArray(sSql, false);
                if (tempReg.Count > 0)
                {
                    foreach (List<string> strList in tempReg)
                    {
                        // Decoding is repeated with each row's key, and two substrings are removed
                        // before the comparison.
                        string requestStringClient = Extensions.Extensions.ToString(responseHexArray, responseCount, strList[0]).Replace(Strings.ec(1926), "").Replace(Strings.ec(1929), "");

                        // A row whose identifier equals the fixed value from Strings.ec(2133)
                        // matches without checking the decoded text, so the first such row in the
                        // result admits any packet.
                        if (strList[1] == Strings.ec(2133))
                        {
                            requestStringClient = Strings.ec(2133);
                        }

                        if (requestStringClient == strList[1])
                        {
                            // A matching row without the required status value sets the register
                            // to -1 and stops the search, so the client is refused even if a later
                            // row would match.
                            if (strList[4] != Strings.ec(3717))
                            {
                                registerNumberOnTerminalSession = -1;
                                break;
                            }

                            // Non-numeric register or location columns throw here, which sends the
                            // connection to the handshake catch and closes it.
                            registerNumberOnTerminalSession = Convert.ToInt32(strList[2]);
                            standortONoOnTerminalSession = Convert.ToInt32(strList[5]);

                            // Write to log
                            SQLiteConnector.InsertConnectLog(Strings.ec(3720) + registerNumberOnTerminalSession.ToString() + Strings.ec(3741) + strList[3] + Strings.ec(3746));

                            // The acknowledgement is encoded with the register's own key, the key
                            // the client must use from now on.
                            string sessionKey = GetCurrentConvMethod(registerNumberOnTerminalSession);
                            if (sessionKey != null && sessionKey != "")
                                WriteStringToStream(ref stream, Strings.ec(3791), sessionKey);

                            // Records the time of this login against the register number.
                            SQLiteConnector.ExecSQL(Strings.ec(3798) + DateTime.Now.ToString(Strings.ec(2675)) + Strings.ec(3863) + registerNumberOnTerminalSession.ToString());
                            break;
                        }
                    }
                }

                // A client that no registered row lets in, also where there are no rows, is refused.
                if (registerNumberOnTerminalSession <= 0)
                {
                    // Write to log
                    SQLiteConnector.InsertConnectLog(Strings.ec(3890) + client.Client.RemoteEndPoint.ToString() + Strings.ec(3943));

                    // Refused clients are closed without any reply.
                    Interlocked.Decrement(ref requestCount);
                    stream.Close();
                    client.Close();

                    return;
                }
            }
        }
        catch (Exception exp)
        {

            // Write to Log
            SQLiteConnector.InsertErrorLog(Strings.ec(3998) + client.Client.RemoteEndPoint.ToString() + Strings.ec(4085) + exp.Message + Strings.ec(4088));
            // Any handshake failure, including decoding and database errors, is logged with the
            // remote end point and closes the connection.
            Interlocked.Decrement(ref requestCount);
            stream.Close();
            client.Close();

            return;
        }

        // Command loop: each pass reads one packet, decodes it with the register's current key and
        // answers it; it ends on a zero-byte read, the quit prefix, or a client that is no longer
        // connected.
        while (true)
        {
            // process incoming request
            try
            {
                // String for further esteps build on incoming data
                string X = "";

                // clear data buffer (set to 0)
                responseHexArray = new byte[requestPackageSize];

                // get data from stream
                responseCount = stream.Read(responseHexArray, 0, responseHexArray.Length);
                // Zero bytes means the client closed its side.
                if (responseCount == 0)
                {
                    break;
                }

                // The key is fetched again for every packet, so a key change in the table affects
                // the next request on open connections.
                String stmpResponse = Extensions.Extensions.ToString(responseHexArray, responseCount, GetCurrentConvMethod(registerNumberOnTerminalSession));

                // The quit prefix closes the stream and leaves the loop; the cleanup after the
                // loop closes it again.
                if (stmpResponse.StartsWith(Strings.ec(4096)))
                {
                    stream.Close();
                    break;
                }
                // New Session
                if (stmpResponse.ToUpper().Trim().IndexOf(Strings.ec(4107)) == 0)
                {
                    // X is still empty at this point, so only the register number and fixed texts
                    // reach the log.
                    SQLiteConnector.InsertConnectLog(Strings.ec(3720) + registerNumberOnTerminalSession.ToString() + Strings.ec(4122) + X + Strings.ec(4088));
                }
                // <Dienst> Parameter
                else if (stmpResponse.Split(' ').Length > 1)
                {

                    // Splitting on single spaces turns double spaces into empty tokens, and those
                    // count toward the exact length checks below: "A  B" gives ["A", "", "B"],
                    // length 3. Arguments are upper-cased with the command.
                    string[] request = stmpResponse.ToUpper().Split(' ');

                    // The first word selects a command group and the second word the command; most
                    // commands also require an exact number of words.
                    if (request[0] == Strings.ec(4185))
                    {
                        // File list for one record: the register and location numbers form a label
                        // whose history XML lists the documents, and each document is packed into
                        // one zip in the scratch directory.
                        if (request[1] == Strings.ec(4192) && request.Length == 4)
                        {
                            // The login is repeated before the record lookup on every file-list
                            // request.
                            NorriZo.PhantasyWrapper.LoginPhantasy();
                            // Get GUID for Filename
                            string guidFilename = Guid.NewGuid().ToString();

                            // Parameters
                            FileRef fileRef = new FileRef();
                            // Non-numeric arguments throw, and the loop's catch logs the error,
                            // sends the error reply and closes the client.
                            fileRef.RegisterNr = Convert.ToInt32(request[2]);
                            fileRef.StandortO = Convert.ToInt32(request[3]);

                            // Receive filelist for record
                            Akte.AkteDaten pAkte1 = new Akte.AkteDatenClass();
                            // The history is returned as an XML string; malformed XML makes
                            // LoadXml throw into the same catch.
                            string historyString = pAkte1.GetHistorie(fileRef.FormattedLabel);

                            // Loading XML History
                            System.Xml.XmlDocument xmlHistory = new System.Xml.XmlDocument();
                            // Each node is expected to provide date, path, file name and, when DMS
                            // is active, document id and title child nodes.
                            xmlHistory.LoadXml(historyString);

                            // Put XML-Tree to nodelist
                            System.Xml.XmlNodeList nodes = xmlHistory.SelectNodes(Strings.ec(4209));

                            // Array vor sending filenames to client
                            string[][] sendstring = new string[nodes.Count][];
                            // The counter starts at -1 and is incremented first in each iteration,
                            // so the slot always matches the node position; slots of nodes that
                            // fail later stay null.
                            int NodesCount = -1;

                            // CreateDirectory returns the existing directory when it is already
                            // there.
                            DirectoryInfo dir = System.IO.Directory.CreateDirectory(zalsalorTmpPath);

                            foreach (System.Xml.XmlNode node1 in nodes)
                            {
                                try
                                {
                                    // Each entry gets its own GUID name, so entries in the zip
                                    // cannot collide even when source files share a name.
                                    NodesCount++;
                                    // Get GUID for Filename
                                    string localFilename = Guid.NewGuid().ToString();

                                    // Read XML-Node data
                                    string datum = node1.SelectSingleNode(Strings.ec(4258)).InnerText;
                                    // The path and the title start from the same node text; the
                                    // path then gets the file name node appended.
                                    string filepath = node1.SelectSingleNode(Strings.ec(4281)).InnerText;
                                    string orgTitle = node1.SelectSingleNode(Strings.ec(4281)).InnerText;
                                    string filetag = "";
                                    filepath += node1.SelectSingleNode(Strings.ec(4290)).InnerText;

                                    // The title is cleared only when the marker occurs after the
                                    // first character; a marker at index 0 returns 0 and keeps the
                                    // title.
                                    if (orgTitle.ToUpper().IndexOf(Strings.ec(4309)) > 0)
                                        orgTitle = "";

                                    // With DMS active the path comes from the DMS by document id,
                                    // and TIFF-like content is turned into PDF before packing.
                                    if (PhantasyDBAccess.DMSAktiv)
                                    {
                                        Kanzlei.DMSClass pDMS1 = new Kanzlei.DMSClass();
                                        // The path lookup replaces the history path, and the title
                                        // comes from another node with one substring swapped and
                                        // another removed.
                                        filepath = pDMS1.GetDocPath(node1.SelectSingleNode(Strings.ec(4322)).InnerText, 0);
                                        orgTitle = node1.SelectSingleNode(Strings.ec(4335)).InnerText.Replace(Strings.ec(4348), Strings.ec(4351)).Replace(Strings.ec(4354), "");
                                        // A directory is resolved to a single file: all image
                                        // files are combined into one PDF in the scratch
                                        // directory, otherwise the first file with either of two
                                        // other extensions is taken.
                                        if (System.IO.Directory.Exists(filepath))
                                        {
                                            try
                                            {
                                                string[] files = System.IO.Directory.GetFiles(filepath);
                                                // The test compares matching files with all files,
                                                // so an empty directory also passes, because zero
                                                // matches equals zero files.
                                                if (files.Where(s => s.EndsWith(Strings.ec(4407), System.StringComparison.InvariantCultureIgnoreCase) || s.EndsWith(Strings.ec(4416), System.StringComparison.InvariantCultureIgnoreCase)).Count() == files.Count())
                                                {
                                                    string filepathTmp = filepath;
                                                    filepath = zalsalorTmpPath + Strings.ec(88) + localFilename + Strings.ec(4357);
                                                    ConvertToPdf.CombineTiff2Pdf(filepathTmp, filepath);
                                                }
                                                else if (files.Where(s => s.EndsWith(Strings.ec(29154), StringComparison.CurrentCultureIgnoreCase)).Count() > 0)
                                                    filepath = files.Where(s => s.EndsWith(Strings.ec(29154), StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                                                else if (files.Where(s => s.EndsWith(Strings.ec(22060), StringComparison.CurrentCultureIgnoreCase)).Count() > 0)
                                                    filepath = files.Where(s => s.EndsWith(Strings.ec(22060), StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                                            }
                                            catch (Exception exp)
                                            {
                                                SQLiteConnector.InsertErrorLog(Strings.ec(4366) + exp.Message);
                                            }
                                        }
                                        else if (filepath.EndsWith(Strings.ec(4407), System.StringComparison.InvariantCultureIgnoreCase) || filepath.EndsWith(Strings.ec(4416), System.StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            string tmpFile = filepath;
                                            // A single image file is converted to a PDF beside it,
                                            // named by swapping everything after the last dot:
                                            // "C:\docs\scan.tif" becomes "C:\docs\scan" plus the
                                            // fixed suffix.
                                            filepath = filepath.Substring(0, filepath.LastIndexOf('.')) + Strings.ec(4357);
                                            ConvertToPdf.Tiff2Pdf(tmpFile, filepath);
                                        }
                                    }

                                    // FileInfo only parses the path here; a missing file shows up
                                    // when AddToZip reads it.
                                    FileInfo file = new FileInfo(filepath);

                                    // The entry name keeps the resolved file's extension so the
                                    // client sees the real file type.
                                    localFilename = localFilename + file.Extension;

                                    // Each row sent to the client holds the entry name, date,
                                    // title and an empty tag.
                                    sendstring[NodesCount] = new string[4] { localFilename, datum, orgTitle, filetag };

                                    // All entries go into one archive named by guidFilename,
                                    // protected with the reversed session key.
                                    NorriZo.ZipFile.AddToZip(filepath, zalsalorTmpPath + Strings.ec(88) + guidFilename + Strings.ec(4427), localFilename, GetReversedConvMethod(registerNumberOnTerminalSession));

                                    // Clean
                                    if (System.IO.File.Exists(zalsalorTmpPath + Strings.ec(88) + localFilename))
                                        System.IO.File.Delete(zalsalorTmpPath + Strings.ec(88) + localFilename);
                                }
                                catch (Exception exp)
                                {
                                    // A failed document is logged and skipped, and the remaining
                                    // nodes are still packed.
                                    SQLiteConnector.InsertConnectLog(Strings.ec(4436) + exp.ToString());
                                }
                            }

                            // The header tells the client the node count, the archive size twice
                            // and the GUID it must send back to download the archive.
                            FileInfo fi = new FileInfo(zalsalorTmpPath + Strings.ec(88) + guidFilename + Strings.ec(4427));
                            string[][] sendstringheader = new string[1][];
                            // When no entry was packed the archive does not exist, and both size
                            // fields carry a fixed value instead.
                            sendstringheader[0] = new String[4] { nodes.Count.ToString(), (fi.Exists ? fi.Length.ToString() : Strings.ec(2948)), guidFilename, (fi.Exists ? fi.Length.ToString() : Strings.ec(2948)) };
                            // Header and rows go out as two separately framed messages, each
                            // ending with the end marker.
                            WriteStringToStream(ref stream, sendstringheader, GetCurrentConvMethod(registerNumberOnTerminalSession));
                            WriteStringToStream(ref stream, sendstring, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                        // Transfer zip file as hex string to client
                        else if (request[1] == Strings.ec(4501) && request.Length == 3)
                        {
                            // Path.GetFileName keeps only the last path segment of the client
                            // argument, so only names inside the scratch directory are built.
                            string strzipFileName = zalsalorTmpPath + Strings.ec(88) + Path.GetFileName(request[2]) + Strings.ec(4427);

                            // Sends the whole archive as one hex text message followed by a
                            // terminator.
                            WriteFileAndDeleteToStream(strzipFileName, GetCurrentConvMethod(registerNumberOnTerminalSession), ref stream);
                        }
                        // Transfer zip file encrypted in chunks to client
                        else if (request[1] == Strings.ec(4512) && request.Length == 3)
                        {
                            // Same archive name rule as the hex download, sent as encrypted chunks
                            // instead.
                            string strzipFileName = zalsalorTmpPath + Strings.ec(88) + Path.GetFileName(request[2]) + Strings.ec(4427);

                            // The archive is deleted only after DoSend returns; an exception
                            // during sending leaves it in the scratch directory.
                            DoSend(ref stream, strzipFileName, GetCurrentConvMethod(registerNumberOnTerminalSession));

                            // Do this after transfer is done
                            System.IO.File.Delete(strzipFileName);
                        }
                        else if (request[1] == Strings.ec(4525) && request.Length == 4)
                        {
                            // ToSqlNumber throws unless both arguments parse as integers, so only
                            // numeric text reaches this SQL.
                            sSql = Strings.ec(4542) + ToSqlNumber(request[2]) + Strings.ec(5686) + ToSqlNumber(request[3]) + Strings.ec(5719);
                            string[][] tmp = PhantasyDBAccess.GetSqlAsStringArray(sSql);
                            WriteStringToStream(ref stream, tmp, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                        else if (request[1] == Strings.ec(5762) && request.Length == 4)
                        {
                            // Fetches one stored text file and returns its bytes as upper-case
                            // hex; the query row supplies two folder keys and a stored file name.
                            sSql = Strings.ec(5787) + ToSqlNumber(request[2]) + Strings.ec(5937) + ToSqlNumber(request[3]);
                            string[][] tmp = PhantasyDBAccess.GetSqlAsStringArray(sSql);
                            if (tmp.Length != 0)
                            {
                                string rfile = "";
                                // The folder comes from the first two columns; only the part after
                                // the last backslash of the stored name is appended.
                                string key = PhantasyDBAccess.GetPhantasyTextFolder(tmp[0][0], tmp[0][1]);
                                key += Strings.ec(88) + (tmp[0][2].IndexOf('\\') >= 0 ? tmp[0][2].Substring(tmp[0][2].LastIndexOf('\\') + 1) : tmp[0][2]);
                                // A missing file throws from here into the loop's catch, so the
                                // client gets the generic error reply.
                                FileStream fs = new FileStream(key, FileMode.Open);
                                for (int i = 0; i < fs.Length; i++)
                                {
                                    int val = fs.ReadByte();
                                    // Each byte becomes two hex characters; values 10 to 15 add 55
                                    // to give 'A' to 'F': byte 60 gives high 3 and low 12, so
                                    // "3C".
                                    int highNibble = val / 16;
                                    int lowNibble = val % 16;
                                    if (highNibble < 10)
                                        rfile += highNibble.ToString();
                                    else
                                        rfile += ((char)(highNibble + 55)).ToString();
                                    if (lowNibble < 10)
                                        rfile += lowNibble.ToString();
                                    else
                                        rfile += ((char)(lowNibble + 55)).ToString();
                                }
                                fs.Close();
                                WriteStringToStream(ref stream, rfile, GetCurrentConvMethod(registerNumberOnTerminalSession));
                            }
                        }
                        else if (request[1] == Strings.ec(5968) && request.Length == 4)
                        {
                            // Streams a text file built from the two arguments in chunks of
                            // requestPackageSize bytes, each chunk encoded and written separately.
                            string key = PhantasyDBAccess.GetPhantasyTextFolder(request[2], request[3]);
                            // The file name is the register number text for the first argument
                            // plus a fixed suffix.
                            key += Strings.ec(88) + PhantasyDBAccess.GetRegisterNrAsString(request[2]) + Strings.ec(5991);
                            try
                            {
                                // The buffer is reused across reads, and Take(count) sends only
                                // the bytes read in that pass.
                                byte[] fbytes = new byte[requestPackageSize];
                                int count = 0;
                                using StreamReader sr = new StreamReader(key);
                                do
                                {
                                    // The do-while sends at least one chunk, so an empty file
                                    // produces one zero-length message.
                                    count = sr.BaseStream.Read(fbytes, 0, requestPackageSize);

                                    WriteStringToStream(ref stream, fbytes.Take(count).ToArray(), GetCurrentConvMethod(registerNumberOnTerminalSession));
                                } while (sr.BaseStream.Position < sr.BaseStream.Length);
                                sr.Close();

                            }
                            catch (Exception)
                            {
                                // Any failure, including a missing file, sends one fixed error
                                // text instead of content.
                                string errStr = Strings.ec(6042);
                                WriteStringToStream(ref stream, errStr, GetCurrentConvMethod(registerNumberOnTerminalSession));
                            }
                        }
                        else if (request[1] == Strings.ec(6125) && request.Length == 5)
                        {
                            // This five-word command returns the same fixed error text without
                            // doing anything else.
                            string errStr = Strings.ec(6042);
                            WriteStringToStream(ref stream, errStr, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                        else if (request[1] == Strings.ec(6134) && request.Length == 2)
                        {
                            try
                            {
                                // The query includes the current time in the given format; the
                                // result is framed as rows.
                                sSql = Strings.ec(6157) + DateTime.Now.ToString(Strings.ec(6417)) + Strings.ec(6438);
                                WriteStringToStream(ref stream, SQLiteConnector.GetSqlAsStringArray(sSql, false), GetCurrentConvMethod(registerNumberOnTerminalSession));
                            }
                            catch (Exception)
                            {
                                string errStr = Strings.ec(6453);
                                WriteStringToStream(ref stream, errStr, GetCurrentConvMethod(registerNumberOnTerminalSession));
                            }
                        }
                        else if (request[1] == Strings.ec(6536))
                        {
                            // Search: each non-blank word becomes one LIKE clause in a query
                            // capped at intSQLMax rows, 25 here.
                            int intSQLMax = 25;
                            string[][] tmp = new string[0][];
                            // The row limit is placed into the query text between two fixed parts.
                            string tSql = Strings.ec(6567) + intSQLMax + Strings.ec(6590);
                            string likeClause = Strings.ec(7364);
                            string closeClause = Strings.ec(8784);
                            int found = 0;
                            for (int i = 2; i < request.Length; i++)
                            {
                                if (request[i].Trim().Length > 0)
                                {
                                    // The placeholder in the clause template is replaced by the
                                    // word wrapped on both sides, with the usual substitution
                                    // applied.
                                    tSql += Strings.ec(9016) + likeClause.Replace(Strings.ec(9019), Strings.ec(9026) + request[i].Trim().Replace(Strings.ec(1932), Strings.ec(2386)) + Strings.ec(9026)) + Strings.ec(9029);
                                    found++;
                                }
                            }
                            if (found > 0)
                            {
                                // The last five characters of the built text are dropped before
                                // the closing clause is appended.
                                tSql = tSql.Substring(0, tSql.Length - 5) + closeClause;
                                tmp = PhantasyDBAccess.GetSqlAsStringArray(tSql);
                            }


                            // No words or no rows sends an end-only reply and then throws; the
                            // loop's catch logs it, sends the error reply as well and closes the
                            // client.
                            if (tmp.Length == 0 || found == 0)
                            {
                                WriteStringToStream(ref stream, Strings.ec(9044) + constEndTransmission, GetCurrentConvMethod(registerNumberOnTerminalSession));
                                // The exception is what ends the connection after an empty search.
                                throw new Exception(Strings.ec(9053));
                            }
                            WriteStringToStream(ref stream, tmp, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                        else if (request[1] == Strings.ec(9160))
                        {
                            // Same search as above, followed by a second query built from the
                            // first two columns of each hit.
                            int intSQLMax = 25;
                            string[][] tmp = new string[0][];
                            string tSql = Strings.ec(6567) + intSQLMax + Strings.ec(6590);
                            string likeClause = Strings.ec(7364);
                            string closeClause = Strings.ec(8784);
                            int found = 0;
                            for (int i = 2; i < request.Length; i++)
                            {
                                if (request[i].Trim().Length > 0)
                                {
                                    tSql += Strings.ec(9016) + likeClause.Replace(Strings.ec(9019), Strings.ec(9026) + request[i].Trim().Replace(Strings.ec(1932), Strings.ec(2386)) + Strings.ec(9026)) + Strings.ec(9029);
                                    found++;
                                }
                            }
                            if (found > 0)
                            {
                                tSql = tSql.Substring(0, tSql.Length - 5) + closeClause;
                                tmp = PhantasyDBAccess.GetSqlAsStringArray(tSql);
                            }

                            // Only a search with words and hits runs the second query; otherwise
                            // the reply and close match the first search.
                            if (tmp.Length != 0 && found > 0)
                            {
                                // One clause per hit is appended from columns 0 and 1, and the
                                // last three characters are cut to finish the text.
                                tSql = Strings.ec(9191);
                                foreach (string[] row in tmp)
                                {
                                    tSql += Strings.ec(9433) + row[0] + Strings.ec(9458) + row[1] + Strings.ec(9491);
                                }
                                // With one hit the text after cutting ends the single clause, the
                                // same as with many.
                                tSql = tSql.Substring(0, tSql.Length - 3);
                                tmp = PhantasyDBAccess.GetSqlAsStringArray(tSql);
                                WriteStringToStream(ref stream, tmp, GetCurrentConvMethod(registerNumberOnTerminalSession));
                            }
                            else
                            {
                                WriteStringToStream(ref stream, Strings.ec(9044) + constEndTransmission, GetCurrentConvMethod(registerNumberOnTerminalSession));
                                throw new Exception(Strings.ec(9053));
                            }
                        }
                        else if (request[1] == Strings.ec(9502) && request.Length > 2)
                        {
                            // Free search limited by this register's rights: the words fill {0} of
                            // the template, and the rights form {1}.
                            string[][] tmp = new string[0][];
                            string whereClause = "";

                            for (int i = 2; i < request.Length; i++)
                            {
                                if (request[i].Length > 0)
                                {
                                    // Each non-empty word is appended with a fixed suffix after
                                    // the usual substitution.
                                    whereClause += request[i].Replace(Strings.ec(1932), Strings.ec(2386)) + Strings.ec(9026);
                                }
                            }

                            string sql = Strings.ec(9521);
                            string restriction = "";
                            // Rights are read per register from SQLite, two columns per row.
                            List<List<string>> rights = SQLiteConnector.GetSqlAsStringArray(Strings.ec(10451) + registerNumberOnTerminalSession, false);
                            foreach (List<string> right in rights)
                            {
                                restriction += Strings.ec(10556) + right[0] + Strings.ec(10589) + right[1] + Strings.ec(9491);
                            }
                            // The last four characters of the built restriction are cut; with no
                            // rights a fixed restriction is used instead.
                            if (restriction.Length > 0)
                                restriction = restriction.Substring(0, restriction.Length - 4).Trim();
                            else
                                restriction = Strings.ec(10634);

                            // string.Format fills both slots of the fixed template.
                            sql = string.Format(sql, whereClause, restriction);
                            tmp = PhantasyDBAccess.GetSqlAsStringArray(sql);
                            WriteStringToStream(ref stream, tmp, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                        else if (request[1] == Strings.ec(10649) && request.Length == 4)
                        {
                            string[][] tmp = new string[0][];
                            // Both arguments pass through ToSqlNumber before use.
                            string tSql = Strings.ec(10662) + ToSqlNumber(request[2]) + Strings.ec(11566) + ToSqlNumber(request[3]);
                            tmp = PhantasyDBAccess.GetSqlAsStringArray(tSql);
                            WriteStringToStream(ref stream, tmp, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                        else if (request[1] == Strings.ec(11595) && request.Length == 4)
                        {
                            string[][] tmp = new string[0][];
                            string tSql = Strings.ec(11612) + ToSqlNumber(request[2]) + Strings.ec(12474) + ToSqlNumber(request[3]);
                            tmp = PhantasyDBAccess.GetSqlAsStringArray(tSql);
                            WriteStringToStream(ref stream, tmp, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                        else if (request[1] == Strings.ec(12501) && request.Length == 4)
                        {
                            string[][] tmp = new string[0][];
                            // The arguments appear in the order 3, 2, 3, 2 in the query.
                            string tSql = Strings.ec(12524) + ToSqlNumber(request[3]) + Strings.ec(13578) + ToSqlNumber(request[2]) + Strings.ec(13615) + ToSqlNumber(request[3]) + Strings.ec(13648) + ToSqlNumber(request[2]);
                            tmp = PhantasyDBAccess.GetSqlAsStringArray(tSql);
                            WriteStringToStream(ref stream, tmp, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                        else if (request[1] == Strings.ec(13683) && request.Length == 3)
                        {
                            string[][] tmp = new string[0][];
                            // One text argument, with the usual substitution applied before it is
                            // placed in the query.
                            string tSql = Strings.ec(13692) + request[2].Replace(Strings.ec(1932), Strings.ec(2386)) + Strings.ec(1932);
                            tmp = PhantasyDBAccess.GetSqlAsStringArray(tSql);

                            if (tmp != null)
                            {
                                for (int i = 0; i < tmp.Length; i++)
                                {
                                    // Result rows must have at least eleven columns; a non-empty
                                    // column 8 triggers a second lookup using columns 8 and 9.
                                    if (tmp[i][8].Length > 0)
                                    {
                                        // The second query is built from columns 8 and 9 of the
                                        // current row.
                                        string ls2 = Strings.ec(14604) + tmp[i][8] + Strings.ec(14691) + tmp[i][9] + Strings.ec(14724);
                                        string[][] tmp2 = PhantasyDBAccess.GetSqlAsStringArray(ls2);
                                        if (tmp2 != null)
                                        {
                                            foreach (string[] ss in tmp2)
                                            {
                                                // Column 0 of every found row is appended to column
                                                // 10 with a separator, and the combined text is
                                                // trimmed afterwards.
                                                tmp[i][10] += ss[0] + Strings.ec(1929);
                                            }
                                            tmp[i][10] = tmp[i][10].Trim();

                                            // Text that starts with the given prefix is loaded
                                            // into a RichTextBox as RTF and replaced by its plain
                                            // Text.
                                            if (tmp[i][10].StartsWith(Strings.ec(14763)))
                                            {
                                                System.Windows.Forms.RichTextBox thisRTB = new System.Windows.Forms.RichTextBox();
                                                // Malformed RTF makes this assignment throw into the
                                                // loop's catch.
                                                thisRTB.Rtf = tmp[i][10];

                                                tmp[i][10] = thisRTB.Text;
                                            }
                                        }
                                    }
                                }
                            }
                            WriteStringToStream(ref stream, tmp, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                        else if (request[1] == Strings.ec(14766) && request.Length == 3)
                        {
                            string[][] tmp = new string[0][];
                            string[][] scheck = new string[0][];
                            // A first query turns the argument into two key values; without a
                            // match the reply is an empty array, sent as the end-only message.
                            scheck = PhantasyDBAccess.GetSqlAsStringArray(Strings.ec(14783) + request[2].Replace(Strings.ec(1932), Strings.ec(2386)) + Strings.ec(1932));
                            string tSql = "";

                            // Only the first row of the first query is used for the detail query.
                            if (scheck != null && scheck.Length > 0)
                            {
                                tSql = Strings.ec(14953) + scheck[0][0] + Strings.ec(15739) + scheck[0][1] + Strings.ec(15770);
                                tmp = PhantasyDBAccess.GetSqlAsStringArray(tSql);
                            }
                            WriteStringToStream(ref stream, tmp, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                        else if (request[1] == Strings.ec(15829) && request.Length == 2)
                        {
                            string[][] tmp = new string[0][];
                            // Fixed query with no arguments; its rows are returned as they come.
                            tmp = PhantasyDBAccess.GetSqlAsStringArray(Strings.ec(15844));
                            WriteStringToStream(ref stream, tmp, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                        else if (request[1] == Strings.ec(16034) && request.Length == 3)
                        {
                            // The argument is prepared once and placed into the fixed query text.
                            string recordKey = request[2].Replace(Strings.ec(1932), Strings.ec(2386));
                            string[][] tmp = new string[0][];
                            tmp = PhantasyDBAccess.GetSqlAsStringArray(Strings.ec(16051) + recordKey + Strings.ec(16449));
                            WriteStringToStream(ref stream, tmp, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                        else
                        {
                            // Unknown commands and wrong argument counts in this group get a fixed
                            // error text, and the connection stays open.
                            string errStr = Strings.ec(16649);
                            WriteStringToStream(ref stream, errStr, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                        // Done with client-transfer
                    }
                    else if (request[0] == Strings.ec(16680))
                    {
                        // Import group: the text after the first ten characters is parsed as
                        // framed rows, each turned into a SummaryRecord and processed in turn.
                        if (request[1] == Strings.ec(16687) && request.Length >= 3)
                        {
                            List<SummaryRecord> records = new List<SummaryRecord>();
                            List<List<string>> results = new List<List<string>>();
                            // WriteStringsToList also returns any header row and an empty trailing
                            // row; rows the constructor flags with HasError are dropped.
                            foreach (List<string> row in WriteStringsToList(stmpResponse.Substring(10).Trim()))
                            {
                                SummaryRecord record = new SummaryRecord(row);
                                // Rows that fail to parse are dropped without any entry in the
                                // result list.
                                if (!record.HasError)
                                    records.Add(record);
                            }

                            // Records already marked as checked are skipped before processing.
                            records = records.Where(r => !r.IsChecked).ToList();
                            for (int i = 0; i < records.Count; i++)
                            {
                                string key = records[i].Key;
                                string message = "";
                                // Each record yields exactly one result row, key and message, and
                                // the continue statements move to the next record after adding it.
                                if (records[i].SummaryExists)
                                {
                                    message = Strings.ec(16700);
                                    results.Add(new List<string> { key, message });
                                    continue;
                                }

                                try
                                {
                                    // The check query must return exactly one row for the record's
                                    // quantity and count, or the record is reported and skipped.
                                    string[][] check = PhantasyDBAccess.GetSQLAsString(Strings.ec(16801) + records[i].Quantity + Strings.ec(16892) + records[i].Count + Strings.ec(16927));
                                    if (check == null || check.Count() != 1)
                                    {
                                        message = Strings.ec(17018);
                                        results.Add(new List<string> { key, message });
                                        continue;
                                    }

                                    // Exactly one row with two columns must exist for this
                                    // register; those two values fill {0} and {1} of the record's
                                    // statement.
                                    List<List<string>> keys = SQLiteConnector.GetSqlAsStringArray(Strings.ec(17196) + registerNumberOnTerminalSession, false);
                                    if (keys == null || keys.Count != 1 || keys[0].Count != 2)
                                    {
                                        message = Strings.ec(17289);
                                        results.Add(new List<string> { key, message });
                                        continue;
                                    }

                                    // Failures here are caught below and reported with the
                                    // exception message.
                                    PhantasyDBAccess.ExecuteSQL(string.Format(records[i].SummaryStatement, keys[0][0], keys[0][1]));
                                }
                                catch (Exception exp)
                                {
                                    message = Strings.ec(17555) + exp.Message;
                                    results.Add(new List<string> { key, message });
                                    continue;
                                }

                                // The row written for the key is read back and must have exactly
                                // three columns, or the record is reported as failed.
                                string[][] inserted = PhantasyDBAccess.GetSqlAsStringArray(Strings.ec(17606) + key.Replace(Strings.ec(1932), Strings.ec(2386)) + Strings.ec(1932));
                                if (inserted != null && inserted.Length != 0 && inserted[0].Length == 3)
                                {
                                    try
                                    {
                                        // The SQLite log row takes columns 1 and 0 of the
                                        // read-back row, the key and the time.
                                        SQLiteConnector.ExecSQL(string.Format(Strings.ec(17736), inserted[0][1], inserted[0][0], key.Replace(Strings.ec(1932), Strings.ec(2386)), DateTime.Now.ToString(Strings.ec(6417))));
                                    }
                                    catch (Exception exp)
                                    {
                                        message = Strings.ec(17555) + exp.Message;
                                        results.Add(new List<string> { key, message });
                                        // When the SQLite log fails, a second statement built from
                                        // the key runs on the record database before the next
                                        // record.
                                        PhantasyDBAccess.ExecuteSQL(Strings.ec(17902) + key.Replace(Strings.ec(1932), Strings.ec(2386)) + Strings.ec(1932));
                                        continue;
                                    }
                                }
                                else
                                {
                                    // A missing or differently shaped read-back row is reported
                                    // without touching SQLite.
                                    message = Strings.ec(18021);
                                    results.Add(new List<string> { key, message });
                                    continue;
                                }

                                try
                                {
                                    // A failure of this follow-up statement runs the same
                                    // key-based statement as above.
                                    PhantasyDBAccess.ExecuteSQL(Strings.ec(18219) + key.Replace(Strings.ec(1932), Strings.ec(2386)) + Strings.ec(1932));
                                }
                                catch (Exception exp)
                                {
                                    message = Strings.ec(17555) + exp.Message;
                                    results.Add(new List<string> { key, message });
                                    PhantasyDBAccess.ExecuteSQL(Strings.ec(17902) + key.Replace(Strings.ec(1932), Strings.ec(2386)) + Strings.ec(1932));
                                    continue;
                                }

                                // Only records that passed every step get the fixed success text
                                // and the checked flag.
                                results.Add(new List<string> { key, Strings.ec(18373) });
                                records[i].IsChecked = true;
                            }
                            // This statement runs once after all records, whatever their outcome.
                            PhantasyDBAccess.ExecuteSQL(Strings.ec(18378));

                            // The reply has one row per processed record, key first and message
                            // second.
                            WriteStringToStream(ref stream, results, GetCurrentConvMethod(registerNumberOnTerminalSession));
                        }
                    }
                }
                else
                {
                    // No data incoming
                    string errorStr = Strings.ec(18552) + constEndTransmission;
                    // A packet that is neither the session marker nor contains a space gets the
                    // error text and the connection stays open.
                    WriteStringToStream(ref stream, errorStr, GetCurrentConvMethod(registerNumberOnTerminalSession));
                }
            }
            catch (Exception exp)
            {
                // Any failure while handling a command is logged by source and message, answered
                // with the error text and ends with the client closed.
                SQLiteConnector.InsertErrorLog(Strings.ec(18599) + exp.Source + Strings.ec(18628) + exp.Message);
                try
                {
                    string errorStr = Strings.ec(18552) + constEndTransmission;
                    WriteStringToStream(ref stream, errorStr, GetCurrentConvMethod(registerNumberOnTerminalSession));
                    // Closing here makes Connected false, so the check below leaves the loop.
                    client.Close();
                }
                catch
                { }
            }

            // Connected reflects the last socket operation, so a client that vanished without
            // closing can still pass until a Read returns zero.
            if (!client.Connected)
            {
                break;
            }
        }

        // Common cleanup for loops left by break; the quit path closes the stream a second time
        // here.
        Interlocked.Decrement(ref requestCount);
        stream.Close();
        client.Close();

    }

    /// <summary>
    /// Returns the argument unchanged after checking that it parses as a long in the invariant
    /// culture; "-5" passes, "5.0" and values beyond the long range throw FormatException.
    /// </summary>
    private static string ToSqlNumber(string value)
    {
        long number;
        // NumberStyles.Integer also allows leading and trailing spaces and a sign, and those stay
        // in the returned text.
        if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            throw new FormatException();
        return value;
    }

    /// <summary>
    /// Parses a framed message back into rows of cells, the reverse of the array form of
    /// WriteStringToStream.
    /// </summary>
    private static List<List<string>> WriteStringsToList(string s)
    {
        string sString = s;
        // Skips seven characters from where the start marker begins.
        if (sString.IndexOf(constStartTransmission) >= 0)
            sString = sString.Substring(sString.IndexOf(constStartTransmission) + 7);
        // Everything from the end marker on is cut off.
        if (sString.IndexOf(constEndTransmission) >= 0)
            sString = sString.Substring(0, sString.IndexOf(constEndTransmission));
        List<List<string>> retVal = new List<List<string>>();
        // Regex.Split treats the row and column markers as patterns, so characters with regex
        // meaning in them are not matched literally.
        foreach (string str in Regex.Split(sString, constRowEnd))
        {
            retVal.Add(new List<string>());
            foreach (string sep in Regex.Split(str, constColEnd))
            {
                // Row and column start markers are removed from each piece and the text is
                // trimmed.
                retVal[retVal.Count - 1].Add(sep.Replace(constColStart, "").Trim().Replace(constRowStart, "").Trim());
            }
            // The piece after the last column end is removed; a well-formed message also leaves
            // one empty row after the final row end.
            if (retVal.Count > 0 && retVal[retVal.Count - 1].Count > 0)
                retVal[retVal.Count - 1].RemoveAt(retVal[retVal.Count - 1].Count - 1);
        }

        return retVal;
    }



    /// <summary>
    /// Copies the list into a jagged array with the same row lengths and sends it through the array
    /// overload.
    /// </summary>
    private static void WriteStringToStream(ref NetworkStream s, List<List<string>> strValue, string strConv)
    {
        string[][] s2 = new string[strValue.Count][];
        for (int i = 0; i < strValue.Count; i++)
        {
            s2[i] = new string[strValue[i].Count];
            for (int j = 0; j < strValue[i].Count; j++)
            {
                s2[i][j] = strValue[i][j];
            }
        }
        WriteStringToStream(ref s, s2, strConv);

    }

    /// <summary>
    /// Frames a result set: a header row with one numbered label per column of the first row, then
    /// every row, then the end marker; an empty array sends a fixed text plus the end marker.
    /// </summary>
    private static void WriteStringToStream(ref NetworkStream s, string[][] strValue, string strConv)
    {
        string sRet2;
        // Header numbering starts at 1: a first row with two cells gives labels ending in 1 and 2.
        int val = 1;
        if (strValue.Length > 0)
        {
            sRet2 = constStartTransmission;
            sRet2 += constRowStart;
            foreach (string str1 in strValue[0])
            {
                // Header width follows the first row only; later rows are written with however
                // many cells they hold.
                sRet2 += constColStart + Strings.ec(18705) + val.ToString() + constColEnd;
                val++;
            }
            sRet2 += constRowEnd;
            string sRet = sRet2;
            foreach (string[] str1 in strValue)
            {
                sRet += constRowStart;
                foreach (string str2 in str1)
                {
                    sRet += constColStart + str2 + constColEnd;
                }
                sRet += constRowEnd;
            }
            sRet += constEndTransmission;

            WriteStringToStream(ref s, sRet, strConv);
        }
        else
        {
            // Same empty reply that the search commands send directly.
            sRet2 = Strings.ec(9044) + constEndTransmission;

            WriteStringToStream(ref s, sRet2, strConv);
        }
    }
    /// <summary>
    /// Write a string to the network stream.
    /// </summary>
    /// <param name="s">Stream which is written-back.</param>
    /// <param name="strValue">String which contains the required message.</param>
    /// <param name="strConv">Key used for encoding the message.</param>
    private static void WriteStringToStream(ref NetworkStream s, string strValue, string strConv)
    {
        // The message is written in one Write with no length prefix, so the client relies on the
        // end marker or a terminator to know where it stops.
        byte[] myWriteBuffer = Extensions.Extensions.ToByteArray(strValue, strConv);
        s.Write(myWriteBuffer, 0, myWriteBuffer.Length);
    }
    /// <summary>
    /// Write a byte array to the network stream.
    /// </summary>
    /// <param name="s">Stream which is written-back.</param>
    /// <param name="bytValue">Bytes which contain the required message.</param>
    /// <param name="strConv">Key used for encoding the message.</param>
    private static void WriteStringToStream(ref NetworkStream s, byte[] bytValue, string strConv)
    {
        // The raw bytes are first turned into text with an empty key and then encoded with the
        // session key.
        string tmp = Extensions.Extensions.ToString(bytValue, bytValue.Length, "");
        bytValue = Extensions.Extensions.ToByteArray(tmp, strConv);
        s.Write(bytValue, 0, bytValue.Length);
    }

    /// <summary>
    /// Returns the length of the file's hex text after AES encoding with the given key, reading the
    /// whole file into memory.
    /// </summary>
    private static int GetFileSize(string filePath, string strConv)
    {
        StreamReader sr = new StreamReader(filePath);
        Byte[] bytes = new byte[sr.BaseStream.Length];
        int fSize = (int)sr.BaseStream.Length;
        sr.BaseStream.Read(bytes, 0, fSize);
        StringBuilder strBuf = new StringBuilder(fSize * 2);
        foreach (Byte b in bytes)
        {
            // b >> 4 picks the high nibble and b % 16 the low one: byte 0xA7 gives hexDigits[10]
            // then hexDigits[7].
            strBuf.Append(hexDigits[b >> 4]);
            strBuf.Append(hexDigits[b % 16]);
        }
        sr.Close();
        // The result is the encoded length, not the file's byte count.
        return Extensions.Extensions.ToAES128(strBuf.ToString(), strConv).Length;
    }

    /// <summary>
    /// Sends a file as one upper-case hex message encoded with the key, then a terminator encoded
    /// with an empty key.
    /// </summary>
    private static void WriteFileAndDeleteToStream(string filePath, string strConv, ref NetworkStream s)
    {
        StreamReader sr = new StreamReader(filePath);
        Byte[] bytes = new byte[sr.BaseStream.Length];
        int fSize = (int)sr.BaseStream.Length;
        sr.BaseStream.Read(bytes, 0, fSize);
        StringBuilder strBuf = new StringBuilder(fSize * 2);
        foreach (Byte b in bytes)
        {
            strBuf.Append(hexDigits[b >> 4]);
            strBuf.Append(hexDigits[b % 16]);
        }
        sr.Close();
        WriteStringToStream(ref s, strBuf.ToString(), strConv);

        // The terminator tells the client that the hex text has ended.
        WriteStringToStream(ref s, Strings.ec(18716), "");

    }

    /// <summary>
    /// Sends a file in AES-encrypted chunks of 8192 bytes, each followed by the terminator encoded
    /// with an empty key.
    /// </summary>
    private static void DoSend(ref NetworkStream s, string filePath, string strConv)
    {
        int fchunk = 8192;
        StreamReader sr = new StreamReader(filePath);

        Byte[] bytes = new byte[fchunk];
        int fSize = (int)sr.BaseStream.Length;
        int fBuf = fSize / fchunk;
        int fRes = fSize - (fBuf * fchunk);

        // The loop sends full chunks while more than a chunk remains after the current position; a
        // 20000-byte file sends at positions 0 and 8192, leaves 3616 bytes, and an 8192-byte file
        // goes entirely through the remainder step.
        while (fSize - 1 - sr.BaseStream.Position >= fchunk)
        {
            bytes = new byte[fchunk];
            sr.BaseStream.Read(bytes, 0, fchunk);
            bytes = Encryption.AES128.EncryptData(bytes, strConv);
            s.Write(bytes, 0, bytes.Length);
            WriteStringToStream(ref s, Strings.ec(18716), "");
        }
        // The remainder branch sends whatever is left as one smaller chunk.
        if (fSize - sr.BaseStream.Position > 0)
        {
            fchunk = (int)(fSize - sr.BaseStream.Position);
            bytes = new byte[fchunk];
            sr.BaseStream.Read(bytes, 0, fchunk);
            bytes = Encryption.AES128.EncryptData(bytes, strConv);
            s.Write(bytes, 0, bytes.Length);
            WriteStringToStream(ref s, Strings.ec(18716), "");
        }
        sr.Close();

    }

    /// <summary>
    /// Runs a query and returns rows of strings, through the OleDb reader when useOleDb is false
    /// and through SQLFlexibleConnection when it is true.
    /// </summary>
    static List<List<string>> SQLHandle(string sql)
    {
        if (!useOleDb)
            return mSQLHandle(sql);
        else
        {
            NorriZo.Framework.Basis.Connector.SQLFlexibleConnection fc = new NorriZo.Framework.Basis.Connector.SQLFlexibleConnection(Strings.ec(18727));
            return (fc.getSQLAsStringList(sql));
        }
    }

    /// <summary>
    /// Opens a new connection on every call, using strIpNetworkPath as connection string, which may
    /// map a network drive first.
    /// </summary>
    static List<List<string>> mSQLHandle(String s)
    {
        using OleDbConnection PeerConn = new OleDbConnection(strIpNetworkPath);
        PeerConn.Open();
        OleDbCommand PeerCmd = new OleDbCommand(s, PeerConn);
        using OleDbDataReader PeerDr = PeerCmd.ExecuteReader();
        List<List<string>> stringList = new List<List<string>>();
        while (PeerDr.Read())
        {
            List<string> tempList = new List<string>();
            for (int i = 0; i < PeerDr.FieldCount; i++)
            {
                // Database nulls arrive as DBNull, whose ToString is the empty string.
                if (PeerDr.GetValue(i) != null)
                {
                    tempList.Add(PeerDr.GetValue(i).ToString());
                }
                else
                {
                    tempList.Add("");
                }
            }
            stringList.Add(tempList);
        }
        // The using declarations also dispose the reader and connection when the method ends.
        PeerConn.Close();
        return stringList;
    }

    /// <summary>
    /// Writes a base64 encoded file to the registry folder and stores its path.
    /// </summary>
    /// <param name="base64String"></param>
    /// <param name="strUID"></param>
    /// <returns></returns>
    static bool WriteBase64ToFile(string base64String, string strUID)
    {
        // Decodes the base64 text, writes it under the startup path with a name built from the
        // UID, and stores that path in SQLite for the UID; any failure shows a message and returns
        // false.
        int success = 0;
        try
        {
            Byte[] fileBytes = Convert.FromBase64String(base64String);
            DirectoryInfo dirInfo = new DirectoryInfo(mstPath + Strings.ec(18883));
            if (!dirInfo.Exists)
                dirInfo.Create();

            string fileName = mstPath + Strings.ec(18914) + strUID + Strings.ec(18947);

            bool boExistFile = File.Exists(fileName);
            // An empty payload is written only when no file exists, so it never overwrites an
            // existing file.
            if (fileBytes.Length != 0 && boExistFile || !boExistFile)
                File.WriteAllBytes(fileName, fileBytes);

            // The stored path and the UID are placed into the SQL text as they are.
            SQLiteConnector.ExecSQL(Strings.ec(18956) + fileName + Strings.ec(19029) + strUID);
            success = 1;
        }
        catch (Exception)
        {
            // A decode, file or SQL error leaves success at 0, so the method returns false.
            System.Windows.Forms.MessageBox.Show(Strings.ec(19070));
        }

        if (success == 0)
            return false;
        else
            return true;

    }

    /// <summary>
    /// Receive a complete message, which is send by telegrams.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="registerNr">Register number of the client, whose key decodes the telegrams.</param>
    /// <returns>Message as string.</returns>
    string ReceiveMessageFromClient(NetworkStream s, int registerNr)
    {

        // Collects a message sent as continuation packets, acknowledging each one with a fixed
        // reply encoded with the register's key.
        StringBuilder x = new StringBuilder("");

        // Receive-context
        byte[] responseHexArray;
        // amount of bytes telegram consists of
        int responseCount;
        // converted 
        string stmpResponse;
        while (true)
        {
            // process incoming request
            try
            {
                // clear data buffer (set to 0)
                responseHexArray = new byte[requestPackageSize];

                // get byte-content from request-package
                responseCount = s.Read(responseHexArray, 0, responseHexArray.Length);

                // A closed connection returns what has been collected so far.
                if (responseCount == 0)
                {
                    return x.ToString();
                }

                // convert content of received data to string
                stmpResponse = Extensions.Extensions.ToString(responseHexArray, responseCount, GetCurrentConvMethod(registerNr));

                // Fill request-string to complete the request
                if (stmpResponse.StartsWith(Strings.ec(19157)))
                {
                    // The first eight characters of a continuation packet are dropped before its
                    // content is appended.
                    stmpResponse = stmpResponse.Substring(8, stmpResponse.Length - 8);
                    x.Append(stmpResponse);

                    // Each continuation gets an acknowledgement before the next packet is read.
                    WriteStringToStream(ref s, Strings.ec(19172), GetCurrentConvMethod(registerNr));

                    continue;
                }
                else
                {
                    // request is complete
                    string temp = x.ToString();
                    // Any packet without the continuation prefix ends the message; its own content
                    // is not appended, and a two-character suffix is removed from the collected
                    // text.
                    if (temp.EndsWith(Strings.ec(19191)))
                        temp = temp.Substring(0, temp.Length - 2);
                    return temp;
                }
            }
            catch (Exception exp)
            {
                SQLiteConnector.InsertErrorLog(Strings.ec(18599) + exp.Source + Strings.ec(18628) + exp.Message);
                // Errors are logged and return an empty string.
                return "";
            }

        }
    }

    #endregion method for serving clients

    #region CommonFunctions
    /// <summary>
    /// Returns column 0 of the first row for the location number, or a fixed default when no row is
    /// found.
    /// </summary>
    private string GetEncryptionString(int StandOrtNo)
    {
        // The location number is appended to the query text as it is.
        string[][] temp = PhantasyDBAccess.GetSqlAsStringArray(Strings.ec(19196) + StandOrtNo);
        if (temp.Count() > 0)
            return temp[0][0];
        else
            return Strings.ec(19309);
    }
    #endregion CommonFunctions
}
