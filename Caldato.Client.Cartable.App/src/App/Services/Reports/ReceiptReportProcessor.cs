/*
 * Builds a PDF receipt for one transaction and returns it as an in-memory stream. It loads the
 * transaction row and a bank list from JSON, maps the status code to a caption, colour and footer,
 * and fills a flat DTO of preformatted strings. The DTO is bound to a DevExpress report. A font
 * file is then registered and applied to every control before the report is exported.
 */
using DevExpress.Drawing;
using DevExpress.XtraReports.UI;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Persian.Plus.DateTime;
using Caldato.Client.Cartable.App.App.Services.Main.Entities;
using System.IO;

namespace Caldato.Client.Cartable.App.App.Services.Reports
{
    public class ReceiptReportProcessor
    {
        private readonly TransactionManagementDbContext _dbContext;

        public ReceiptReportProcessor(TransactionManagementDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Returns the stream positioned at its start. The caller owns the stream and must dispose
        /// it.
        /// </summary>
        public async Task<MemoryStream> GetReportForTransaction(string transactionId)
        {
            // First throws InvalidOperationException when no row has this id, so an unknown id
            // fails here before any file is read.
            var tr = _dbContext.VwTransactions.First(x => x.Id == transactionId);
            // This relative path resolves against the process working directory, while the font
            // path below is built from AppContext.BaseDirectory.
            var fileContent = await System.IO.File.ReadAllTextAsync("App/Services/Reports/banks.json");
            IEnumerable<BankDto> bankData = JsonConvert.DeserializeObject<IEnumerable<BankDto>>(fileContent);
            string statusCaption = String.Empty;
            string footerCaption = String.Empty;
            string statusColor = String.Empty;
            // The cast accepts any integer, so a code that is not a named member simply matches
            // none of the branches below.
            var eventType = (EventType)tr.StatusCode;
            // Status codes outside every branch leave the caption, colour and footer as empty
            // strings. The footer text is set only for the two success states.
            if(eventType is EventType.TRANSACTION_TRANSFERRED or EventType.TRANSACTION_SETTLED)
            {
                footerCaption = "مشتري گرامي، اين رسيد صرفا جهت تأئيد موفق بودن پرداخت وجه مي\u200Cباشد.";
                statusCaption = "تراکنش موفق";
                statusColor = "#009edc";
            }
            else if (eventType is EventType.TRANSACTION_REVERSED)
            {
                statusCaption = "تراکنش اصلاحی";
                statusColor = "#ba55d3";
            }
            else if (eventType is EventType.TRANSACTION_ACTIVATED or EventType.TRANSACTION_CREATED or EventType.TRANSACTION_SUSPENDED)
            {
                statusColor = "#9edc00";
                statusCaption = "تراکنش در انتظار پردازش";
            }
            else if (eventType is EventType.TRANSACTION_FAILED or EventType.TRANSACTION_SETTLEMENT_FAILED or EventType.TRANSACTION_REJECTED or EventType.TRANSACTION_FAILED_TO_QUEUED or EventType.TRANSACTION_REVERSE_FAILED)
            {
                statusColor = "#FFA500";
                statusCaption = "تراکنش ناموفق";
            }
            else if (eventType is EventType.ORDER_DELETED)
            {
                statusColor = "#ff0000";
                statusCaption = "تراکنش لغو شده";
            }

            // TargetBank uses a fixed name for IBANs that BluAccountHelpers recognises. Otherwise
            // it compares characters 5 and 6 of the IBAN with BankDto.Code and falls back to "-".
            // The amount is formatted with "N0" using the current culture, so 1500000 becomes
            // "1,500,000" where the culture groups digits with commas. The time is formatted in
            // the Persian calendar, or shown as "-" when Timestamp is null.
            var data = new RecieptDto()
            {
                Description = tr.Description,
                Payer = tr.ClientName ,
                TargetBank = BluAccountHelpers.IsBluIban(tr.DestinationIban) ?
                "بلوبانک سامان" :
                bankData.FirstOrDefault(b => b.Code == tr.DestinationIban.Substring(5, 2))?.Name ?? "-",
                Reciever = tr.DestinationAccountOwner,
                Rrn = tr.ReferenceNumber,
                PaymentIdentifier = tr.PaymentNumber,
                TargetAccount = tr.DestinationIban,
                TrackingNumber = tr.TrackingId,
                TransactionAmount = tr.Amount.ToString("N0") + " ريال",
                TransactionStatus = statusCaption,
                TransactionStatusBackgroundColorCode = statusColor,
                FooterCaption = footerCaption,
                TransactionTime = tr.Timestamp.HasValue ? new PersianDateTime(tr.Timestamp.Value).ToString("yyyy/MM/dd HH:mm:ss", null) : "-",
            };

            // The object data source wraps a single DTO, so the report renders one receipt.
            var report = new RecieptReport()
            {
                DataSource = new DevExpress.DataAccess.ObjectBinding.ObjectDataSource
                {
                    Name = "objectDataSource1",
                    DataSource = data
                }
            };
            MemoryStream ms = new MemoryStream();
            var fullPath = Path.Combine(AppContext.BaseDirectory, "App/Services/Reports/Fonts/", "IRANSans.ttf");
            // The font bytes must be registered before the DXFont below is used to render the
            // report. This registration runs on every call.
            DXFontRepository.Instance.AddFont(await System.IO.File.ReadAllBytesAsync(fullPath));
            var font = new DXFont("IRANSans", 11);
            report.Font = font;
            // Setting the font on each control overrides any per-control font defined in the
            // report layout.
            foreach (XRControl c in report.AllControls<XRControl>())
            {
                c.Font = font;
            }
            await report.ExportToPdfAsync(ms);
            // Export leaves the position at the end of the stream, so it is rewound for the caller
            // to read from the start.
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }
    }

    /// <summary>
    /// Every field is a display-ready string, so all formatting happens in GetReportForTransaction
    /// and none in the report.
    /// </summary>
    public class RecieptDto
    {
        public string TransactionTime { get; set; }
        public string Payer { get; set; }
        public string Rrn { get; set; }
        public string PaymentIdentifier { get; set; }
        public string Description { get; set; }
        public string TargetAccount { get; set; }
        public string TargetBank { get; set; }
        public string Reciever { get; set; }
        public string TransactionAmount { get; set; }
        public string TransactionStatus { get; set; }
        public string TrackingNumber { get; set; }
        public string FooterCaption { get; set; }
        public string TransactionStatusBackgroundColorCode { get; set; }
    }
}
