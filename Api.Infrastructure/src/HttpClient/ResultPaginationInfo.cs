/*
 * Paging metadata in which derived values are computed from the stored counts.
 */
namespace Api.Infrastructure.HttpClient;

public class ResultPaginationInfo
{
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
    public int? TotalRecords { get; set; }
    /// <summary>
    /// Rounds up, so 45 records at page size 10 give 5 pages.
    /// </summary>
    public int? TotalPages => TotalRecords == null ? null : (int)Math.Ceiling(((double)TotalRecords.Value / PageSize));
    public bool HasPrevious => PageNumber > 1;
    /// <summary>
    /// When TotalRecords is null, the comparison with null is false, so HasNext is false.
    /// </summary>
    public bool HasNext => PageNumber < TotalPages;
}
