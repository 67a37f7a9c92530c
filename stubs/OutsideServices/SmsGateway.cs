// Stand-in for the SMS gateway: keeps every message it is given and lists them.
using System.Collections.Concurrent;

namespace OutsideServices;

public static class SmsGateway
{
    public record Sms(string ToPhoneNumber, string Message);

    private static readonly ConcurrentQueue<Sms> Received = new();

    public static void MapSmsGateway(this WebApplication app)
    {
        app.MapPost("/api/v1/sms", (Sms sms) =>
        {
            if (string.IsNullOrWhiteSpace(sms.ToPhoneNumber) || sms.Message == null)
                return Results.Problem("toPhoneNumber and message are required", statusCode: 400);
            Received.Enqueue(sms);
            return Results.Ok();
        });
        app.MapGet("/api/v1/sms", () => Received);
    }
}
