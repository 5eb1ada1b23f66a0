using NorriZo.Basis.Helper.DatevAnwalt;
using NorriZo.Basis.Connector.DatevAnwalt;
using NorriZo.Framework.Basis.Connector;
using System;
using System.Collections.Generic;
using System.Data;

namespace NorriZo.Basis.Helper.DatevAnwalt
{
    /// <summary>
    /// Static helpers that build SQL text for the practice database and load the parties attached
    /// to a case.
    /// </summary>
    public static class Functions
    {
        public static string langtextSQLForText(string text, int id, int registernr = 0, int standorto = 0)
        {
            // Null or empty text yields null instead of a statement, so callers must skip
            // execution on null.
            if (String.IsNullOrEmpty(text)) return null;
            // Single quotes are doubled to stay inside the T-SQL literal; each line break becomes
            // a carriage return inside the literal, as procedure arguments can't be expressions.
            return String.Format("EXEC dbo.LT_ALTA_Text_Save @TEXT='{0}', @ID={1}, @REGISTER={2}, @STANDORTO={3};", text.Replace("'", "''").Replace(Environment.NewLine, "\r"), id, registernr, standorto);
        }

        public static List<Beteiligter> getAktenbeteiligte(int akten_Nr, int akten_SO, NorriZo.Framework.Basis.Connector.DatevConnection anwaltDb)
        {
            List<Beteiligter> _beteiligtenList = new List<Beteiligter>();
            string sql = @"SELECT bea.BetNr, bea.BetRolle, Bezeichnung1, BezeichnungR, SOKI, Anschrift,TelKurz --,'' as GOZ_Faktor
                            , BEA.BezeichnungS, bea.KuKz -- Soll-/Haben-Kennzeichen
                            FROM dbo.CV_STA_BetList bea 
                                LEFT OUTER JOIN dbo.DM_BetOffene bof ON bea.BetNr = bof.BetNr
                            WHERE bea.AktNr = {0} AND bea.AktSO= {1}";
            // Case number and branch are formatted in as integers, so they cannot close the
            // surrounding SQL.
            sql = String.Format(sql, akten_Nr, akten_SO);

            DataTable dtBeteiligte = anwaltDb.GetSqlAsDataTable(sql, "beteiligte");
            foreach (DataRow row in dtBeteiligte.Rows)
            {
                // A null BetNr or BetRolle makes the cast throw, which aborts the whole list.
                _beteiligtenList.Add(new Beteiligter((int)row["BetNr"], (int)row["BetRolle"], akten_Nr, akten_SO, anwaltDb) { BetArtKurz = row["BezeichnungS"].ToString(), BetArtLang = row["BezeichnungR"].ToString() });
            }
            return _beteiligtenList;
        }
    }
}
