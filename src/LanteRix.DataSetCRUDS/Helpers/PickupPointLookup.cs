/*
 * Builds a two-column DataTable of pickup point ids and display addresses, and reads the pickup
 * point stored on an order. LoadPickupPointsTable first runs a query that joins a city table. If
 * that query throws or yields no usable rows, it falls back to reading a city column from the
 * pickup point table itself, and both queries fill the table through TryFill. Failures end in an
 * empty table or a false result, not an exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace LanteRix.DataSetCRUDS.Helpers
{
    public static class PickupPointLookup
    {
        public static DataTable LoadPickupPointsTable(string connectionString)
        {
            var table = new DataTable();
            table.Columns.Add("PickupPointId", typeof(int));
            table.Columns.Add("Address", typeof(string));
            // The columns are added before this check, so an empty connection string still returns
            // a table with the expected schema.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return table;
            }

            try
            {
                if (TryFill(
                    table,
                    connectionString,
                    @"
SELECT pp.PickupPointId,
       RTRIM(pp.PostalCode + N', г. ' + ct.CityName + N', ул. ' + pp.Street + N', д. ' + pp.House) AS Address
FROM dbo.PickupPoint pp
INNER JOIN dbo.City ct ON pp.CityId = ct.CityId
ORDER BY pp.PickupPointId;"))
                {
                    return table;
                }
            }
            catch
            {
                // A failure part way through reading may leave rows behind, and clearing them
                // keeps the fallback from mixing results.
                table.Rows.Clear();
            }

            try
            {
                // Reached only with an empty table, whether the first query threw or returned
                // nothing usable, so no rows are duplicated.
                TryFill(
                    table,
                    connectionString,
                    @"
SELECT PickupPointId,
       RTRIM(PostalCode + N', г. ' + City + N', ул. ' + Street + N', д. ' + House) AS Address
FROM dbo.PickupPoint
ORDER BY PickupPointId;");
            }
            catch
            {
                table.Rows.Clear();
            }

            return table;
        }

        internal static bool TryGetPickupPointId(string connectionString, int orderId, out int pickupPointId)
        {
            pickupPointId = 0;
            if (orderId <= 0 || string.IsNullOrWhiteSpace(connectionString))
            {
                return false;
            }

            try
            {
                using (var conn = new SqlConnection(connectionString))
                using (var cmd = new SqlCommand("SELECT PickupPointId FROM dbo.[Order] WHERE OrderId = @OrderId;", conn))
                {
                    cmd.Parameters.AddWithValue("@OrderId", orderId);
                    conn.Open();
                    var val = cmd.ExecuteScalar();
                    // Null means no order has this id, and DBNull means the order has no pickup
                    // point.
                    if (val == null || val == DBNull.Value)
                    {
                        return false;
                    }

                    pickupPointId = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
                    // A stored value of 0 or below returns false, but the out value keeps that
                    // value.
                    return pickupPointId > 0;
                }
            }
            catch
            {
                return false;
            }
        }

        private static bool TryFill(DataTable table, string connectionString, string sql)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        var id = r.GetInt32(0);
                        var addressRaw = r.IsDBNull(1) ? string.Empty : r.GetString(1);
                        // Rows like these are skipped, so a query returning only such rows counts
                        // as empty.
                        if (id <= 0 || string.IsNullOrWhiteSpace(addressRaw))
                        {
                            continue;
                        }

                        table.Rows.Add(id, addressRaw.Trim());
                    }
                }
            }

            // True means at least one usable row is in the table.
            return table.Rows.Count > 0;
        }
    }
}
