/*
 * Trims the value of each three-element filter item, so ["name","contains"," abc "] becomes
 * ["name","contains","abc"]. That value is stored in its string form.
 */
using Newtonsoft.Json.Linq;

namespace Caldato.Client.Cartable.App.Infrastructure.DevExtreme;

public static class DataSourceLoadOptionsExtensions
{
    public static void TrimFilter(this DataSourceLoadOptions loadOptions)
    {
        if (loadOptions.Filter == null)
            return;

        foreach (var item in loadOptions.Filter)
        {
            if (item is JArray jArray && jArray.Count == 3)
                jArray[2] = jArray[2].ToString().Trim();
        }
    }
}
