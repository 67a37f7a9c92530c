// Stand-in for the DevExtreme.AspNet.Data library (not served here): reads load options from query or form values.
using System.Collections;
using Newtonsoft.Json;

namespace DevExtreme.AspNet.Data.Helpers
{
    public static class DataSourceLoadOptionsParser
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        // Malformed values throw (JsonException, FormatException).
        public static void Parse(DataSourceLoadOptionsBase loadOptions, Func<string, string> valueSource)
        {
            // Only these five keys are read here; the library's parser also reads keys such as
            // group, select, totalSummary and groupSummary, which this stub never sets.
            var value = valueSource("requireTotalCount");
            if (!string.IsNullOrEmpty(value))
                loadOptions.RequireTotalCount = bool.Parse(value);
            value = valueSource("skip");
            if (!string.IsNullOrEmpty(value))
                loadOptions.Skip = int.Parse(value);
            value = valueSource("take");
            if (!string.IsNullOrEmpty(value))
                loadOptions.Take = int.Parse(value);
            value = valueSource("sort");
            if (!string.IsNullOrEmpty(value))
                loadOptions.Sort = JsonConvert.DeserializeObject<SortingInfo[]>(value, Settings);
            value = valueSource("filter");
            if (!string.IsNullOrEmpty(value))
                loadOptions.Filter = JsonConvert.DeserializeObject<IList>(value, Settings) ?? throw new FormatException("filter must be an array");
        }
    }
}
