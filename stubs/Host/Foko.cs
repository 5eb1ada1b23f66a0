// Stand-in for the case-file host's claims-account automation objects (COM interop namespace
// Foko): an account is the file foko_LOCATION_NUMBER_SUB.csv in the stand-in data folder (see
// Host/HostData.cs), the same the native stand-in dvphanfoko001 reads: a header of FTC* column
// names, then one booking a line, separated by ';'.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Foko
{
    public class FokoTools
    {
        /// <summary>
        /// The account key XML for a matter text and sub account.
        /// </summary>
        public string FokoKeyToXML(string matterText, int subAccount)
        {
            int nr, location;
            if (!Akte.HostData.ParseMatter(matterText, out nr, out location))
            {
                throw new ArgumentException("No matter: " + matterText);
            }
            return string.Format("<foko><akte><l1_k0>{0}</l1_k0><nr>{1}</nr></akte><unterkonto>{2}</unterkonto></foko>", location, nr, subAccount);
        }
    }

    public class FokoDaten
    {
        private static readonly Dictionary<int, string[][]> open = new Dictionary<int, string[][]>();
        private static int lastHandle;

        /// <summary>
        /// Opens the account of the key XML and returns its handle, 0 when there is none. Out: the
        /// number of bookings, of claim entries (booking types 1 and 21), titles, measures and
        /// interest steps (the stand-in keeps none of these three) and the daily interest (none).
        /// </summary>
        public int GetFoko(string fokoXml, out int bookings, out int claims, out int titles, out int measures, out int steps, out double dailyInterest)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(fokoXml);
            string file = Akte.HostData.PathOf(string.Format("foko_{0}_{1}_{2}.csv", doc.SelectSingleNode("//akte/l1_k0").InnerText,
                doc.SelectSingleNode("//akte/nr").InnerText, doc.SelectSingleNode("//unterkonto").InnerText));
            bookings = claims = titles = measures = steps = 0;
            dailyInterest = 0.0;
            if (!File.Exists(file))
            {
                return 0;
            }
            string[][] table = File.ReadAllLines(file).Where(l => l.Trim().Length > 0).Select(l => l.Split(';')).ToArray();
            int type = Array.IndexOf(table[0], "FTCI_ARTBUCHUNG");
            bookings = table.Length - 1;
            claims = type < 0 ? 0 : table.Skip(1).Count(r => type < r.Length && (r[type] == "1" || r[type] == "21"));
            open[++lastHandle] = table;
            return lastHandle;
        }

        /// <summary>
        /// Table 1: the bookings, rows from 1, by column name. Table 3: the account's state, row
        /// 0: a column's value in the last booking, without a column the number of bookings.
        /// Returns 1 with a value, 0 with an empty one.
        /// </summary>
        public int GetFokoData(int handle, int table, int row, string column, out string value)
        {
            string[][] rows;
            value = "";
            if (!open.TryGetValue(handle, out rows))
            {
                return 0;
            }
            if (table == 3 && row == 0)
            {
                if (column == null)
                {
                    value = (rows.Length - 1).ToString();
                    return 1;
                }
                row = rows.Length - 1;
            }
            else if (table != 1)
            {
                return 0;
            }
            int c = Array.IndexOf(rows[0], column);
            if (c < 0 || row < 1 || row >= rows.Length || c >= rows[row].Length)
            {
                return 0;
            }
            value = rows[row][c];
            return 1;
        }
    }
}
