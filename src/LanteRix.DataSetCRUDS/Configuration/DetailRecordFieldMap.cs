/*
 * Carries the name of the key column a detail record uses.
 */
namespace LanteRix.DataSetCRUDS.Configuration
{
    public class DetailRecordFieldMap
    {
        public string PrimaryKeyField { get; set; }
    }
}
