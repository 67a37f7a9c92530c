/*
 * Wraps a batch of SingleTransactionRequest items; the constructor stores the given sequence
 * reference without copying it.
 */
using System.Collections.Generic;

namespace Caldato.Client.Cartable.App.App.Models;

public class CreateBulkTransactionRequest
{
    public CreateBulkTransactionRequest(IEnumerable<SingleTransactionRequest> transactions)
    {
        Transactions = transactions;
    }

    public IEnumerable<SingleTransactionRequest> Transactions { get; set; }
}
