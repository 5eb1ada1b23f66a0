/*
 * Parses one row of 17 strings and turns it into SQL text. The constructor sets HasError instead
 * of throwing. RecordExists counts matching FAL rows through SQLiteConnector, with
 * TcpServer.useOleDb choosing the quote character. InsertStatement and ExportLine format the same
 * fourteen values; both read Date.Value and the string properties, so use them only on a record
 * without errors.
 */
using System;
using System.Windows.Forms;
using NorriZo.ZalsalorCenter;
using NorriZo.ZalsalorCenter.Data;
using NorriZo.Framework.Basis.Extensions;
using System.Collections.Generic;

namespace Records {
    class DetailRecord
    {
        public int RecordId { get; set; }
        public int ParentId { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public int Quantity { get; set; }
        public double Amount { get; set; }
        public DateTime? Date { get; set; }
        public int StatusCode { get; set; }
        public int Category { get; set; }
        public string Note { get; set; }
        public string Reference { get; set; }
        public bool IsActive { get; set; }
        public bool IsFlagged { get; set; }
        public string Comment { get; set; }
        public bool HasError { get; set; }

        public DetailRecord(List<string> ls)
        {
            try
            {
                HasError = false;
                // Any count other than 17 marks the record bad and leaves every property at its
                // default.
                if (ls.Count != 17)
                {
                    HasError = true;
                    return;
                }
                // ToInt32 with a default of 0 makes a non-numeric field read as 0 rather than fail
                // the record.
                RecordId = ls[0].ToInt32(0);
                ParentId = ls[1].ToInt32(0);
                Code = ls[2];
                Title = ls[3];
                Quantity = ls[4].ToInt32(0);
                try { Amount = Convert.ToDouble(ls[5].Replace('.', ',')); }
                catch { Amount = 0; }
                // Date is read with the same Strings.ec format that InsertStatement and ExportLine
                // use to write it back.
                Date = ls[6].ToDateTime(Strings.ec(24999));
                StatusCode = ls[7].ToInt32(0);
                Category = ls[8].ToInt32(0);
                Note = ls[9];
                Reference = ls[10];
                // Only an exact, case-sensitive "T" counts as true; "t", "1" or "" give false.
                IsActive = ls[13].Equals("T");
                IsFlagged = ls[14].Equals("T");
                Comment = ls[15];
            }
            catch
            {
                HasError = true;
            }
        }
        
        public bool RecordExists
        {
            get
            {
                try
                {
                    string s;
                    // String.Format fills {0} with a backtick when TcpServer.useOleDb is set and
                    // with nothing otherwise, so the table is named `FAL` or FAL.
                    s = @"SELECT * FROM {0}FAL{0} WHERE NDX_BASE='" + RecordId + "'";
                    // A positive result means the record exists. Any exception is caught and
                    // reported as not existing.
                    return NorriZo.ZalsalorCenter.Data.SQLiteConnector.ExecSQLint(String.Format(s, TcpServer.useOleDb ? "`" : "")) > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        public string InsertStatement
        {
            get
            {
                string s = "";
                

                s= @"INSERT INTO FAL (NDX_BASE, 
                                     FNR,
                                     AKTENZEICHEN,
                                     S_AKTEN,
                                     STANDORTORD,
                                     GEGENSTANDSWERT,
                                     EDATUM,
                                     MANDANT,
                                     STufe1,
                                     NETZZEICHEN,
                                     SENDER,
                                     ARCHIVIERT,
                                     ERLEDIGT,
                                     NBEM) VALUES 
                                     ({0}, {1}, '{2}', '{3}', {4}, '{5}', '{6}', {7}, {8}, '{9}', '{10}', {11}, {12}, '{13}')";
                // Single quotes are doubled so text stays inside the SQL literals; for example
                // O'Neil becomes O''Neil.
                s = string.Format(s,
                    RecordId,
                    ParentId,
                    Code.Replace("'", "''"),
                    Title.Replace("'", "''"),
                    Quantity,
                    Amount.ToString().Replace(".", ","),
                    Date.Value.ToString(Strings.ec(24999)),
                    StatusCode,
                    Category,
                    Note.Replace("'", "''"),
                    Reference.Replace("'", "''"),
                    IsActive ? 1 : 0,
                    IsFlagged ? 1 : 0,
                    Comment.Replace("'", "''"),
                    TcpServer.useOleDb ? "`" : "");
                return s;

            }
        }

        public string ExportLine
        {
            get
            {
                string s = "";

                s = Strings.ec(25020);
                s = string.Format(s, 
                    RecordId,
                    ParentId,
                    Code.Replace("'", "''"),
                    Title.Replace("'", "''"),
                    Quantity,
                    Amount.ToString().Replace(".", ","), 
                    Date.Value.ToString(Strings.ec(24999)), 
                    StatusCode,
                    Category,
                    Note.Replace("'", "''"),
                    Reference.Replace("'", "''"),
                    IsActive ? 1 : 0, 
                    IsFlagged ? 1 : 0,
                    Comment.Replace("'", "''"),
                    TcpServer.useOleDb ? "`" : "");
                return s;

            }
        }

    }

}
