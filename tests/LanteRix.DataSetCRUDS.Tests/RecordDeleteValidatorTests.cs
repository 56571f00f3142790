using System.Data;
using LanteRix.DataSetCRUDS.Configuration;
using LanteRix.DataSetCRUDS.Helpers;
using Xunit;

namespace LanteRix.DataSetCRUDS.Tests
{
    public class RecordDeleteValidatorTests
    {
        [Fact]
        public void DeletedOrDetachedRowIsNoLongerSelected()
        {
            var table = new DataTable();
            table.Columns.Add("Article", typeof(string));
            var deleted = table.Rows.Add("A100");
            table.AcceptChanges();
            deleted.Delete();
            var fields = new DetailRecordFieldMap { PrimaryKeyField = "Article" };
            const string expected = "Запись больше не выбрана. Выберите её в списке и повторите удаление.";

            Assert.Equal(expected, RecordDeleteValidator.ValidateCatalogDelete("Data Source=none", deleted, fields));
            Assert.Equal(expected, RecordDeleteValidator.ValidateCatalogDelete("Data Source=none", table.NewRow(), fields));
        }
    }
}
