/*
 * Static helpers that test whether a DataRow is still readable and fetch a column as text.
 */
using System.Data;

namespace LanteRix.DataSetCRUDS.Helpers
{
    public static class DataRowFormHelper
    {
        public static bool IsUsableDataRow(DataRow row)
        {
            // Deleted and detached rows count as unusable, as does a null row.
            return row != null && row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached;
        }

        public static string GetString(DataRow row, string columnName)
        {
            // A null name, unknown column or DBNull value yields null.
            if (columnName == null || !row.Table.Columns.Contains(columnName) || row.IsNull(columnName))
            {
                return null;
            }

            return row[columnName].ToString();
        }
    }
}
