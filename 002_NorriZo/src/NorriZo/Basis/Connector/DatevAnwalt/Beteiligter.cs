/*
 * Loads one party, its name and address, from the DATEV tables into a plain object, plus a list of
 * the case's parties. The loading constructor builds SQL text with string.Format and runs it
 * through db.GetSqlAsDataTable. It first reads the address fields for its own Nr/SO and maps the
 * Spr code to an AdressTyp. Unless told not to, it then queries every party of the given case and
 * builds one child Beteiligter per row. Children are built with loadUnterbeteiligte false, so the
 * nesting stops after one level. The properties are plain get/set wrappers over the private
 * fields.
 */
using Support;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Data;
namespace NorriZo.Basis.Connector.DatevAnwalt
{
    /// <summary>
    /// The backing fields are hidden from the debugger, so a debugger view shows only the
    /// properties.
    /// </summary>
    public class Beteiligter
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Beteiligter> _Unterbeteiligte;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AdressTyp _Typ;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _BetArtKurz;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _BetArtLang;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Vorname;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Nachname;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Strasse;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Ort;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _PLZ;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Name2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Titel;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Name3;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Name4;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.Guid _Adresse_Guid;

        /// <summary>
        /// The key of this party, formatted into both queries. It has no property and stays 0 when
        /// the parameterless constructor is used.
        /// </summary>
        private int _Adresse_Nr;

        private int _Adresse_SO;

        /// <summary>
        /// Leaves every string null and Adresse_Guid at Guid.Empty, with an empty list, for callers
        /// that set the properties themselves.
        /// </summary>
        public Beteiligter()
        {
            Unterbeteiligte = new List<Beteiligter>();

        }


        /// <summary>
        /// Loads the party from the address tables, then, with loadUnterbeteiligte, loads every
        /// party of the case given by Akte_Nr/Akte_SO into Unterbeteiligte; those parties load no
        /// parties of their own.
        /// </summary>
        public Beteiligter(int adresse_Nr, int adresse_SO, int Akte_Nr, int Akte_SO, NorriZo.Framework.Basis.Connector.DatevConnection db, bool loadUnterbeteiligte = true)
        {
            // The key must be stored first, because the string.Format calls at 108 and 224 read
            // these fields rather than the parameters.
            this._Adresse_Nr = adresse_Nr;
            this._Adresse_SO = adresse_SO;

            // Joins the type names in py_Betart to the pt2Adr entries of this Nr/SO whose LoeDat
            // is NULL. It then left-joins both santis.Adresse and santis.Beteiligter, and COALESCE
            // takes each column from Adresse when it is non-null, otherwise from Beteiligter. The
            // WHERE also excludes one fixed Nummer/SO pair.
            string sql = @"select 
pArtBez.ArtKurz 'BezArtKurz', 
pArtBez.ArtLang 'BezArtLang', 
pt2adr.Telefon1,
pt2adr.Telefon2,
pt2adr.Fax,
pt2adr.Email,
pt2adr.Internet,
-- Entweder Adresse oder Beteiligter 'Mustermann'
Coalesce(a.Spr, b.spr) as 'Spr',
 Coalesce(a.Kz, b.Kz) as 'Kz',
 Coalesce(a.Strasse, b.Strasse) as 'Strasse',
 Coalesce(a.PLZ, b.PLZ) as 'PLZ',
 Coalesce(a.Ort, b.Ort) as 'Ort',
 Coalesce(a.Titel, b.Titel) as 'Titel',
 Coalesce(a.Vorname, b.Vorname) as 'Vorname',
 Coalesce(a.Nachname, b.Nachname) as 'Nachname',
 Coalesce(a.Name2, b.Name2) as 'Name2',
 Coalesce(a.Name3, b.Name3) as 'Name3',
 Coalesce(a.Name4, b.Name4) as 'Name4',

 Coalesce(a.AdressenGUID, b.AdressenGUID) as 'AdressenGUID'
from py_Betart pArtBez
inner join pt2Adr pt2adr on (pt2adr.Art = pArtBez.Art
AND pt2adr.""SO"" = pArtBez.""SO"")
left outer join santis.Adresse a on (pt2Adr.Nummer = a.Nr AND pt2Adr.SO = a.SO)
left outer join santis.Beteiligter b on (pt2Adr.Nummer = b.Nr AND pt2Adr.SO = b.SO)
WHERE pt2adr.Nummer = '{0}' AND pt2adr.SO = {1}
-- pt2Adr.LoeDat ist insert/NULL
AND pt2Adr.LoeDat IS NULL
AND NOT (pt2Adr.Nummer=59790 AND pt2Adr.SO=90)
";

            // For example, Nr 1234 and SO 1 yield "pt2adr.Nummer = '1234' AND pt2adr.SO = 1"; only
            // {0} is quoted.
            sql = string.Format(sql, _Adresse_Nr, _Adresse_SO);

            var dt = db.GetSqlAsDataTable(sql);
            // Each matching row overwrites the same fields, so the last row's values remain. With
            // no rows the strings stay null and Typ keeps its default value.
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                // DBNull.ToString() returns an empty string, so NULL columns become "" rather than
                // null.
                this.Titel = dr["Titel"].ToString();
                this.Vorname = dr["Vorname"].ToString();
                this.Nachname = dr["Nachname"].ToString();

                this.Name2 = dr["Name2"].ToString();
                this.Name3 = dr["Name3"].ToString();
                this.Name4 = dr["Name4"].ToString();


                this.Strasse = dr["Strasse"].ToString();
                this.Ort = dr["Ort"].ToString();
                this.PLZ = dr["PLZ"].ToString();

                // A NULL AdressenGUID leaves Guid.Empty.
                this.Adresse_Guid = dr.IsNull("AdressenGUID") ? Guid.Empty : new Guid(dr["AdressenGUID"].ToString());

                // "R" gives Herr and "E" gives Frau. Any other code, including the "" that a NULL
                // becomes, gives Firma.
                switch (dr["Spr"].ToString())
                {
                        case "R": { this.Typ = AdressTyp.Herr;
                                break;
                        }
                        case "E":
                        {
                            this.Typ = AdressTyp.Frau;
                            break;
                        }
                        default:
                        this.Typ = AdressTyp.Firma;
                            break;
                }
            }

            // A party loaded as a party of the case does not load the case's parties again.
            if (!loadUnterbeteiligte)
            {
                // Returning here means a child party issues only its own address query.
                Unterbeteiligte = new List<Beteiligter>();
                return;
            }

            // The first half pairs the case's pt2Bet rows with the union of this party's pt2Bet
            // and pt2Adr entries, matched by Art, with type names from py_Betart. The second half
            // adds the case's pt2BetBEt rows with empty type names. UNION takes its column names
            // from the first select, so the reader below finds Nr and BeteiligterSO for both
            // halves. UNION also drops duplicate rows.
            sql = @"-- SQL statement builder

select 
Akt.Nummer as 'Akt.Nummer',
Akt.SO,
Bet.Art,
BetArt.ArtKurz 'AkteBeteiligter.ArtKurz',
BetArt.ArtLang 'AkteBeteiligter.ArtLang',
AllBeteiligte.Nr,
AllBeteiligte.SO as 'BeteiligterSO'

FROM 
pt2Bet Bet
INNER JOIN 

 (select 
	-- Alle Beteiligten aus Beteiligter
 b.Art as Art, b.Nr as 'Nr', b.SO as 'SO'
 from pt2Bet b where b.Nummer = {2} and b.SO = {3}
 UNION 
 select 
-- Alle Beteiligten aus Santis.Adresse
a.Art as Art, a.Nr as 'Nr', a.SO as 'SO'
from pt2Adr a where a.Nummer = {2} and a.SO = {3}) AllBeteiligte on (AllBeteiligte.Art = 

Bet.Art)


left outer JOIN
pt2Adr adresse on (adresse.Nummer = {2} and adresse.SO = {3})


LEFT OUTER JOIN pt2Akt Akt on (Bet.Nummer = Akt.Nummer and Bet.SO = Akt.SO)

LEFT OUTER JOIN pt_slug slug on (Akt.Nummer = slug.Nummer and Akt.SO= slug.SO),


-- AkteBeteiligter
(Select * from py_Betart BetArt) BetArt
where 
BetArt.Art = Bet.Art and BetArt.SO = Bet.SO
and 
Bet.loedat IS NULL
AND Akt.Nummer = {0}
AND Akt.SO = {1}


UNION
select 
Akt.Nummer as 'Akt.Nummer',
Akt.SO,
Bet.Art,
'' as 'AkteBeteiligter.ArtKurz',
'' as 'AkteBeteiligter.ArtLang',
Bet.BeteiligterNr as 'BeteiligterNr',
Bet.BeteiligterSO as 'Bet.BeteiligterSO'
FROM 
pt2BetBEt Bet

left outer JOIN
pt2Bet adresse on (adresse.Nummer = {2} and adresse.SO = {3})

LEFT OUTER JOIN pt2Akt Akt on (Bet.Nummer = Akt.Nummer and Bet.SO = Akt.SO)

LEFT OUTER JOIN pt_slug slug on (Akt.Nummer = slug.Nummer and Akt.SO= slug.SO)

where 
Bet.loedat IS NULL
AND Akt.Nummer = {0}
AND Akt.SO = {1}
";

            // {0} and {1} are the case and {2} and {3} this party. For example, case 500/2 and
            // party 1234/1 give "Akt.Nummer = 500" and "b.Nummer = 1234".
            sql = string.Format(sql, Akte_Nr, Akte_SO, _Adresse_Nr, _Adresse_SO);
            var dt_Akte_Beteiligten = db.GetSqlAsDataTable(sql);

            // The list is rebuilt here, so whatever the parameterless path or earlier code set is
            // replaced.
            Unterbeteiligte = new List<Beteiligter>();
            // Es gibt prinzipiell 2 Beteiligtentabellen
            //
            // Beteiligter 1: bezieht Beteiligte von ihrer Nr ala 59670/1
            // Beteiligter 2: bezieht Beteiligte von der pt2Adr Tabelle und sucht dort die echte Nr. via Santis.Adresse

            // 1. Zeile: Unterbeteiligte aus BEteiligter

            // 2. Zeile: Unterbeteiligte aus Santis.Adresse
            foreach (System.Data.DataRow dr in dt_Akte_Beteiligten.Rows)
            {
                // Each row builds a Beteiligter from that row's Nr/SO, which loads its address but
                // not the case's parties again.
                var u = new Beteiligter((int)dr["Nr"], (int)dr["BeteiligterSO"], Akte_Nr, Akte_SO, db, false);
                // The Nr and BeteiligterSO cells must hold boxed ints, since a DBNull there makes
                // the cast throw. The type names come from the case query rather than from the
                // child's own load, and are empty strings for rows from the pt2BetBEt half.
                u.BetArtLang = dr["AkteBeteiligter.ArtLang"].ToString();
                u.BetArtKurz = dr["AkteBeteiligter.ArtKurz"].ToString();


                // Children are added in the order the query returns its rows.
                this.Unterbeteiligte.Add(u);
            }
        }

        /// <summary>
        /// The setter accepts any list, null included, and replaces the one the constructor built.
        /// </summary>
        public List<Beteiligter> Unterbeteiligte { get => _Unterbeteiligte; set => _Unterbeteiligte = value; }
        public AdressTyp Typ { get => _Typ; set => _Typ = value; }
        public string BetArtKurz { get => _BetArtKurz; set => _BetArtKurz = value; }
        public string BetArtLang { get => _BetArtLang; set => _BetArtLang = value; }
        public string Vorname { get => _Vorname; set => _Vorname = value; }
        public string Nachname { get => _Nachname; set => _Nachname = value; }
        public string Strasse { get => _Strasse; set => _Strasse = value; }
        public string Ort { get => _Ort; set => _Ort = value; }
        public string PLZ { get => _PLZ; set => _PLZ = value; }
        public string Name2 { get => _Name2; set => _Name2 = value; }
        public string Titel { get => _Titel; set => _Titel = value; }
        public string Name3 { get => _Name3; set => _Name3 = value; }
        public string Name4 { get => _Name4; set => _Name4 = value; }
        /// <summary>
        /// The loading constructor parses the AdressenGUID text with new Guid(string), so a
        /// non-NULL value that is not in GUID format makes the constructor throw a FormatException.
        /// </summary>
        public Guid Adresse_Guid { get => _Adresse_Guid; set => _Adresse_Guid = value; }
    }
}
