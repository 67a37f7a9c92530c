// Stand-in for the DevExpress reporting library (not served here): an object data source holding the report's data object.
namespace DevExpress.DataAccess.ObjectBinding
{
    public class ObjectDataSource
    {
        public string Name { get; set; }
        public object DataSource { get; set; }
    }
}
