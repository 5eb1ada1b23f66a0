/*
 * A serializable list of CsvRecord rows that adds no members.
 */
using System;
using System.Collections.Generic;

namespace NorriZo.Framework.Basis.Utilities.CsvHelper
{
	[Serializable]
	public sealed class CsvRecords : List<CsvRecord>
	{
		public CsvRecords()
		{ }
	}
}
