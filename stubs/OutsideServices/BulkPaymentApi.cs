// Stand-in for the bulk payment API: orders and their transactions, kept in the transaction-management tables; answers in the AutoWrapper envelope.
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;

namespace OutsideServices;

public static class BulkPaymentApi
{
    private const string Db = "TransactionManagement";

    // Order and transaction status ids as the program's views read them.
    private const int Created = 0, Bulked = 2, Confirmed = 10, Deleted = 100;
    private const int Received = 30, ReadyToProcess = 31, Rejected = 38;

    public record PaymentRequest(string TrackingId, string Name, string Description, string SourceIban, decimal Amount, int NumberOfTransactions, DateTime? RunOn);
    public record TransactionRequest(string PaymentNumber, string TrackingId, string DestinationIban, string DestinationAccountOwner, string Description, decimal Amount, string ReasonCode);
    public record TransactionsRequest(List<TransactionRequest> Transactions);
    public record StatusRequest(string Status);

    public static void MapBulkPaymentApi(this WebApplication app)
    {
        var config = app.Configuration;
        var payments = app.MapGroup("/api/v1/b2bapi/payments").RequireAuthorization(p => p.RequireClaim("scope", config["Auth:ApiScope"]).RequireClaim("client_id"));

        payments.MapPost("", async (PaymentRequest r, ClaimsPrincipal user) =>
        {
            var clientId = user.FindFirstValue("client_id");
            if (r.Amount <= 0 || r.NumberOfTransactions <= 0 || string.IsNullOrWhiteSpace(r.SourceIban))
                return Results.Problem("sourceIban, a positive amount and numberOfTransactions are required", statusCode: 422);
            if (r.TrackingId != null && (await config.Rows(Db, "SELECT 1 FROM orders WHERE client_id = @p0 AND tracking_id = @p1", clientId, r.TrackingId)).Count > 0)
                return Results.Problem($"trackingId {r.TrackingId} is already used", statusCode: 409);

            var id = Guid.NewGuid().ToString();
            var now = DateTimeOffset.Now;
            await config.Rows(Db,
                @"INSERT INTO orders (id, tracking_id, client_id, name, description, source_iban, amount, number_of_transactions, registration_time, status_id, timestamp, run_on, run_type)
                  VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p8, @p10, @p11)",
                id, r.TrackingId ?? id, clientId, r.Name, r.Description, r.SourceIban, r.Amount, r.NumberOfTransactions, now.ToUnixTimeMilliseconds(), Created,
                r.RunOn, r.RunOn == null ? "INSTANT" : "ON_SCHEDULE");
            await OrderEvent(config, id, "ORDER_CREATED", r);
            return Wrap(201, "Created", new { id, trackingId = r.TrackingId ?? id, registrationDate = now.ToString("o"), location = $"/api/v1/b2bapi/payments/{id}" });
        });

        payments.MapPost("{id}/transactions", async (string id, bool? ignoreDetails, TransactionsRequest r, ClaimsPrincipal user) =>
        {
            var order = await Order(config, id, user);
            if (order == null)
                return NotFound(id);
            if ((int)order[0] >= Confirmed)
                return Results.Problem("the order is already confirmed or cancelled", statusCode: 409);
            if (r.Transactions is not { Count: > 0 } || r.Transactions.Any(t => t.Amount <= 0 || string.IsNullOrWhiteSpace(t.DestinationIban) || string.IsNullOrWhiteSpace(t.DestinationAccountOwner)))
                return Results.Problem("each transaction needs a destinationIban, a destinationAccountOwner and a positive amount", statusCode: 422);

            var ids = new List<string>();
            foreach (var t in r.Transactions)
            {
                var transactionId = Convert.ToHexString(RandomNumberGenerator.GetBytes(15));
                ids.Add(transactionId);
                await config.Rows(Db,
                    @"INSERT INTO outbox (id, order_id, tracking_id, source_iban, destination_iban, destination_account_owner, amount, description, status, timestamp, last_update, payment_number, reason_code, client_id)
                      VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, 0, @p8, NOW(), @p9, @p10, @p11)",
                    transactionId, id, t.TrackingId ?? transactionId, order[1], t.DestinationIban.Trim(), t.DestinationAccountOwner, t.Amount, t.Description,
                    DateTimeOffset.Now.ToUnixTimeMilliseconds(), t.PaymentNumber, t.ReasonCode, user.FindFirstValue("client_id"));
            }
            await Move(config, id, Bulked, "ORDER_BULKED", Received, "TRANSACTION_RECEIVED");
            return Wrap(200, "Transactions received", ignoreDetails == true ? null : ids);
        });

        // Confirming sends the order's transactions on for processing; they must add up to the order.
        payments.MapPut("{id}", async (string id, StatusRequest r, ClaimsPrincipal user) =>
        {
            var order = await Order(config, id, user);
            if (order == null)
                return NotFound(id);
            if (!"Confirmed".Equals(r.Status, StringComparison.OrdinalIgnoreCase))
                return Results.Problem($"status {r.Status} cannot be set; only Confirmed", statusCode: 422);
            if ((int)order[0] >= Confirmed)
                return Results.Problem("the order is already confirmed or cancelled", statusCode: 409);
            var sums = (await config.Rows(Db, "SELECT COUNT(*), COALESCE(SUM(amount), 0) FROM outbox WHERE order_id = @p0", id))[0];
            if (Convert.ToInt64(sums[0]) != Convert.ToInt64(order[3]) || Convert.ToDecimal(sums[1]) != Convert.ToDecimal(order[2]))
                return Results.Problem($"the order's {sums[0]} transactions of {sums[1]} in all do not match its {order[3]} transactions of {order[2]}", statusCode: 422);
            await Move(config, id, Confirmed, "ORDER_CONFIRMED", ReadyToProcess, "TRANSACTION_READY_TO_PROCESS");
            return Wrap(200, "Confirmed", null);
        });

        payments.MapDelete("{id}", async (string id, ClaimsPrincipal user) =>
        {
            var order = await Order(config, id, user);
            if (order == null || (int)order[0] == Deleted)
                return NotFound(id);
            await Move(config, id, Deleted, "ORDER_DELETED", Rejected, "TRANSACTION_REJECTED");
            return Wrap(200, "Deleted", null);
        });
    }

    /// <summary>
    /// This envelope has no isError field, and failures in this stub go out as plain problem
    /// details outside it, whereas AutoWrapper's envelope carries isError and puts errors in
    /// responseException.
    /// </summary>
    private static IResult Wrap(int statusCode, string message, object result) =>
        Results.Json(new { version = "1.0", statusCode, message, result }, statusCode: statusCode);

    private static IResult NotFound(string id) => Results.Problem($"payment {id} not found", statusCode: 404);

    // status_id, source_iban, amount, number_of_transactions of the caller's order, or null.
    private static async Task<object[]> Order(IConfiguration config, string id, ClaimsPrincipal user) =>
        (await config.Rows(Db, "SELECT status_id, source_iban, amount, number_of_transactions FROM orders WHERE id = @p0 AND client_id = @p1",
            id, user.FindFirstValue("client_id"))).FirstOrDefault();

    private static Task OrderEvent(IConfiguration config, string id, string type, object data) =>
        config.Rows(Db, "INSERT INTO order_events (Id, reference_id, event_type, event_message, handler, event_data, event_time) VALUES (UUID(), @p0, @p1, @p1, 'b2bapi', @p2, @p3)",
            id, type, data == null ? null : JsonSerializer.Serialize(data), DateTimeOffset.Now.ToUnixTimeMilliseconds());

    // Moves the order and its transactions to new statuses, with an event for the order and for each transaction that changes.
    private static async Task Move(IConfiguration config, string id, int orderStatus, string orderEvent, int transactionStatus, string transactionEvent)
    {
        var now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        await config.Rows(Db,
            @"INSERT INTO transaction_events (Id, reference_id, order_id, event_type, event_message, handler, event_time)
                SELECT UUID(), id, order_id, @p2, @p2, 'b2bapi', @p3 FROM outbox WHERE order_id = @p0 AND status <> @p1;
              UPDATE outbox SET status = @p1, last_update = NOW() WHERE order_id = @p0;
              UPDATE orders SET status_id = @p4, timestamp = @p3 WHERE id = @p0",
            id, transactionStatus, transactionEvent, now, orderStatus);
        await OrderEvent(config, id, orderEvent, null);
    }
}
