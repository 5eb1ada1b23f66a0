/*
 * Holds a parsed CSV table in memory as a list of header names plus a list of records, each record
 * being a list of field strings. The public Populate overloads differ only in their source (file
 * path, stream or string content) and their options. Each one builds a CsvReader, hands it to the
 * private Populate, and disposes it afterwards. The private Populate clears both lists before
 * reading, so every call replaces the earlier content. The indexers read or write a field by
 * record position and by field position or header name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NorriZo.Framework.Basis.Utilities.CsvHelper
{
	[Serializable]
	public sealed class CsvFile
	{
		/// <summary>
		/// Column names, filled from the first record when a header row is expected, otherwise
		/// generated as ColName0, ColName1 and so on. Header position i lines up with field
		/// position i in each record.
		/// </summary>
		public readonly List<string> Headers = new List<string>();
		public readonly CsvRecords Records = new CsvRecords();

		public CsvFile()
		{ }

		public int HeaderCount
		{
			get { return Headers.Count; }
		}

		public int RecordCount
		{
			get { return Records.Count; }
		}

		public CsvRecord this[int recordIndex]
		{
			get
			{
				if (recordIndex > Records.Count - 1)
					throw new IndexOutOfRangeException(String.Format("Zero-based RecordIndex [{0}] exceeds RecordCount.", recordIndex));

				return Records[recordIndex];
			}
		}

		/// <summary>
		/// A record may hold fewer fields than there are headers, so the field index is checked
		/// against that record's own Fields count.
		/// </summary>
		public string this[int recordIndex, int fieldIndex]
		{
			get
			{
				if (recordIndex > Records.Count - 1)
					throw new IndexOutOfRangeException(String.Format("Zero-based RecordIndex [{0}] exceeds RecordCount.", recordIndex));

				CsvRecord record = Records[recordIndex];

				if (fieldIndex > record.Fields.Count - 1)
					throw new IndexOutOfRangeException(String.Format("Zero-based FieldIndex [{0}] exceeds FieldCount for RecordIndex [{1}].", fieldIndex, recordIndex));

				return record.Fields[fieldIndex];
			}
			set
			{
				if (recordIndex > Records.Count - 1)
					throw new IndexOutOfRangeException(String.Format("Zero-based RecordIndex [{0}] exceeds RecordCount.", recordIndex));

				CsvRecord record = Records[recordIndex];

				if (fieldIndex > record.Fields.Count - 1)
					throw new IndexOutOfRangeException(String.Format("Zero-based FieldIndex [{0}] exceeds FieldCount.", fieldIndex));

				record.Fields[fieldIndex] = value;
			}
		}

		/// <summary>
		/// The name is matched against Headers with the default String.Compare, which is
		/// case-sensitive, and the first match's position is used as the field index. Example: with
		/// Headers [Id, Name], "Name" gives index 1 and "name" throws. An unknown name throws
		/// ArgumentException before the record's field count is checked.
		/// </summary>
		public string this[int recordIndex, string fieldName]
		{
			get
			{
				if (recordIndex > Records.Count - 1)
					throw new IndexOutOfRangeException(String.Format("Zero-based RecordIndex [{0}] exceeds RecordCount.", recordIndex));

				CsvRecord record = Records[recordIndex];

				//Find the field index
				int fieldIndex = -1;
				for (int i = 0; i < Headers.Count; i++)
				{
					if (String.Compare(Headers[i], fieldName) == 0)
					{
						fieldIndex = i;
						break;
					}
				}

				if (fieldIndex == -1)
					throw new ArgumentException(String.Format("FieldName [{0}] not found.", fieldName));

				if (fieldIndex > record.Fields.Count - 1)
					throw new IndexOutOfRangeException(String.Format("Zero-based FieldIndex [{0}] exceeds FieldCount for RecordIndex [{1}].", fieldIndex, recordIndex));

				return record.Fields[fieldIndex];
			}
			// Uses the same lookup as the getter and only overwrites an existing field; it never
			// appends one.
			set
			{
				if (recordIndex > Records.Count - 1)
					throw new IndexOutOfRangeException(String.Format("Zero-based RecordIndex [{0}] exceeds RecordCount.", recordIndex));

				CsvRecord record = Records[recordIndex];

				//Find the field index
				int fieldIndex = -1;
				for (int i = 0; i < Headers.Count; i++)
				{
					if (String.Compare(Headers[i], fieldName) == 0)
					{
						fieldIndex = i;
						break;
					}
				}

				if (fieldIndex == -1)
					throw new ArgumentException(String.Format("FieldName [{0}] not found.", fieldName));

				if (fieldIndex > record.Fields.Count - 1)
					throw new IndexOutOfRangeException(String.Format("Zero-based FieldIndex [{0}] exceeds FieldCount for RecordIndex [{1}].", fieldIndex, recordIndex));

				record.Fields[fieldIndex] = value;
			}
		}

		public void Populate(string filePath, bool hasHeaderRow)
		{
			Populate(filePath, null, hasHeaderRow, false);
		}

		public void Populate(string filePath, bool hasHeaderRow, bool trimColumns)
		{
			Populate(filePath, null, hasHeaderRow, trimColumns);
		}

		/// <summary>
		/// The shorter overloads pass a null encoding straight through, so CsvReader decides what
		/// null means.
		/// </summary>
		public void Populate(string filePath, Encoding encoding, bool hasHeaderRow, bool trimColumns)
		{
			using (CsvReader csvReader = new CsvReader(filePath, encoding) { HasHeaderRow = hasHeaderRow, TrimColumns = trimColumns })
			{
				Populate(csvReader);
			}
		}

		public void Populate(Stream stream, bool hasHeaderRow)
		{
			Populate(stream, null, hasHeaderRow, false);
		}

		public void Populate(Stream stream, bool hasHeaderRow, bool trimColumns)
		{
			Populate(stream, null, hasHeaderRow, trimColumns);
		}

		public void Populate(Stream stream, Encoding encoding, bool hasHeaderRow, bool trimColumns)
		{
			using (CsvReader csvReader = new CsvReader(stream, encoding) { HasHeaderRow = hasHeaderRow, TrimColumns = trimColumns })
			{
				Populate(csvReader);
			}
		}

		public void Populate(bool hasHeaderRow, string csvContent)
		{
			Populate(hasHeaderRow, csvContent, null, false);
		}

		public void Populate(bool hasHeaderRow, string csvContent, bool trimColumns)
		{
			Populate(hasHeaderRow, csvContent, null, trimColumns);
		}

		public void Populate(bool hasHeaderRow, string csvContent, Encoding encoding, bool trimColumns)
		{
			using (CsvReader csvReader = new CsvReader(encoding, csvContent) { HasHeaderRow = hasHeaderRow, TrimColumns = trimColumns })
			{
				Populate(csvReader);
			}
		}

		/// <summary>
		/// Reads every record in turn. With HasHeaderRow set, the first record fills Headers and is
		/// not added to Records. The flag makes sure headers are set exactly once, from the first
		/// record only.
		/// </summary>
		private void Populate(CsvReader csvReader)
		{
			Headers.Clear();
			Records.Clear();

			bool headersSetFlag = false;

			while (csvReader.ReadNextRecord())
			{
				if (csvReader.HasHeaderRow && !headersSetFlag)
				{
					csvReader.Fields.ForEach(h => Headers.Add(h));
					headersSetFlag = true;
				}
				else
				{
					if (!csvReader.HasHeaderRow && !headersSetFlag)
					{
						headersSetFlag = true;

						//If no headers were supplied then create default header names
						for (int i = 0; csvReader.FieldCount != null && i < csvReader.FieldCount.Value; i++)
						{
							Headers.Add("ColName" + i);
						}
					}

					CsvRecord record = new CsvRecord();
					
					csvReader.Fields.ForEach(f => record.Fields.Add(f));

					Records.Add(record);
				}
			}
		}
	}
}
