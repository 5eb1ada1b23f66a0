namespace NorriZo
{
  [System.Diagnostics.DebuggerNonUserCode]
  public sealed class PhantasyWrapperConstants
  {
    [System.Diagnostics.DebuggerNonUserCode]
    public PhantasyWrapperConstants()
    { }

    public enum ParamCode : int
    {
      /// <summary>
      /// Die Phantasy-Daten
      /// </summary>
      P_DP = 1000,

      /// <summary>
      /// Btrieve-Phantasy-Datenverzeichnis
      /// </summary>
      P_DP_BTRPATH = 1001,

      /// <summary>
      /// Text-Phantasy-Datenverzeichnis (Originaldateien)
      /// </summary>
      P_DP_TEXTPATH = 1002,

      /// <summary>
      /// Vorlagenverzeichnis (f. Word-Dokumente)
      /// </summary>
      P_DP_WORD_TEMPLATESPATH = 1003,


      /// <summary>
      /// Arbeitsgruppe (f. Word-Dokumente)
      /// </summary>
      P_DP_WORD_WORKGROUP = 1004,

      /// <summary>
      /// Pfad für Phantasy-Scripte
      /// </summary>
      P_DP_SCRIPTEPATH = 1005,

      /// <summary>
      /// SQL-Servername & Datenbankname
      /// </summary>
      P_DP_SQLPATH = 1006,
      P_DP_PHAS_VERSION = 1007,
      P_DP_SRAS_VERSION = 1008,


      /// <summary>
      /// Pfad für Textbausteine, Gebührentabellen, Stammdaten
      /// </summary>
      P_DP_GEBTAB = 1800,

      /// <summary>
      /// Pfad für Exporttabellen
      /// </summary>
      P_DP_EXPORT = 1900,


      /// <summary>
      /// Pfad für Dokumentenorganisation (z.B. fester Aufbewahrungsort von Faxdokumenten)
      /// </summary>
      P_DP_DOKORG = 1901,
      P_DP_PLZ = 1902,


      /// <summary>
      /// Die Programm-Pfade
      /// </summary>
      P_PP_PHANTASY = 2000,

      /// <summary>
      /// Phantasy-Programmdatenverzeichnis
      /// </summary>
      P_PP_PHANTASY_EXEPATH = 2001,

      /// <summary>
      /// Grafikverzeichnis
      /// </summary>
      P_PP_PHANTASY_IMAGES = 2002,


      /// <summary>
      /// Verzeichnis für Phantasy-Formulare
      /// </summary>
      P_PP_PHANTASY_FORMULAR = 2003,

      /// <summary>
      /// Verzeichnis für Standarddaten-Programmbibliothek
      /// </summary>
      P_PP_PHANTASY_STDVERSION = 2004,
      P_PP_JURA = 2025,
      P_PP_JURA_EXEPATH = 2026,
      P_PP_WINAS = 2050,
      P_PP_KRBASIS = 2051,

      /// <summary>
      /// Die System-Pfade
      /// </summary>
      P_CP_PHANTASY = 2250,
      P_CP_PHANTASY_STDDAT = 2251,

      /// <summary>
      /// Verzeichnis für phantasy.dot
      /// </summary>
      P_CP_PHANTASY_WORDDOT = 2252,

      /// <summary>
      /// Verzeichnis für normal.dot macros
      /// in denen steht: "Sub Main" {load c:\phantasy\phantasy.dot, runWordMacroChild Main}
      /// </summary>
      P_CP_PHANTASY_WORDMACROS = 2253,

      /// <summary>
      /// schreibschutzverzeichnis
      /// </summary>
      P_CP_PHANTASY_WORDDOC = 2254,

      /// <summary>
      /// eigene Scriptverzeichnis Word
      /// </summary>
      P_CP_PHANTASY_WORDSCRIPTE = 2255,
      P_CP_PHANTASY_TRAFO40 = 2256,

      /// <summary>
      /// eigene Scriptverzeichnis Phantasy
      /// </summary>
      P_CP_PHANTASY_AKR = 2257,

      /// <summary>
      /// eigene Scriptverzeichnis Phantasy
      /// </summary>
      P_CP_PHANTASY_SKR = 2257,
      P_CP_PHANTASY_DB_TEMPLATES = 2258,

      /// <summary>
      /// Die allgemeinen Standard-Protokolldaten
      /// </summary>
      P_LOGP_PHANTASY = 2500,

      /// <summary>
      /// Die Dateien, die jeder Nutzer selbst festlegen kann
      /// </summary>
      P_LOGP_LPHANTASY = 2525,

      /// <summary>
      /// Das aktive DATEV-System (je nach DATEV 1.4 oder 1.5)
      /// </summary>
      P_LP_DATEVSYSTEM = 3000,

      /// <summary>
      /// Pfad zu WORD.EXE (falls Word-Dateien ohne Word.EXE aufrufen)
      /// </summary>
      P_LP_WORD_EXEPATH = 3001,

      /// <summary>
      /// zusätzliche Parameterübergabe für das Word-startup
      /// </summary>
      P_LP_WORD_STARTUP = 3002,

      /// <summary>
      /// Pfad zu den Eurofibu-Program Daten
      /// </summary>
      P_LP_EUROFIBU_PATH = 3003,

      /// <summary>
      /// Pfad zu WIN-PLZ.EXE
      /// </summary>
      P_LP_WINPLZ_PATH = 3004,

      /// <summary>
      /// lokale Phantasy-Daten?
      /// </summary>
      P_LP_USE_BTRIEVE_SERVER = 3005,

      /// <summary>
      /// Installationspfad (die Daten-Directorys einer Installation)
      /// Workstation-Solo-Verzeichnis
      /// </summary>
      P_LP_INSTALL_PATH = 3006,
      P_LP_VERSION_PHANSTD = 3007,
      P_LP_PHAS_NEADED_VERSION = 3008,
      P_LP_SRAS_NEADED_VERSION = 3009,
      P_LP_DATEV_DMS_VERSION = 3010,

      /// <summary>
      /// Rechnername-bezogene Parameter
      /// Workstation-Server-Verzeichnis
      /// </summary>
      P_DPP_MACHINE = 4002,

      /// <summary>
      /// Bluebutton / local-Flag
      /// </summary>
      P_DPP_DESCRIPTION = 4003,
      P_DPP_ISLOCAL = 4004,
      P_DPP_INTERNAL_INDEX = 4005,
      P_DPP_FRISTEN_4AUGEN = 4006,
      P_DPP_FRISTEN_ZWANGSAUSDRUCK = 4007,
      P_DPP_FRISTEN_USERCANCHANGE = 4008,
      P_DPP_BST_BENUTZER_ABBRUCH = 4050,
      P_DPP_BST_ABBRUCH_STUFE = 4051,
      P_DPP_DMS_USE = 4100,
      P_DPP_DMS_SILENT = 4101,
      P_DPP_DMS_BEREICHID = 4102,

      /// <summary>
      /// Update-Parameter
      /// </summary>
      P_UPD_REGSUBKEY_TO_USE = 5001,
      P_UPD_AKTIVE_AKTE = 5002,
      P_UPD_PHANBRIE = 5010,
      P_UPD_PHANBLAN = 5011,
      P_UPD_PHANLIST = 5012,
      P_UPD_PHANZAHL = 5013,
      P_UPD_PHANUEBE = 5014,
      P_UPD_PHANFORM = 5015,
      P_UPD_PHANSTUT = 5016,
      P_UPD_PHANSCHU = 5017,
      P_UPD_FRISTEN_4AUGEN = 5030,
      P_UPD_FRISTEN_ZWANGSAUSDRUCK = 5031,
      P_UPD_KLD_HINWEIS_TERMINARTEN = 5050,
      P_UPD_KLD_HINWEIS_KENNUNG = 5051,
      P_UPD_KLD_SHOW_ERLEDIGTE_FRISTEN = 5052,
      P_UPD_KLD_SHOW_PRIVATTERMINE = 5053,
      P_UPD_KLD_OPEN_AUTOMATIC = 5054,
      P_UPD_KLD_MONDAY_WEEK = 5055,
      P_UPD_KLD_CATHOLIC_HOLIDAY = 5056,
      P_UPD_KLD_GEDENK_HOLIDAY = 5057,
      P_UPD_KLD_OUTL_FRAGE_SYNC = 5060,
      P_UPD_KLD_ARBEITSZEIT_VON = 5061,
      P_UPD_KLD_ARBEITSZEIT_BIS = 5062,
      P_UPD_KLD_ANZEIGE_ZEIT = 5063,
      P_UPD_KLD_FARBEN = 5070,
      P_UPD_KLD_SUCHEN_VORMITTAGVON = 5080,
      P_UPD_KLD_SUCHEN_VORMITTAGBIS = 5081,
      P_UPD_KLD_SUCHEN_NACHMITTAGVON = 5082,
      P_UPD_KLD_SUCHEN_NACHMITTAGBIS = 5083,
      P_UPD_KLD_SUCHEN_ABENDVON = 5084,
      P_UPD_KLD_SUCHEN_ABENDBIS = 5085,
      P_UPD_KLD_PHXTDY_BANNER = 5090,
      P_UPD_KLD_PHXTDY_WEEKEND = 5091,
      P_UPD_KLD_PHXTDY_ELEMENTS = 5092,
      P_UPD_KLD_OUTEXP_ELEMENTS = 5093,
      P_UPD_KLD_OUTEXP_TIMEFRAME = 5094,
      P_UPD_KLD_OUTEXP_NEWONLY = 5095,
      P_UPD_KLD_OUTEXP_IGNORE = 5096,
      P_UPD_KLD_FINDFREE_RADIO = 5100,
      P_UPD_KLD_FINDFREE_WHEN = 5101,
      P_UPD_KLD_FINDFREE_TIMEFROM = 5102,
      P_UPD_KLD_FINDFREE_TIMETO = 5103,
      P_UPD_KLD_FINDFREE_HOWMANY = 5104,
      P_UPD_KLD_FINDFREE_WHAT = 5105,

      /// <summary>
      /// User-Parameter
      /// </summary>
      P_UP_KLD_TEILUNG_STUNDE = 6001,
      P_UP_KLD_TEILUNG_MINUTE = 6002,
      P_UP_KLD_TEILUNG_ZEITLEISTE = 6003,
      P_UP_KLD_FKT_UEBER_EINAUS = 6010,
      P_UP_KLD_FKT_UEBER_VOR = 6011,
      P_UP_KLD_FKT_UEBER_NACH = 6012,
      P_UP_KLD_FKT_UEBER_SKALA = 6013,
      P_UP_KLD_FKT_UEBER_FARBIG = 6014,
      P_UP_KLD_FKT_UEBER_GESAMT = 6015,
      P_UP_KLD_GROESSE_HORZWIDTH = 6020,
      P_UP_KLD_SECURE_MOUSEUPDATE = 6030,
      P_UP_KLD_SECURE_MOUSENEW = 6031,
      P_UP_KLD_SECURE_LOCKPAST = 6032,
      P_UP_KLD_SECURE_LOCKOUTER = 6033,
      P_UP_KLD_SECURE_NEWINPAST = 6034,
      P_UP_KLD_SUCHEN_VERSATZWOCHE = 6040,
      P_UP_KLD_SUCHEN_VERSATZMONAT = 6041,
      P_UP_KLD_SUCHEN_KEEP = 6042,
      P_UP_KLD_SUCHEN_ONLYONE = 6043,
      P_UP_KLD_SUCHEN_FULLFIT = 6044,
      P_UP_KLD_SUCHEN_LIST = 6045,
      P_UP_KLD_START_ANSICHT = 6050,
      P_UP_KLD_START_DARSTELLUNG = 6051,
      P_UP_KLD_START_SKALA = 6052,
      P_UP_KLD_START_WHAT = 6053,
      P_UP_KLD_OUTLOOK_WE = 6054,
      P_UP_KLD_OUTLOOK_RB = 6055,
      P_UP_KLD_OUTLOOK_IGNORE = 6056,
      P_UP_DELE_EXPORTPATH = 6100,
    }
  };
}
