using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NorriZo.Framework.Basis.Utilities.CsvHelper
{
    /// <summary>
    /// Reads comma separated records one at a time. A field in double quotes may hold commas,
    /// line breaks and doubled quotes ("") and is read as one field. Without an encoding, UTF-8
    /// is used.
    /// </summary>
    public sealed class CsvReader : IDisposable
    {
        private readonly TextReader reader;

        public CsvReader(string filePath, Encoding encoding)
        {
            reader = new StreamReader(filePath, encoding ?? Encoding.UTF8);
        }

        public CsvReader(Stream stream, Encoding encoding)
        {
            reader = new StreamReader(stream, encoding ?? Encoding.UTF8);
        }

        public CsvReader(Encoding encoding, string csvContent)
        {
            reader = new StringReader(csvContent);
        }

        public bool HasHeaderRow { get; set; }

        public bool TrimColumns { get; set; }

        /// <summary>
        /// The fields of the record read last.
        /// </summary>
        public List<string> Fields { get; private set; }

        /// <summary>
        /// The number of fields of the first record; null before anything is read.
        /// </summary>
        public int? FieldCount { get; private set; }

        /// <summary>
        /// Reads the next record into Fields, skipping blank lines; false at the end of the input.
        /// </summary>
        public bool ReadNextRecord()
        {
            while (reader.Peek() == '\r' || reader.Peek() == '\n')
                reader.Read();
            if (reader.Peek() < 0)
                return false;

            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            int c;
            while ((c = reader.Read()) >= 0)
            {
                char ch = (char)c;
                if (quoted)
                {
                    if (ch != '"')
                        field.Append(ch);
                    else if (reader.Peek() == '"')
                        field.Append((char)reader.Read());
                    else
                        quoted = false;
                }
                else if (ch == '"')
                    quoted = true;
                else if (ch == ',')
                    AddField(fields, field);
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && reader.Peek() == '\n')
                        reader.Read();
                    break;
                }
                else
                    field.Append(ch);
            }
            AddField(fields, field);

            Fields = fields;
            if (FieldCount == null)
                FieldCount = fields.Count;
            return true;
        }

        private void AddField(List<string> fields, StringBuilder field)
        {
            fields.Add(TrimColumns ? field.ToString().Trim() : field.ToString());
            field.Clear();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }

    /// <summary>
    /// One record of a CSV file.
    /// </summary>
    [Serializable]
    public sealed class CsvRecord
    {
        public List<string> Fields { get; private set; } = new List<string>();
    }
}
