/*
 * Holds one statement row of an account. Every field except Id is nullable, so any column may come
 * back empty. The amount and balance fields are whole numbers stored as long.
 */
using System;

namespace Caldato.Client.Cartable.App.App.Services.Main.Entities;

public class VwAccStatement
{
    public long Id { get; set; }

    public DateTime? VoucherDate { get; set; }

    public string VoucherDescription { get; set; }

    public long? TransactionAmount { get; set; }

    public long? CreditAmount { get; set; }

    public long? DebitAmount { get; set; }

    public int? TurnoverType { get; set; }

    public long? Balance { get; set; }

    public string VoucherBranchCode { get; set; }

    public string VoucherBranchName { get; set; }

    public string ReferenceNumber { get; set; }

    public string Iban { get; set; }

    public string ArticleDescription { get; set; }

    public long? VoucherDateUnixts { get; set; }

    public string VoucherId { get; set; }
}
