using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Data.ResponseModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Caldato.Client.Cartable.App.App.Services.Main.Entities;
using Caldato.Client.Cartable.App.App.Services.Reports;
using ILogger = Serilog.ILogger;

namespace Caldato.Client.Cartable.App.Infrastructure.DevExtreme;

public static class DataLoaderHelper
{
    /// <summary>
    /// Loads one page of transactions with the grid's filter, sort and paging, then fills the
    /// client id, client name and Persian date the list projections leave empty, from the same view
    /// rows, in one query for the page.
    /// </summary>
    public static async Task<LoadResult> FetchAndPopulateTransactionList(TransactionManagementDbContext dbContext,
        IQueryable<TransactionDto> query, string orderId, string clientId, DataSourceLoadOptions loadOptions,
        IMemoryCache memoryCache, ILogger logger)
    {
        var result = await DataSourceLoader.LoadAsync(query, loadOptions);
        // Grouped loads and loads with a select list carry no TransactionDto rows to fill.
        if (result.data is not IEnumerable<TransactionDto> data)
        {
            return result;
        }

        var rows = data.ToList();
        var ids = rows.Select(x => x.Id).ToList();
        var details = await dbContext.VwTransactions
            .Where(x => ids.Contains(x.Id))
            .Select(x => new { x.Id, x.ClientId, x.ClientName, x.PersianDate })
            .ToListAsync();
        foreach (var row in rows)
        {
            var detail = details.FirstOrDefault(x => x.Id == row.Id);
            row.ClientId = detail?.ClientId ?? clientId;
            row.ClientName = detail?.ClientName;
            row.PersianDate = detail?.PersianDate;
        }

        logger.Debug("{Count} transactions loaded for client {ClientId}, order {OrderId}", rows.Count, clientId, orderId);
        result.data = rows;
        return result;
    }
}
