/*
 * Defines two row types built from string lists, each of which sets HasError instead of throwing.
 * SummaryRecord takes 11 fields, formats SummaryStatement, and looks up STANDORTE by Key.
 * ItemRecord takes 4 fields, checks rows with ItemExists and ItemPresent, and formats several
 * statement texts from Strings.ec patterns. Every lookup goes through SQLiteConnector.ExecSQLint,
 * and a failed query counts as absent.
 */
using System;
using System.Windows.Forms;
using NorriZo.ZalsalorCenter;
using NorriZo.ZalsalorCenter.Data;
using NorriZo.Framework.Basis.Extensions;
using System.Collections.Generic;

namespace Records {
    class SummaryRecord
    {
        public string Key { get; set; }
        public int Quantity { get; set; }
        public int Count { get; set; }
        public int Rank { get; set; }
        public int Units { get; set; }
        public DateTime? Date { get; set; }
        public double Score { get; set; }
        public double Bonus { get; set; }
        public double Penalty { get; set; }
        public string Remark { get; set; }
        public int Flag { get; set; }
        public bool IsChecked {get;set;}
        public bool HasError { get; set; }
        public SummaryRecord(List<string> ls)
        {
            try
            {
                HasError = false;
                // Any count other than exactly 11 fields sets HasError and leaves every property
                // at its default, including a null Key.
                if (ls.Count != 11)
                {
                    HasError = true;
                    return;
                }
                Key = ls[0];

                Quantity = ls[1].ToInt32(0);
                Count = ls[2].ToInt32(0);
                Rank = ls[3].ToInt32(0);
                Units = ls[4].ToInt32(0);
                Date = ls[5].ToDateTime(Strings.ec(24999));
                // Each number is parsed on its own, so one bad value becomes 0 without failing the
                // others or the record.
                try { Score = Convert.ToDouble(ls[6].Replace('.', ',')); }
                catch { Score = 0; }
                try { Bonus = Convert.ToDouble(ls[7].Replace('.', ',')); }
                catch { Bonus = 0; }
                try { Penalty = Convert.ToDouble(ls[8].Replace('.', ',')); }
                catch { Penalty = 0; }

                Remark = ls[9];
                Flag = ls[10].ToInt32(0);
                IsChecked = false;
            }
            catch
            {
                HasError = true;
            }
        }

        
        public bool SummaryExists
        {
            get
            {
                try
                {
                    string s;
                    // Single quotes in Key are doubled to match it literally. A null Key throws
                    // inside the try and reads as not found.
                    s = @"SELECT * FROM STANDORTE WHERE TABELLE='" + Key.Replace("'", "''") + @"'";
                    return NorriZo.ZalsalorCenter.Data.SQLiteConnector.ExecSQLint(s) > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        public string SummaryStatement
        {
            get
            {
                string s = Strings.ec(25662);
                s += Strings.ec(26324);
                // Both patterns are joined before this single Format call, so their placeholders
                // share one numbering of the fifteen arguments. Date.Value throws when Date is
                // null, so use this only on a record without errors.
                s = string.Format(s,
                    Quantity,
                    Count,
                    Rank,
                    Date.Value.ToString(Strings.ec(24999)),
                    Strings.ec(27524),
                    Strings.ec(27524),
                    Score.ToString().Replace(".", ","),
                    Bonus.ToString().Replace(".", ","),
                    Penalty.ToString().Replace(".", ","),
                    Key.Replace("'", "''"),
                    Flag,
                    Remark.Replace("'", "''"),
                    Strings.ec(27545),
                    Units,
                    Strings.ec(27552));

                return s;

            }
        }
    }

    class ItemRecord
    {
        public int ItemId { get; set; }
        public int Sequence { get; set; }
        public string Label { get; set; }
        public DateTime? Timestamp { get; set; }
        public bool HasError { get; set; }
        public ItemRecord(List<string> ls)
        {
            try
            {
                HasError = false;
                // Exactly four fields are required; any other count sets HasError.
                if (ls.Count != 4)
                {
                    HasError = true;
                    return;
                }
                ItemId = ls[0].ToInt32(0);
                Sequence = ls[1].ToInt32(0);
                Label = ls[2];
                Timestamp = ls[3].ToDateTime(Strings.ec(24999));
            }
            catch
            {
                HasError = true;
            }
        }

        
        public bool ItemExists
        {
            get
            {
                try
                {
                    string s;

                    // Only the quote character goes through String.Format. ItemId and Sequence are
                    // appended as plain decimal text, placed before and after the second pattern.
                    s = String.Format(Strings.ec(27559), TcpServer.useOleDb ? "`" : "") + ItemId + Strings.ec(27693) + Sequence;
                    return NorriZo.ZalsalorCenter.Data.SQLiteConnector.ExecSQLint(s) > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Built like ItemExists from a different pair of patterns. A positive count means present,
        /// and any failure means not.
        /// </summary>
        public bool ItemPresent
        {
            get
            {
                try
                {
                    string s;

                    s = String.Format(Strings.ec(27736), TcpServer.useOleDb ? "`" : "") + ItemId + Strings.ec(27857) + Sequence;
                    return NorriZo.ZalsalorCenter.Data.SQLiteConnector.ExecSQLint(s) > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        public string MessageText
        {
            get
            {
                // Each read runs the ItemExists query again, and TextMessage is chosen when it
                // finds rows.
                if (ItemExists)
                    return TextMessage;
                return HtmlMessage;
            }
        }

        public string MessageBody
        {
            get
            {
                if (ItemExists)
                    return TextMessage;
                return HtmlMessage;
            }
        }

        public string HtmlMessage
        {
            get
            {
                // The first pattern is formatted alone with the quote character, and the second is
                // appended afterwards. Placeholders in the first pattern for the second pass must
                // therefore use doubled braces to survive.
                string s = String.Format(Strings.ec(27888), TcpServer.useOleDb ? "`" : "");
                s += Strings.ec(28054);
                s = string.Format(s,
                    ItemId,
                    Sequence,
                    Label.Replace("'", "''"),
                    Timestamp.Value.ToString(Strings.ec(24999)));
                return s;
            }
        }

        public string PlainMessage
        {
            get
            {
                string s = String.Format(Strings.ec(28117), TcpServer.useOleDb ? "`" : "");
                // Shares its second pattern with HtmlMessage and differs only in the first.
                s += Strings.ec(28054);
                s = string.Format(s,
                    ItemId,
                    Sequence,
                    Label.Replace("'", "''"),
                    Timestamp.Value.ToString(Strings.ec(24999)));
                return s;
            }
        }

        public string TextMessage
        {
            get
            {
                // The first Format supplies the quote character as {0} and the numbers 2, 3, 0 and
                // 1 as {1} to {4}. Its output is then formatted with ItemId, Sequence, Label and
                // Timestamp as {0} to {3}.
                string s = String.Format(Strings.ec(28255), TcpServer.useOleDb ? "`" : "", 2, 3, 0, 1);
                s = string.Format(s,
                    ItemId,
                    Sequence,
                    Label.Replace("'", "''"),
                    Timestamp.Value.ToString(Strings.ec(24999)));
                return s;
            }
        }

        public string SummaryMessage
        {
            get
            {
                // Uses the same two-pass formatting as TextMessage. Timestamp.Value throws when
                // Timestamp is null, as in every message property.
                string s = String.Format(Strings.ec(28485), TcpServer.useOleDb ? "`" : "", 2, 3, 0, 1);
                s = string.Format(s,
                    ItemId,
                    Sequence,
                    Label.Replace("'", "''"),
                    Timestamp.Value.ToString(Strings.ec(24999)));
                return s;
            }
        }
    }
}
