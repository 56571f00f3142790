/*
 * Integration tests that start an external Python process, read the port it prints, and seed two
 * catalogs there through SqlClient. Shop gets the full schema from Database/Schema.sql plus sample
 * rows, and Legacy gets a flat PickupPoint table. The tests check PickupPointLookup and
 * RecordDeleteValidator against those catalogs. xUnit builds a new instance for each test, so each
 * test starts its own process, and Dispose kills that process.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LanteRix.DataSetCRUDS.Configuration;
using LanteRix.DataSetCRUDS.Helpers;
using Xunit;

namespace LanteRix.DataSetCRUDS.Tests
{
    public class JobTests : IDisposable
    {
        /// <summary>
        /// The constructor reads the first line of this redirected output as the port.
        /// </summary>
        private readonly Process standIn = Process.Start(new ProcessStartInfo("python3", "../../../../../stubs/sqlserver_standin.py") { RedirectStandardOutput = true });
        private readonly string shop;
        private readonly string legacy;

        public JobTests()
        {
            var port = standIn.StandardOutput.ReadLine();
            // Pickup points are inserted as 2 then 1, so the first test shows that loading sorts
            // by id rather than by insert order.
            shop = Create(port, "Shop", File.ReadAllText("Database/Schema.sql") + @"
INSERT INTO dbo.City VALUES (1, N'Тула'), (2, N'Орёл');
INSERT INTO dbo.PickupPoint VALUES (2, N'302000', 2, N'Мира', N'2'), (1, N'300000', 1, N'Мира', N'1');
INSERT INTO dbo.[Order] VALUES (7, 2);
INSERT INTO dbo.OrderItem VALUES (7, N'A1');");
            // Legacy stores the city name directly on PickupPoint and has no City table. The
            // loader must read this layout too.
            legacy = Create(port, "Legacy", @"CREATE TABLE dbo.PickupPoint (PickupPointId INT, PostalCode NVARCHAR(9), City NVARCHAR(9), Street NVARCHAR(9), House NVARCHAR(9));
INSERT INTO dbo.PickupPoint VALUES (3, N'300001', N'Тула', N'Мира', N'3');");
        }

        [Fact]
        public void LoadsPickupPointsInIdOrderElseFromOlderSchema()
        {
            Assert.Equal(new[] { "1: 300000, г. Тула, ул. Мира, д. 1", "2: 302000, г. Орёл, ул. Мира, д. 2" }, Addresses(shop));
            Assert.Equal(new[] { "3: 300001, г. Тула, ул. Мира, д. 3" }, Addresses(legacy));
        }

        [Fact]
        public void FindsPickupPointOfExistingOrderOnly()
        {
            // Order 7 is seeded with pickup point 2. No order 8 exists, so that lookup must fail.
            Assert.True(PickupPointLookup.TryGetPickupPointId(shop, 7, out var id));
            Assert.Equal(2, id);
            Assert.False(PickupPointLookup.TryGetPickupPointId(shop, 8, out _));
        }

        [Fact]
        public void RefusesArticleInOrderOrRowNoLongerSelected()
        {
            var catalog = new DataTable();
            catalog.Columns.Add("Article");
            string Validate(DataRow row) => RecordDeleteValidator.ValidateCatalogDelete(shop, row, new DetailRecordFieldMap { PrimaryKeyField = "Article" });
            // A1 appears in OrderItem, so the delete is refused. B2 is in no order and gives null.
            Assert.Equal("Товар присутствует в заказах. Удаление невозможно.", Validate(catalog.Rows.Add("A1")));
            Assert.Null(Validate(catalog.Rows.Add("B2")));
            // A NewRow is detached, so it counts as no longer selected.
            Assert.Equal("Запись больше не выбрана. Выберите её в списке и повторите удаление.", Validate(catalog.NewRow()));
        }

        public void Dispose()
        {
            standIn.Kill();
        }

        private static string[] Addresses(string connectionString)
        {
            // Joins columns 0 and 1 as "id: address", which relies on the column order of the
            // loaded table.
            return PickupPointLookup.LoadPickupPointsTable(connectionString).Rows.Cast<DataRow>().Select(r => r[0] + ": " + r[1]).ToArray();
        }

        private static string Create(string port, string database, string sql)
        {
            var connectionString = "Data Source=127.0.0.1," + port + ";Initial Catalog=" + database + ";User ID=t;Password=t";
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                new SqlCommand(sql, conn).ExecuteNonQuery();
            }

            return connectionString;
        }
    }
}
