// Stand-in for the DevExtreme.AspNet.Data library (not served here): the load result grids read.
using System.Collections;

namespace DevExtreme.AspNet.Data.ResponseModel
{
    public class LoadResult
    {
        public IEnumerable data { get; set; }
        public int totalCount { get; set; } = -1;
        public int groupCount { get; set; } = -1;
        public object[] summary { get; set; }
    }
}
