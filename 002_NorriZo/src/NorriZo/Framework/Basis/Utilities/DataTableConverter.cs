/*
 * Turns objects into a DataTable by reflection, using only public properties of type string. Each
 * such property becomes a column named after it, and each object becomes one row. Columns come
 * from the first item's runtime type, and addObject adds any new string columns that a later
 * item's type brings before it fills that item's row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NorriZo.Framework.Basis.Extensions;
namespace NorriZo.Framework.Basis.Utilities
{
	public static class DataTableConverter
	{
		public static DataTable convertObjectToDataTable<T>(List<T> objectsToConvert)
		{
			DataTable returnDataTable = null;

			// A null or empty list returns null rather than an empty table.
			if (objectsToConvert == null || objectsToConvert.Count == 0)
				return returnDataTable;

			returnDataTable = convertObjectStructure(objectsToConvert[0]);

			foreach (T o in objectsToConvert)
			{
				addObject(o, ref returnDataTable);
			}

			return returnDataTable;
		}

		public static DataTable convertObjectStructure<T>(T objectToConvert)
		{
            
			DataTable dt = new DataTable();
			Type oType = objectToConvert.GetType();
			PropertyInfo[] oProps = oType.GetProperties();

			checkReflectedProperties(oProps, ref dt);

			return dt;
		}

		public static void addObject<T>(T objectToConvert, ref DataTable table)
		{
			Type oType = objectToConvert.GetType();
			PropertyInfo[] oProps = oType.GetProperties();
			checkReflectedProperties(oProps, ref table);

			DataRow row = table.NewRow();

			foreach (PropertyInfo pi in oProps)
			{
				// Non-string properties get no column and are left out of the row.
				if (pi.PropertyType == typeof(string))
					row[pi.Name] = pi.GetValue(objectToConvert, null);
			}
			table.Rows.Add(row);
		}

		private static void checkReflectedProperties(PropertyInfo[] oProps, ref DataTable dt)
		{
			foreach (PropertyInfo pi in oProps)
			{
				if (!dt.Columns.Contains(pi.Name) && pi.PropertyType == typeof(string))
				{
					dt.Columns.Add(pi.Name);
				}
			}
		}
	}
}
