/*
 * Checks the receipt PDF the program renders for a stored transfer. Each test inserts an outbox
 * row straight into the database, downloads the receipt through the client's route, and searches
 * the text PdfPig extracts from it. The fixture signs in as a fresh client with the reports.view
 * scope. Every inserted row gets a unique id, so tests never see each other's rows. Persian
 * phrases are compared in reversed character order, because that is how the page text holds them.
 */
using System.Net;
using UglyToad.PdfPig;
using Xunit;

namespace BackEnd.Tests.App;

public class ReceiptTests : IClassFixture<ReceiptTests.Client>
{
    public class Client : AppFactory
    {
        /// <summary>
        /// Unique per run, and used as client id, display name and route segment alike, so the
        /// route always names the signed-in client.
        /// </summary>
        public static readonly string Id = TestData.Unique("i9");

        public Client() : base(("clientId", Id), ("name", Id), ("scope", "reports.view"))
        {
            TestData.AddClient(Id, "secret").GetAwaiter().GetResult();
        }
    }

    private readonly HttpClient _client;

    public ReceiptTests(Client factory)
    {
        _client = factory.CreateClient();
    }

    // A transfer of the client dated 2024-03-20 10:15:30 (1403/01/01 in the Persian calendar); returns its id.
    private static async Task<string> AddTransaction(string clientId, int status, string destinationIban)
    {
        var id = TestData.Unique("tx");
        // order_id reuses the id and the tracking id is built from it, so a test can predict
        // "TRK-" plus id on the receipt. The timestamp column holds milliseconds, hence the
        // seconds from UNIX_TIMESTAMP times 1000.
        await TestData.Execute("INSERT INTO outbox (id, order_id, tracking_id, source_iban, destination_iban, destination_account_owner, amount, status, timestamp, client_id) " +
                               "VALUES (@id, @id, @t, 'IR820540102680020817909002', @d, 'Receiver', 12500000, @s, UNIX_TIMESTAMP('2024-03-20 10:15:30') * 1000, @c)",
            ("@id", id), ("@t", "TRK-" + id), ("@d", destinationIban), ("@s", status), ("@c", clientId));
        return id;
    }

    private async Task<string> ReceiptText(string transactionId)
    {
        // GetByteArrayAsync throws on a non-success status, so this helper suits only receipts
        // that are expected to render.
        var pdf = await _client.GetByteArrayAsync($"/api/v1/clients/{Client.Id}/transactions/{transactionId}/receipt/pdf");
        using var document = PdfDocument.Open(pdf);
        // Page texts are joined with no separator, so the assertions look for substrings within
        // one page's text.
        return string.Concat(document.GetPages().Select(p => p.Text));
    }

    // Right-to-left text is drawn in visual order, so the page text holds a Persian phrase reversed.
    private static string Visual(string persian) => new(persian.Reverse().ToArray());

    [Fact]
    public async Task Receipt_of_a_transaction_of_the_client_shows_its_values_and_another_clients_answers_400()
    {
        var id = await AddTransaction(Client.Id, 35, "IR520170000000123456789001");

        var text = await ReceiptText(id);

        Assert.Contains(Client.Id, text);
        // The stored amount 12500000 is expected with thousands separators.
        Assert.Contains("12,500,000", text);
        Assert.Contains("IR520170000000123456789001", text);
        Assert.Contains(Visual("بانک ملی ایران"), text);
        Assert.Contains("TRK-" + id, text);
        Assert.Contains("1403/01/01 10:15:30", text);
        Assert.Contains(Visual("تراکنش موفق"), text);
        // This phrase is asserted present for status 35 here and absent for every status in the
        // theory below.
        Assert.Contains(Visual("رسيد صرفا جهت"), text);

        // The row belongs to a different client id but is requested through this client's route,
        // which answers 400 instead of rendering it. GetAsync is used so the status can be read
        // without a throw.
        var other = await AddTransaction(TestData.Unique("i9-other"), 35, "IR520170000000123456789001");
        var answer = await _client.GetAsync($"/api/v1/clients/{Client.Id}/transactions/{other}/receipt/pdf");
        Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
    }

    [Theory]
    [InlineData(37, "IR120560000000123456789001", "تراکنش اصلاحی", "بلوبانک سامان")]
    [InlineData(31, "IR120120000000123456789001", "تراکنش در انتظار پردازش", "بانک ملت")]
    [InlineData(38, "IR120540000000123456789001", "تراکنش ناموفق", "بانک پارسیان")]
    [InlineData(100, "IR120180000000123456789001", "تراکنش لغو شده", "بانک تجارت")]
    public async Task Receipt_shows_the_caption_of_the_status_and_the_bank_of_the_destination(int status, string destinationIban, string caption, string bank)
    {
        // Each case pairs a status with its expected caption, and a destination IBAN with its
        // expected bank name.
        var text = await ReceiptText(await AddTransaction(Client.Id, status, destinationIban));

        Assert.Contains(Visual(caption), text);
        Assert.Contains(Visual(bank), text);
        Assert.DoesNotContain(Visual("رسيد صرفا جهت"), text);
    }
}
