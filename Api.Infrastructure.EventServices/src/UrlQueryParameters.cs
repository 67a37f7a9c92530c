/*
 * Holds the paging input for event listings.
 */
namespace Api.Infrastructure.EventServices
{
    public class UrlQueryParameters
    {
        const int maxPageSize = 100;
        [System.ComponentModel.DataAnnotations.Range(1, int.MaxValue)]
        public int PageNumber { get; set; } = 1;
        
        [System.ComponentModel.DataAnnotations.Range(0, maxPageSize)]
        public int PageSize
        {
            get
            {
                return _pageSize;
            }
            set
            {
                // Values above 100 are capped without error, so 500 becomes 100; only validation
                // against the Range attribute rejects values below 0.
                _pageSize = (value > maxPageSize) ? maxPageSize : value;
            }
        }
        public bool IncludeCount { get; set; }

        private int _pageSize = 20;
    }

}
