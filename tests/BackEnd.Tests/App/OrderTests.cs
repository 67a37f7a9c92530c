/*
 * Drives payment orders through HTTP as two users of one client, each signed in to an app of their
 * own with different scopes, and checks the outcome both in the answers and directly in the
 * database. SetChain sets or removes the client's approval chain, Order creates and loads an
 * order, and Approve sends one user's decision. Status, Count and Announcements read the rows the
 * app wrote. Every order gets a unique name, so counts filtered by it see only that test's rows,
 * while the chain is client-wide and set again at the start of each test that depends on it.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace BackEnd.Tests.App;

/// <summary>
/// Payment orders through the program and the bulk payment API stand-in, with a two-user approval
/// chain (Alice then Bob) of one client. Tests of this class run one at a time, so each sets the
/// chain it needs.
/// </summary>
public class OrderTests : IClassFixture<OrderTests.Users>
{
    public class Users : IDisposable
    {
        public readonly string ClientId = TestData.Unique("orders");
        public readonly string Alice;
        public readonly string Bob;
        public readonly AppFactory AliceApp;
        public readonly AppFactory BobApp;

        public Users()
        {
            TestData.AddClient(ClientId, "orders-secret").GetAwaiter().GetResult();
            // Alice is stored with payment-orders.write and Bob with no scope. The apps sign each
            // in to ClientId with the scopes listed, Bob's lacking payment-orders.write.
            Alice = TestData.AddUser(TestData.Unique("alice"), ("scope", "payment-orders.write")).GetAwaiter().GetResult();
            Bob = TestData.AddUser(TestData.Unique("bob")).GetAwaiter().GetResult();
            AliceApp = AppFactory.ForClient(ClientId, Alice, "payment-orders.write", "payment-orders.confirm", "reports.view");
            BobApp = AppFactory.ForClient(ClientId, Bob, "payment-orders.confirm", "reports.view");
        }

        /// <summary>
        /// Both factories are built once for the class and released when xUnit disposes the
        /// fixture.
        /// </summary>
        public void Dispose()
        {
            AliceApp.Dispose();
            BobApp.Dispose();
        }
    }

    // Valid IBANs: the source of the configured bank (056), destinations of 056 and 017.
    private const string Source = "IR500563272712689175508555";
    private const string OtherBank = "IR180174618482963764030724";
    private const string Destination = "IR620565315209405745820134";

    private readonly Users _u;
    private readonly string _base;
    private readonly HttpClient _alice;
    private readonly HttpClient _bob;

    public OrderTests(Users users)
    {
        _u = users;
        _base = $"/api/v1/clients/{users.ClientId}";
        // Constructors cannot await, so the sign-ins are blocked on; each test instance gets fresh
        // clients over the shared apps.
        _alice = SignIn(users.AliceApp).GetAwaiter().GetResult();
        _bob = SignIn(users.BobApp).GetAwaiter().GetResult();
    }

    // State-changing calls carry the antiforgery request token that /users/current hands out.
    private static async Task<HttpClient> SignIn(AppFactory app)
    {
        var client = app.CreateClient();
        var current = await client.GetFromJsonAsync<JsonElement>("/api/v1/users/current");
        client.DefaultRequestHeaders.Add("X-AntiForgery-Token", current.GetProperty("result").GetProperty("csrfToken").GetString());
        return client;
    }

    /// <summary>
    /// With no users the definition is deleted. Otherwise the steps follow the argument order,
    /// titled step 1, step 2 and so on, and a failing answer throws.
    /// </summary>
    private async Task SetChain(params string[] users)
    {
        var response = users.Length == 0
            ? await _alice.DeleteAsync($"{_base}/workflow-definitions")
            : await _alice.PostAsJsonAsync($"{_base}/workflow-definitions", new { steps = users.Select((u, i) => new { userId = u, stepTitle = $"step {i + 1}" }) });
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Every order is of 3000 in numberOfTransactions transactions, 2 unless told otherwise.
    /// </summary>
    private Task<HttpResponseMessage> PostOrder(string name, string sourceIban, int numberOfTransactions = 2) =>
        _alice.PostAsJsonAsync($"{_base}/orders", new { name, description = "salaries", sourceIban, amount = 3000, numberOfTransactions });

    /// <summary>
    /// Sends 1000 to firstIban with a reason code and 2000 to Destination with a payment number,
    /// matching the 3000 in two transactions of PostOrder.
    /// </summary>
    private Task<HttpResponseMessage> PostTransactions(string id, string firstIban) =>
        _alice.PostAsJsonAsync($"{_base}/orders/{id}/transactions", new
        {
            transactions = new object[]
            {
                new { destinationIban = firstIban, destinationAccountOwner = "Reza", amount = 1000, reasonCode = "SALA" },
                new { destinationIban = Destination, destinationAccountOwner = "Sara", amount = 2000, paymentNumber = "P1" }
            }
        });

    // An order of 3000 in two transactions, created (and, unless told, given its transactions) by Alice.
    private async Task<(string Id, string Name)> Order(bool loaded = true)
    {
        var name = TestData.Unique("order");
        var response = await PostOrder(name, Source);
        response.EnsureSuccessStatusCode();
        var id = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("result").GetProperty("id").GetString();
        if (loaded)
        {
            (await PostTransactions(id, OtherBank)).EnsureSuccessStatusCode();
        }

        return (id, name);
    }

    private Task<HttpResponseMessage> Approve(HttpClient user, string id, bool isApproved) =>
        user.PutAsJsonAsync($"{_base}/orders/{id}/approvement", new { isApproved });

    /// <summary>
    /// Convert.ToInt64 accepts whatever numeric type the database returns for the scalar.
    /// </summary>
    private static async Task<long> Count(string sql, params (string, object)[] parameters) =>
        Convert.ToInt64(await TestData.Scalar(sql, parameters));

    private static async Task<int> Status(string id) =>
        Convert.ToInt32(await TestData.Scalar("SELECT status_id FROM orders WHERE id = @id", ("@id", id)));

    /// <summary>
    /// Counts announcements to one user whose body contains the order's unique name, so only
    /// notices about that order are counted.
    /// </summary>
    private Task<long> Announcements(string user, string orderName) =>
        Count("SELECT COUNT(*) FROM cartable_notification.announcements WHERE subject = 'user' AND subject_id = @u AND html_body LIKE CONCAT('%', @n, '%')",
            ("@u", user), ("@n", orderName));

    [Fact]
    public async Task Chain_definition_is_saved_listed_and_deactivated()
    {
        // A chain with one empty userId is refused as a whole.
        var noUser = await _alice.PostAsJsonAsync($"{_base}/workflow-definitions",
            new { steps = new[] { new { userId = _u.Alice, stepTitle = "step 1" }, new { userId = "", stepTitle = "step 2" } } });
        Assert.Equal(HttpStatusCode.UnprocessableEntity, noUser.StatusCode);

        await SetChain(_u.Alice, _u.Bob);
        var chain = (await _alice.GetFromJsonAsync<JsonElement>($"{_base}/workflow-definitions")).GetProperty("result");
        Assert.Equal(new[] { _u.Alice, _u.Bob }, chain.GetProperty("steps").EnumerateArray().Select(s => s.GetProperty("userId").GetString()));
        // Alice, who alone is stored with payment-orders.write, is among the users who may add;
        // Bob is not.
        var mayAdd = chain.GetProperty("usersWithAddPermission").EnumerateArray().Select(u => u.GetString()).ToList();
        Assert.Contains(_u.Alice, mayAdd);
        Assert.DoesNotContain(_u.Bob, mayAdd);

        await SetChain();
        chain = (await _alice.GetFromJsonAsync<JsonElement>($"{_base}/workflow-definitions")).GetProperty("result");
        // After the delete the definition comes back with no steps.
        Assert.Empty(chain.GetProperty("steps").EnumerateArray());
    }

    [Fact]
    public async Task Order_is_created_with_a_save_event_and_a_source_iban_of_another_bank_is_refused()
    {
        var refused = TestData.Unique("refused");
        // OtherBank is a valid IBAN of bank 017, so it is refused as a source with a 422 naming
        // SourceIban, and no order of that name is stored.
        var response = await PostOrder(refused, OtherBank);
        Assert.Equal(HttpStatusCode.UnprocessableEntity, response.StatusCode);
        Assert.Contains("SourceIban", await response.Content.ReadAsStringAsync());
        Assert.Equal(0, await Count("SELECT COUNT(*) FROM orders WHERE name = @n", ("@n", refused)));

        response = await PostOrder(TestData.Unique("order"), Source);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // X-Task-Timeout is 3 for an order of two transactions.
        Assert.Equal("3", response.Headers.GetValues("X-Task-Timeout").Single());
        var id = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("result").GetProperty("id").GetString();
        // The client comes from the app's sign-in, not from the body, and creation writes a save
        // event for the order.
        Assert.Equal(_u.ClientId, await TestData.Scalar("SELECT client_id FROM orders WHERE id = @id", ("@id", id)));
        Assert.Equal("save", await TestData.Scalar("SELECT category_id FROM cartable_events.events WHERE subject = 'order' AND subject_id = @id", ("@id", id)));

        // A larger order never gets less time than a small one.
        response = await PostOrder(TestData.Unique("order"), Source, 600);
        Assert.Equal("3", response.Headers.GetValues("X-Task-Timeout").Single());
    }

    [Fact]
    public async Task Transactions_are_checked_start_the_chain_and_reach_the_api()
    {
        await SetChain(_u.Alice, _u.Bob);
        var (id, name) = await Order(loaded: false);

        // Changing the last digit breaks the mod 97 check of the first IBAN, so the 422 names
        // Transactions[0]; the later count of 2 shows this call stored nothing.
        var badIban = await PostTransactions(id, OtherBank[..^1] + "5");
        Assert.Equal(HttpStatusCode.UnprocessableEntity, badIban.StatusCode);
        Assert.Contains("Transactions[0]", await badIban.Content.ReadAsStringAsync());

        (await PostTransactions(id, OtherBank)).EnsureSuccessStatusCode();
        // Loading the transactions starts the chain at its first step: the instance is assigned to
        // Alice, and she gets one announcement for the order.
        Assert.Equal(2, await Count("SELECT COUNT(*) FROM outbox WHERE order_id = @id", ("@id", id)));
        Assert.Equal(_u.Alice, await TestData.Scalar("SELECT assignee_claim_value FROM cartable_workflow.workflow_instances WHERE subject_id = @id", ("@id", id)));
        Assert.Equal(1, await Announcements(_u.Alice, name));
    }

    [Fact]
    public async Task Chain_approvals_go_in_turn_until_the_last_confirms()
    {
        await SetChain(_u.Alice, _u.Bob);
        var (id, name) = await Order();

        (await Approve(_alice, id, true)).EnsureSuccessStatusCode();
        // After Alice's step the order is at status 8 and the turn passes to Bob, who is notified.
        // After Bob, the last step, it is at 10 with two submit-approval events.
        Assert.Equal(8, await Status(id));
        Assert.Equal(1, await Announcements(_u.Bob, name));

        (await Approve(_bob, id, true)).EnsureSuccessStatusCode();
        Assert.Equal(10, await Status(id));
        Assert.Equal(2, await Count("SELECT COUNT(*) FROM cartable_events.events WHERE subject_id = @id AND event_type = 'submit-approval'", ("@id", id)));
    }

    [Fact]
    public async Task Chain_rejection_cancels_the_order()
    {
        await SetChain(_u.Alice, _u.Bob);
        var (id, _) = await Order();

        (await Approve(_alice, id, false)).EnsureSuccessStatusCode();
        // A rejection at the first step ends the chain with status 100 and the instance stored as
        // not approved.
        Assert.Equal(100, await Status(id));
        Assert.Equal(false, await TestData.Scalar("SELECT is_approved FROM cartable_workflow.workflow_instances WHERE subject_id = @id", ("@id", id)));
    }

    [Fact]
    public async Task Without_a_chain_approve_confirms_and_reject_cancels()
    {
        await SetChain();
        // With no chain Alice's decision acts at once: approve gives 10 and reject 100, each with
        // an approvement event of approved or not-approved.
        var (approved, _) = await Order();
        var (rejected, _) = await Order();

        (await Approve(_alice, approved, true)).EnsureSuccessStatusCode();
        (await Approve(_alice, rejected, false)).EnsureSuccessStatusCode();

        Assert.Equal(10, await Status(approved));
        Assert.Equal(100, await Status(rejected));
        Assert.Equal("approved", await TestData.Scalar("SELECT event_type FROM cartable_events.events WHERE subject_id = @id AND category_id = 'approvement'", ("@id", approved)));
        Assert.Equal("not-approved", await TestData.Scalar("SELECT event_type FROM cartable_events.events WHERE subject_id = @id AND category_id = 'approvement'", ("@id", rejected)));
    }

    [Fact]
    public async Task Order_shows_its_instance_what_the_caller_may_do_and_its_history()
    {
        await SetChain(_u.Alice, _u.Bob);
        var (id, _) = await Order();
        (await Approve(_alice, id, true)).EnsureSuccessStatusCode();

        // Read after Alice's step, when the instance is assigned to Bob, so only he may approve or
        // cancel.
        var byAlice = await _alice.GetFromJsonAsync<JsonElement>($"{_base}/orders/{id}");
        var byBob = await _bob.GetFromJsonAsync<JsonElement>($"{_base}/orders/{id}");

        // This answer carries the order at the top level, not under result as the create call
        // does.
        Assert.Equal(id, byBob.GetProperty("id").GetString());
        Assert.Equal(_u.Bob, byBob.GetProperty("workflowInstance").GetProperty("assigneeClaimValue").GetString());
        Assert.True(byBob.GetProperty("canApprove").GetBoolean() && byBob.GetProperty("canCancel").GetBoolean());
        Assert.False(byAlice.GetProperty("canApprove").GetBoolean() || byAlice.GetProperty("canCancel").GetBoolean());
        // The history holds the save event with its fixed title and Alice's approvement, titled
        // after the chain's first step.
        var events = byBob.GetProperty("event").EnumerateArray().Select(e => (e.GetProperty("categoryId").GetString(), e.GetProperty("title").GetString())).ToList();
        Assert.Contains(("save", "ثبت دستور پرداخت"), events);
        Assert.Contains(("approvement", "step 1"), events);
    }

    [Fact]
    public async Task An_error_answer_of_the_api_comes_back_as_its_problem_details()
    {
        await SetChain();
        var (id, _) = await Order(loaded: false);
        // One transaction of 1000 against an order declared as 3000 in two transactions.
        var one = await _alice.PostAsJsonAsync($"{_base}/orders/{id}/transactions",
            new { transactions = new[] { new { destinationIban = Destination, destinationAccountOwner = "Sara", amount = 1000 } } });
        one.EnsureSuccessStatusCode();

        var response = await Approve(_alice, id, true);

        Assert.Equal(HttpStatusCode.UnprocessableEntity, response.StatusCode);
        var problem = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(422, problem.GetProperty("status").GetInt32());
        Assert.Contains("do not match", problem.GetProperty("detail").GetString());
        Assert.Equal(2, await Status(id));
    }
}
