using System;
using System.Data;

namespace LanteRix.DataSetCRUDS.Helpers
{
    public static class DataRowFormHelper
    {
        public static bool IsUsableDataRow(DataRow row)
        {
            return row != null && row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached;
        }

        public static string GetString(DataRow row, string columnName)
        {
            if (row == null || string.IsNullOrEmpty(columnName) || !row.Table.Columns.Contains(columnName))
            {
                return null;
            }

            var value = row[columnName];
            return value == DBNull.Value ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
