// Stand-in for the DevExtreme.AspNet.Data library (not served here): the load options the app binds and sets.
using System.Collections;

namespace DevExtreme.AspNet.Data
{
    public class SortingInfo
    {
        public string Selector { get; set; }
        public bool Desc { get; set; }
    }

    public class DataSourceLoadOptionsBase
    {
        // [field, op, value], [[...], "and"|"or", [...]] or ["!", [...]]; nested arrays are JArray.
        public IList Filter { get; set; }
        public SortingInfo[] Sort { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
        public bool RequireTotalCount { get; set; }
        // Appended to the sort so pages are stable.
        public string[] PrimaryKey { get; set; }
        // Paging by key first gives the same page as Skip/Take on the key-sorted query, which is what the loader runs.
        public bool PaginateViaPrimaryKey { get; set; }
    }
}
