/*
 * Runs the grid list endpoints of one signed-in user against the app and its database. The
 * SignedIn fixture creates the user and two clients once for the whole class. Each test inserts
 * its own rows through TestData.Execute or app services, calls a route with a query built by
 * Query, and reads totalCount and data through Grid. The fixture's clients and the database are
 * shared by every test of the class, so rows are told apart by TestData.Unique ids and prefix
 * filters. Each expected total and row follows from the inserted rows through the filter, the sort
 * direction and skip/take.
 */
using System.Net;
using System.Text;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models;
using App.Notification;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests.App;

/// <summary>
/// The grid (DevExtreme) list jobs: each call takes filter, sort and skip/take from the query and
/// answers the loader's result unwrapped.
/// </summary>
public class GridListTests : IClassFixture<GridListTests.SignedIn>
{
    /// <summary>
    /// Claims() runs as the argument of the base constructor, so it adds the user and sets UserId
    /// before the constructor body adds the clients. The resulting principal holds both client ids,
    /// so routes of either client answer, while a client id outside these two gives 404 (see the
    /// not-found test).
    /// </summary>
    public class SignedIn : AppFactory
    {
        /// <summary>
        /// Shared by every test of the class; a test that counts rows on it narrows them with a
        /// unique prefix filter.
        /// </summary>
        public static readonly string ClientId = TestData.Unique("grid");
        // Only the transaction lists use this one, so their unfiltered counts are their own rows.
        public static readonly string TxClientId = TestData.Unique("grid-tx");
        /// <summary>
        /// Given to ClientId as its Accounts value, which makes it the IBAN the statements test may
        /// read, while a fresh Iban() gives 403.
        /// </summary>
        public static readonly string Account = Iban();
        /// <summary>
        /// Static and set inside Claims(), so it is filled as soon as the fixture exists; the
        /// workflow and announcement tests read it.
        /// </summary>
        public static string UserId;

        public SignedIn() : base(Claims())
        {
            TestData.AddClient(ClientId, "secret", ("Accounts", Account)).GetAwaiter().GetResult();
            TestData.AddClient(TxClientId, "secret").GetAwaiter().GetResult();
        }

        private static (string, string)[] Claims()
        {
            UserId = TestData.AddUser(TestData.Unique("grid-user"), ("clientId", ClientId)).GetAwaiter().GetResult();
            return new[]
            {
                ("clientId", ClientId), ("clientId", TxClientId), ("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", UserId),
                ("name", "grid"), ("scope", "reports.view"), ("scope", "users.manage")
            };
        }
    }

    private readonly SignedIn _factory;
    private readonly HttpClient _client;
    private static string Client => SignedIn.ClientId;

    public GridListTests(SignedIn factory)
    {
        _factory = factory;
        // xUnit builds a new test-class instance per test but one SignedIn per class, so each test
        // gets a fresh HttpClient over the shared app, and headers one test adds stay on its own
        // client.
        _client = factory.CreateClient();
    }

    [Fact]
    public async Task Transactions_lists_by_status_window_and_events()
    {
        var c = SignedIn.TxClientId;
        var (order, empty) = (TestData.Unique("o"), TestData.Unique("o"));
        await Order(order, c, "tx", 1, 0);
        await Order(empty, c, "tx", 1, 0);
        // Six transactions of order with statuses 32, 35, 32, 33, 37 and 30 and amounts 100 to
        // 600. ids[2] was last updated 30 days ago, and ids[5] has no last update, so it is dated
        // by its creation timestamp of now.
        var ids = Enumerable.Range(0, 6).Select(_ => TestData.Unique("t")).ToArray();
        await Transaction(ids[0], order, c, 32, 100, DateTime.Now);
        await Transaction(ids[1], order, c, 35, 200, DateTime.Now);
        await Transaction(ids[2], order, c, 32, 300, DateTime.Now.AddDays(-30));
        await Transaction(ids[3], order, c, 33, 400, DateTime.Now);
        await Transaction(ids[4], order, c, 37, 500, DateTime.Now);
        await Transaction(ids[5], order, c, 30, 600, null);

        // Without a filter only the last seven days show, by last update or, with none, creation.
        Assert.Equal(5, (await Grid($"/api/v1/clients/{c}/transactions?requireTotalCount=true")).Total);
        // The total of 5 is every row but the 30-day-old ids[2]. Each of these lists must hold
        // exactly one of the five: ids[3] (status 33) is failed, ids[4] (37) reversed, and ids[5]
        // (30) in-progress.
        foreach (var (list, id) in new[] { ("failed", ids[3]), ("reversed", ids[4]), ("in-progress", ids[5]) })
        {
            var (total, rows) = await Grid($"/api/v1/clients/{c}/transactions/{list}?requireTotalCount=true");
            Assert.Equal((1, id), (total, (string)rows.Single()["id"]));
        }

        // A filter drops the window; the helper fills client name and Persian date.
        var succeed = await Grid($"/api/v1/clients/{c}/transactions/succeed" + Query("""["amount",">",150]""", "amount", true, 0, 1));
        // Succeed rows over 150 are ids[1] (status 35, 200) and ids[2] (status 32, 300), hence a
        // total of 2. By amount descending with take 1, only ids[2] comes back, although it lies
        // outside the seven-day window.
        Assert.Equal(2, succeed.Total);
        Assert.Equal(ids[2], (string)succeed.Rows.Single()["id"]);
        Assert.Equal(c, (string)succeed.Rows[0]["clientName"]);
        Assert.Matches(@"^1\d{3}/\d\d/\d\d$", (string)succeed.Rows[0]["persianDate"]);

        // Lower-casing makes the check indifferent to whether result prints as True or true; empty
        // has no transactions, so it is not loaded.
        Assert.Equal("true", (await Json($"/api/v1/clients/{c}/orders/{order}/transactions/is-loaded"))["result"]!.ToString().ToLower());
        Assert.Equal("false", (await Json($"/api/v1/clients/{c}/orders/{empty}/transactions/is-loaded"))["result"]!.ToString().ToLower());

        // Four events of ids[0] at times 1000 to 1003, all of type a except events[1].
        var events = Enumerable.Range(0, 4).Select(_ => TestData.Unique("e")).ToArray();
        for (var i = 0; i < events.Length; i++)
        {
            await TestData.Execute("INSERT INTO transaction_events (Id, reference_id, event_type, event_time, order_id) VALUES (@id, @r, @t, @time, @o)",
                ("@id", events[i]), ("@r", ids[0]), ("@t", i == 1 ? "b" : "a"), ("@time", 1000 + i), ("@o", order));
        }
        // Filtering type a keeps events 0, 2 and 3 (total 3). Ascending by time with skip 1 and
        // take 1, the middle one, events[2], comes back.
        var page = await Grid($"/api/v1/clients/{c}/transactions/{ids[0]}/events" + Query("""["eventType","=","a"]""", "eventTime", false, 1, 1));
        Assert.Equal((3, events[2]), (page.Total, (string)page.Rows.Single()["id"]));
    }

    [Fact]
    public async Task Orders_stats_and_order_transactions()
    {
        var p = TestData.Unique("ord");
        var ids = new[] { TestData.Unique("o"), TestData.Unique("o"), TestData.Unique("o") };
        // Three orders under prefix p: a1 of 100 with status 0, a2 of 200 with status 10, and b of
        // 300 with status 10.
        await Order(ids[0], Client, p + "a1", 100, 0);
        await Order(ids[1], Client, p + "a2", 200, 10);
        await Order(ids[2], Client, p + "b", 300, 10);

        // The prefix and an amount below 250 keep a1 and a2. By amount descending they are a2 then
        // a1, so skip 1 take 1 returns ids[0].
        var orders = await Grid($"/api/v1/clients/{Client}/orders" + Query($$"""[["name","startswith","{{p}}"],"and",["amount","<",250]]""", "amount", true, 1, 1));
        Assert.Equal((2, ids[0]), (orders.Total, (string)orders.Rows.Single()["id"]));

        // The prefix and status 10 keep a2 and b. By name descending b comes first, so take 1
        // returns ids[2].
        var stats = await Grid($"/api/v1/clients/{Client}/orders/stats" + Query($$"""[["name","startswith","{{p}}"],"and",["statusId","=",10]]""", "name", true, 0, 1));
        Assert.Equal((2, ids[2]), (stats.Total, (string)stats.Rows.Single()["id"]));
        // year is a four-digit string beginning with 1, the same form as the year in persianDate
        // above.
        Assert.Matches(@"^1\d{3}$", (string)stats.Rows[0]["year"]);

        var tx = new[] { TestData.Unique("t"), TestData.Unique("t"), TestData.Unique("t") };
        // ids[0] gets two status-32 transactions of 10 and 20 and one status-33 transaction of 30.
        await Transaction(tx[0], ids[0], Client, 32, 10, DateTime.Now);
        await Transaction(tx[1], ids[0], Client, 32, 20, DateTime.Now);
        await Transaction(tx[2], ids[0], Client, 33, 30, DateTime.Now);
        // Status 32 keeps tx[0] and tx[1], and the highest amount of the two is tx[1] with 20.
        var list = await Grid($"/api/v1/clients/{Client}/orders/{ids[0]}/transactions" + Query("""["statusCode","=",32]""", "amount", true, 0, 1));
        Assert.Equal((2, tx[1]), (list.Total, (string)list.Rows.Single()["id"]));
        Assert.Equal(Client, (string)list.Rows[0]["clientId"]);
    }

    [Fact]
    public async Task Statements_of_a_held_iban_and_refusals()
    {
        var iban = SignedIn.Account;
        // Three turnovers on the held IBAN: two of type 1 (100 and 200) and one of type 2 (50).
        foreach (var (type, amount) in new[] { (1, 100), (1, 200), (2, 50) })
        {
            await TestData.Execute("INSERT INTO statement_turnovers (iban, amount, turnoverType, balance, voucherId, voucherDate_unixts) VALUES (@i, @a, @t, 0, @v, @ts)",
                ("@i", iban), ("@a", amount), ("@t", type), ("@v", TestData.Unique("v")), ("@ts", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
        }

        // The route takes the IBAN with or without its "IR".
        var page = await Grid($"/api/v1/clients/{Client}/statements/{iban[2..]}" + Query("""["credit",">",0]""", "credit", true, 1, 1));
        // Only the two type-1 rows have a positive credit. Descending by credit they are 200 then
        // 100, and skip 1 leaves 100.
        Assert.Equal((2, 100L), (page.Total, (long)page.Rows.Single()["credit"]));

        // A malformed IBAN is a 400, while a well-formed one the client does not hold is a 403.
        Assert.Equal(HttpStatusCode.BadRequest, (await _client.GetAsync($"/api/v1/clients/{Client}/statements/IR123")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await _client.GetAsync($"/api/v1/clients/{Client}/statements/{Iban()}")).StatusCode);
    }

    [Fact]
    public async Task Workflows_lists_the_users_open_steps()
    {
        // The manager comes from a scope of the app's own container and is used only to seed data;
        // the scope is disposed before the HTTP call.
        using (var scope = _factory.Services.CreateScope())
        {
            var manager = scope.ServiceProvider.GetRequiredService<ApprovalWorkflowManager>();
            // The definition is named after Client and has one step requiring the signed-in user's
            // id under the sub claim. Three instances titled wf-a, wf-b and wf-c are started on
            // it.
            await manager.SaveWorkflowDefinitionAsync(new WorkflowDefinition
            {
                Name = Client, IsActive = true, FinalStateName = "done", FinalStateTitle = "done",
                Steps = { new ApproverDefinitionStep { RequiredClaim = new ClaimValue { ClaimType = "sub", Value = SignedIn.UserId }, StateName = "s1", StateTitle = "s1", Order = 1 } }
            });
            foreach (var title in new[] { "wf-a", "wf-b", "wf-c" })
            {
                await manager.InitWorkflowAsync(Client, "order", TestData.Unique("o"), title, "");
            }
        }

        // Descending by title the three are wf-c, wf-b, wf-a, so skip 1 take 1 returns wf-b.
        var page = await Grid($"/api/v1/clients/{Client}/workflows" + Query("""["title","startswith","wf-"]""", "title", true, 1, 1));
        Assert.Equal((3, "wf-b"), (page.Total, (string)page.Rows.Single()["title"]));
    }

    [Fact]
    public async Task Users_and_approvers_of_the_client()
    {
        var p = TestData.Unique("usr");
        var confirm = ("scope", "payment-orders.confirm");
        // Under prefix p: a on Client without the confirm scope, b and c on Client with it, and d
        // with it but on TxClientId.
        await TestData.AddUser(p + "a", ("clientId", Client));
        await TestData.AddUser(p + "b", ("clientId", Client), confirm);
        await TestData.AddUser(p + "c", ("clientId", Client), confirm);
        await TestData.AddUser(p + "d", ("clientId", SignedIn.TxClientId), confirm);

        // The list is bound to the route's client, so d is left out although the caller also holds
        // TxClientId. The total is 3, and by userName descending the first two are c then b.
        var users = await Grid($"/api/v1/clients/{Client}/users" + Query($$"""["userName","startswith","{{p}}"]""", "userName", true, 0, 2));
        Assert.Equal((3, $"{p}c {p}b"), (users.Total, string.Join(" ", users.Rows.Select(x => (string)x["userName"]))));

        // Approvers are the Client users with payment-orders.confirm, b and c; ascending with skip
        // 1 gives c.
        var approvers = await Grid($"/api/v1/clients/{Client}/users/approvers" + Query($$"""["userName","startswith","{{p}}"]""", "userName", false, 1, 1));
        Assert.Equal((2, p + "c"), (approvers.Total, (string)approvers.Rows.Single()["userName"]));
    }

    [Fact]
    public async Task Announcements_lists_count_and_read_mark()
    {
        var p = TestData.Unique("ann");
        string forClient, forUser, forAll;
        using (var scope = _factory.Services.CreateScope())
        {
            var service = scope.ServiceProvider.GetRequiredService<IAnnouncementService>();
            // Four announcements under prefix p, all published a minute ago: one for Client, one
            // for the signed-in user, one of subject client with no id, and one with neither
            // subject nor id.
            forClient = service.AddAnnouncement(p + "1", "<p>x</p>", "client", Client, DateTime.Now.AddMinutes(-1)).Id;
            forUser = service.AddAnnouncement(p + "2", "<p>x</p>", "user", SignedIn.UserId, DateTime.Now.AddMinutes(-1)).Id;
            service.AddAnnouncement(p + "3", "<p>x</p>", "client", null, DateTime.Now.AddMinutes(-1));
            forAll = service.AddAnnouncement(p + "4", "<p>x</p>", null, null, DateTime.Now.AddMinutes(-1)).Id;
        }

        var count = $"/api/v1/clients/{Client}/announcements/count";
        // Never read: every one of them counts.
        Assert.True(int.Parse(await _client.GetStringAsync(count)) >= 4);

        // The general route lists only forAll among the four.
        var all = await Grid("/api/v1/announcements" + Query($$"""["title","startswith","{{p}}"]""", "title", true, 0, 1));
        Assert.Equal((1, forAll), (all.Total, (string)all.Rows.Single()["id"]));

        var list = $"/api/v1/clients/{Client}/announcements" + Query($$"""["title","startswith","{{p}}"]""", "title", false, 1, 1);
        // With ignoreRead=true three of the four are listed (total 3, one row per page), and the
        // count that follows shows this call marks nothing read.
        var page = await Grid(list + "&ignoreRead=true");
        Assert.Equal(3, page.Total);
        Assert.Single(page.Rows);
        Assert.True(int.Parse(await _client.GetStringAsync(count)) >= 4);
        // Without ignoreRead the same call marks announcements read. The count then falls to
        // exactly 0 although the page returned one row, so the mark is not limited to that row.
        await Grid(list);
        Assert.Equal("0", await _client.GetStringAsync(count));

        // The general route gives forUser but not forClient, which is found only under its
        // client's route.
        Assert.Equal(HttpStatusCode.OK, (await _client.GetAsync($"/api/v1/announcements/{forUser}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"/api/v1/announcements/{forClient}")).StatusCode);
        Assert.Contains(p + "1", await _client.GetStringAsync($"/api/v1/clients/{Client}/announcements/{forClient}"));
    }

    [Fact]
    public async Task Iban_batches_add_list_items_and_succeeded()
    {
        // State-changing calls need the antiforgery token, found anywhere in the current-user
        // answer by the $..csrfToken path; the header stays on this test's own HttpClient.
        var current = await Json("/api/v1/users/current");
        _client.DefaultRequestHeaders.Add("X-AntiForgery-Token", (string)current.SelectToken("$..csrfToken"));
        var (a, b) = (Iban(), Iban());
        var batches = $"/api/v1/clients/{Client}/iban-inquiry/batches";

        // One malformed IBAN makes the whole batch a 422.
        var bad = await _client.PostAsync(batches, Body($$"""[{"destinationIban":"{{a}}"},{"destinationIban":"IR00123"}]"""));
        Assert.Equal(HttpStatusCode.UnprocessableEntity, bad.StatusCode);

        // Three items: a with amount 10, b, and a again with no amount. The batch id is the first
        // response token found anywhere in the answer.
        var created = await _client.PostAsync(batches, Body($$"""[{"destinationIban":"{{a}}","amount":10},{"destinationIban":"{{b}}"},{"destinationIban":"{{a}}"}]"""));
        var batchId = (string)JObject.Parse(await created.Content.ReadAsStringAsync()).SelectToken("$..response");
        // Only b is marked as an active account, which is what makes it the one succeeded item
        // below.
        await TestData.Execute("UPDATE cartable_iban.batch_iban_inquiry_request_items SET is_account_active = 1 WHERE batch_id = @b AND iban = @i", ("@b", batchId), ("@i", b));

        // totalCount 3 counts the duplicate a, so the batch is matched by its item count and,
        // newest first, is the single row.
        var list = await Grid(batches + Query("""["totalCount","=",3]""", "creationDateTime", true, 0, 1));
        Assert.Equal(batchId, (string)list.Rows.Single()["id"]);

        // The two a items ascending by amount put the one without an amount first, so skip 1
        // returns the 10.
        var items = await Grid($"{batches}/{batchId}/items" + Query($$"""["iban","=","{{a}}"]""", "amount", false, 1, 1));
        Assert.Equal((2, 10L), (items.Total, (long)items.Rows.Single()["amount"]));

        var succeed = await Json($"{batches}/{batchId}/items/succeed");
        Assert.Equal(b, (string)((JArray)succeed["result"]).Single()["iban"]);
    }

    [Fact]
    public async Task A_client_the_user_does_not_hold_is_not_found()
    {
        // The id is unique and held by no claim, so every route must answer 404, including those
        // with made-up order, announcement or batch ids. Pairing the path with the status makes a
        // failure name the route.
        var c = TestData.Unique("not-held");
        foreach (var path in new[] { "transactions", "transactions/in-progress", "transactions/t/events", "orders/o/transactions/is-loaded", "orders", "orders/stats",
                     "orders/o/transactions", "workflows", "users", "users/approvers", "announcements", "announcements/count", "announcements/x", "iban-inquiry/batches",
                     $"iban-inquiry/batches/{Guid.NewGuid()}/items", $"iban-inquiry/batches/{Guid.NewGuid()}/items/succeed" })
        {
            Assert.Equal((path, HttpStatusCode.NotFound), (path, (await _client.GetAsync($"/api/v1/clients/{c}/{path}")).StatusCode));
        }
    }

    [Fact]
    public async Task A_malformed_or_unknown_filter_is_a_bad_request()
    {
        // A cut-off JSON array, a field the grid does not know and an unknown operator must each
        // give 400.
        foreach (var filter in new[] { "[\"amount\",", """["noSuchField","=",1]""", """["amount","like",1]""" })
        {
            var response = await _client.GetAsync($"/api/v1/clients/{Client}/transactions?filter={Uri.EscapeDataString(filter)}");
            Assert.Equal((filter, HttpStatusCode.BadRequest), (filter, response.StatusCode));
        }
    }

    /// <summary>
    /// Builds the grid query. requireTotalCount makes totalCount present for Grid, filter and sort
    /// are URI-escaped JSON, and sort is one selector with its direction. For example, sort amount
    /// with desc true, skip 0 and take 1 sends
    /// sort=[{"selector":"amount","desc":true}]&amp;skip=0&amp;take=1.
    /// </summary>
    private static string Query(string filter, string sort, bool desc, int skip, int take) =>
        $"?requireTotalCount=true&filter={Uri.EscapeDataString(filter)}&sort={Uri.EscapeDataString($$"""[{"selector":"{{sort}}","desc":{{(desc ? "true" : "false")}}}]""")}&skip={skip}&take={take}";

    /// <summary>
    /// Needs totalCount in the answer, so the URL must carry requireTotalCount=true; data becomes
    /// the list of rows.
    /// </summary>
    private async Task<(int Total, List<JToken> Rows)> Grid(string url)
    {
        var json = await Json(url);
        return ((int)json["totalCount"], json["data"]!.ToList());
    }

    /// <summary>
    /// A failing status fails the test with the URL, status code and body in the message, before
    /// any attempt to parse the body.
    /// </summary>
    private async Task<JObject> Json(string url)
    {
        var response = await _client.GetAsync(url);
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{url}: {(int)response.StatusCode} {body}");
        return JObject.Parse(body);
    }

    private static StringContent Body(string json) => new(json, Encoding.UTF8, "application/json");

    /// <summary>
    /// timestamp and registration_time both get the current Unix milliseconds.
    /// </summary>
    private static Task Order(string id, string clientId, string name, decimal amount, int status) =>
        TestData.Execute("INSERT INTO orders (id, client_id, name, amount, status_id, timestamp, registration_time) VALUES (@id, @c, @n, @a, @s, @t, @t)",
            ("@id", id), ("@c", clientId), ("@n", name), ("@a", amount), ("@s", status), ("@t", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));

    /// <summary>
    /// tracking_id reuses the id. A null lastUpdate stores no last update, and the transactions
    /// test shows such a row dated by its timestamp.
    /// </summary>
    private static Task Transaction(string id, string orderId, string clientId, int status, decimal amount, DateTime? lastUpdate) =>
        TestData.Execute("INSERT INTO outbox (id, order_id, tracking_id, source_iban, destination_iban, destination_account_owner, amount, status, timestamp, last_update, client_id) " +
                         "VALUES (@id, @o, @id, 'IR1', 'IR2', 'owner', @a, @s, @t, @u, @c)",
            ("@id", id), ("@o", orderId), ("@a", amount), ("@s", status), ("@t", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()), ("@u", lastUpdate), ("@c", clientId));

    // A random Iranian IBAN with valid check digits.
    private static string Iban()
    {
        // Twenty-two random digits form the account part.
        var bban = string.Concat(Enumerable.Range(0, 22).Select(_ => Random.Shared.Next(10)));
        // This is the ISO 13616 mod 97 check: the BBAN is followed by IR as 18 and 27 and by check
        // digits 00. The remainder is taken one digit at a time, so no intermediate value exceeds
        // 96*10+9.
        var remainder = (bban + "182700").Aggregate(0, (r, ch) => (r * 10 + ch - '0') % 97);
        // 98 minus a remainder of 0 to 96 gives 2 to 98, always written as two digits by :00; for
        // example, a remainder of 5 gives IR93.
        return $"IR{98 - remainder:00}{bban}";
    }
}
