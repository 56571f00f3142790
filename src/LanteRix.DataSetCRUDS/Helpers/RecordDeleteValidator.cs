/*
 * Decides whether a catalog record may be deleted by checking whether its article appears in any
 * order line. ValidateCatalogDelete reads the article from the row through the field map and asks
 * IsCatalogItemInOrders, which counts matching OrderItem rows. It returns a message to block the
 * delete, or null to allow it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using LanteRix.DataSetCRUDS.Configuration;

namespace LanteRix.DataSetCRUDS.Helpers
{
    public static class RecordDeleteValidator
    {
        private const string CatalogInOrdersSql = @"
SELECT COUNT(1)
FROM dbo.OrderItem
WHERE Article = @Article;";

        /// <returns>Сообщение об ошибке или <c>null</c>, если удаление разрешено.</returns>
        public static string ValidateCatalogDelete(string connectionString, DataRow row, DetailRecordFieldMap fields)
        {
            // Missing inputs, or a blank article further down, allow the delete without querying
            // the database.
            if (row == null || string.IsNullOrWhiteSpace(connectionString) || fields == null)
            {
                return null;
            }

            if (!DataRowFormHelper.IsUsableDataRow(row))
            {
                return "Запись больше не выбрана. Выберите её в списке и повторите удаление.";
            }


            var article = DataRowFormHelper.GetString(row, fields.PrimaryKeyField);
            if (string.IsNullOrWhiteSpace(article))
            {
                return null;
            }

            if (!IsCatalogItemInOrders(connectionString, article))
            {
                return null;
            }

            return "Товар присутствует в заказах. Удаление невозможно.";
        }


        internal static bool IsCatalogItemInOrders(string connectionString, string article)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(CatalogInOrdersSql, conn))
            {
                cmd.Parameters.AddWithValue("@Article", article);
                conn.Open();
                // Any count above zero blocks the delete, and database errors are not caught here,
                // so they reach the caller of ValidateCatalogDelete.
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

    }
}
