/*
 * Plain data holder for one account statement line: voucher details, amount, balance, turnover
 * type and IBAN.
 */
namespace Caldato.Client.Cartable.App.App.Services.Main.Entities;

public class StatementTurnover
{
    /// <summary>
    /// The Id here is a long, while the other entities use string ids.
    /// </summary>
    public long Id { get; set; }

    public string VoucherDate { get; set; }

    public string VoucherDescription { get; set; }

    public long? Amount { get; set; }

    public int? TurnoverType { get; set; }

    public long? Balance { get; set; }

    public string VoucherBranchCode { get; set; }

    public string VoucherBranchName { get; set; }

    public string ReferenceNumber { get; set; }

    public string Iban { get; set; }

    public string ArticleDescription { get; set; }

    /// <summary>
    /// Kept alongside the string VoucherDate and nullable on its own.
    /// </summary>
    public long? VoucherDateUnixts { get; set; }

    public string VoucherId { get; set; }
}
