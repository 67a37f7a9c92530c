/*
 * Drives the client user-management API as the manager of one client. It creates and updates
 * users, reads permission flags and status, resets passwords, replaces the client secret, and
 * lists the client's accounts. Writes go through Send, which fetches the current user's
 * antiforgery token before each non-GET call, and results are read from the response envelope.
 * Assertions read the database directly, with claims folded into one ordered string. National
 * codes are generated with a valid check digit, so only a deliberately broken one is refused.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Caldato.Client.Cartable.App.App.Services.Identity.Entities;
using IdentityServer4.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BackEnd.Tests.App;

public class UserTests : IClassFixture<UserTests.Manager>
{
    /// <summary>
    /// A user manager of a client holding two accounts; another client's user lies beside it.
    /// </summary>
    public class Manager : AppFactory
    {
        public static readonly string ClientId = TestData.Unique("users");
        /// <summary>
        /// Created in the static initializer, so the user row exists before the constructor's
        /// claims name its id.
        /// </summary>
        public static readonly string ManagerId = TestData.AddUser(TestData.Unique("manager")).GetAwaiter().GetResult();
        public const string Account = "IR820540102680020817909002";
        public const string Intermediary = "IR060120000000000000001234";

        public Manager() : base(("clientId", ClientId), ("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", ManagerId),
            ("name", ManagerId), ("scope", "users.manage"))
        {
            // The client carries the account and intermediary claims that the source IBAN and
            // deposit endpoints read.
            TestData.AddClient(ClientId, "old-secret", ("Accounts", Account), ("IntermediaryAcc", Intermediary)).GetAwaiter().GetResult();
        }
    }

    private readonly Manager _factory;
    private readonly HttpClient _client;

    public UserTests(Manager factory)
    {
        _factory = factory;
        _client = factory.CreateClient();
    }

    [Fact]
    public async Task Save_creates_a_user_named_by_national_code_with_one_client_and_its_scopes()
    {
        var code = NationalCode();
        // A null id means a new user; the national code becomes its user name.
        var id = (await Result(await Send(HttpMethod.Post, "users", Body(null, code, reports: true, write: true)))).GetProperty("id").GetString();

        // A new user has no password until one is generated.
        Assert.Equal(code, await TestData.Scalar("SELECT user_name FROM users WHERE id = @id AND password_hash IS NULL", ("@id", id)));
        // Each permission flag set in the body becomes one scope claim, beside the manager's
        // clientId.
        Assert.Equal($"clientId:{Manager.ClientId} scope:payment-orders.write scope:reports.view", await Claims(id));
    }

    [Fact]
    public async Task Save_updates_the_callers_user_keeping_one_client_and_setting_or_removing_scopes()
    {
        var id = await TestData.AddUser(NationalCode(), ("clientId", Manager.ClientId), ("scope", "reports.view"));

        // Only confirm is set, so reports.view is removed and payment-orders.confirm is added.
        var response = await Send(HttpMethod.Post, "users", Body(id, NationalCode(), confirm: true));

        Assert.Equal(id, (await Result(response)).GetProperty("id").GetString());
        // The expected last name is the one Body always sends.
        Assert.Equal("رضایی", await TestData.Scalar("SELECT last_name FROM users WHERE id = @id", ("@id", id)));
        Assert.Equal($"clientId:{Manager.ClientId} scope:payment-orders.confirm", await Claims(id));
    }

    [Fact]
    public async Task Replacing_a_claim_changes_the_users_own_row_only()
    {
        var first = await TestData.AddUser(NationalCode(), ("scope", "reports.view"));
        var second = await TestData.AddUser(NationalCode(), ("scope", "reports.view"));
        using var scope = _factory.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();

        // Both users hold an identical claim, so the replacement must match by user as well as by
        // type and value.
        await users.ReplaceClaimAsync(await users.FindByIdAsync(second), new Claim("scope", "reports.view"), new Claim("scope", "payment-orders.confirm"));

        // Compared as a tuple so one assertion covers both rows.
        Assert.Equal(("scope:reports.view", "scope:payment-orders.confirm"), (await Claims(first), await Claims(second)));
    }

    [Fact]
    public async Task Save_refuses_another_clients_user_and_a_body_the_validators_refuse()
    {
        var other = await TestData.AddUser(NationalCode(), ("clientId", TestData.Unique("other")));

        // A user of another client answers 404 through this client's route.
        Assert.Equal(HttpStatusCode.NotFound, (await Send(HttpMethod.Post, "users", Body(other, NationalCode()))).StatusCode);
        // "1234567890" fails the check digit. Weights 10 down to 2 on 123456789 sum to 210, and
        // 210 % 11 = 1, so the last digit must be 1, not 0.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await Send(HttpMethod.Post, "users", Body(null, "1234567890"))).StatusCode);
    }

    [Fact]
    public async Task Get_user_gives_permission_flags_and_hides_missing_or_another_clients_users()
    {
        var id = await TestData.AddUser(NationalCode(), ("clientId", Manager.ClientId), ("scope", "payment-orders.confirm"));
        var other = await TestData.AddUser(NationalCode(), ("clientId", TestData.Unique("other")));

        var user = await Result(await Send(HttpMethod.Get, "users/" + id));

        Assert.True(user.GetProperty("canConfirmPaymentOrder").GetBoolean());
        Assert.False(user.GetProperty("canViewReports").GetBoolean());
        Assert.Equal(HttpStatusCode.NotFound, (await Send(HttpMethod.Get, "users/" + other)).StatusCode);
        // An unknown id and another client's user both answer 404, so the two cannot be told
        // apart.
        Assert.Equal(HttpStatusCode.NotFound, (await Send(HttpMethod.Get, "users/" + Guid.NewGuid())).StatusCode);
    }

    [Fact]
    public async Task Status_is_read_and_set()
    {
        var id = await TestData.AddUser(NationalCode(), ("clientId", Manager.ClientId));

        Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Put, $"users/{id}/status", new { IsEnabled = false })).StatusCode);

        // The GET must read back the value the PUT set.
        Assert.False((await Result(await Send(HttpMethod.Get, $"users/{id}/status"))).GetProperty("isEnabled").GetBoolean());
    }

    [Fact]
    public async Task New_password_is_one_identity_accepts_and_is_stored_hashed()
    {
        var id = await TestData.AddUser(NationalCode(), ("clientId", Manager.ClientId));

        // Two resets in a row; the stored hash must verify the second password.
        var first = (await Result(await Send(HttpMethod.Put, $"users/{id}/password/new"))).GetProperty("newPassword").GetString();
        var second = (await Result(await Send(HttpMethod.Put, $"users/{id}/password/new"))).GetProperty("newPassword").GetString();

        var hash = (string)await TestData.Scalar("SELECT password_hash FROM users WHERE id = @id", ("@id", id));
        Assert.NotEqual(first, second);
        // Verified with ASP.NET Core Identity's default hasher, which shows the stored value is a
        // hash of the password rather than the password itself.
        Assert.Equal(PasswordVerificationResult.Success, new PasswordHasher<AppUser>().VerifyHashedPassword(null, hash, second));
    }

    [Fact]
    public async Task Client_secret_is_replaced_only_when_the_current_one_matches()
    {
        // The wrong secret is tried first, because after the successful call "old-secret" no
        // longer matches.
        var wrong = await Send(HttpMethod.Put, "secret/new", new { CurrentClientSecret = "wrong" });
        var secret = (await Result(await Send(HttpMethod.Put, "secret/new", new { CurrentClientSecret = "old-secret" }))).GetProperty("secret").GetString();

        Assert.Equal(HttpStatusCode.UnprocessableEntity, wrong.StatusCode);
        // The stored value is the SHA-256 of the returned secret, computed with IdentityServer4's
        // Sha256 extension.
        Assert.Equal(secret.Sha256(), await TestData.Scalar("SELECT s.value FROM client_secret s JOIN clients c ON c.id = s.client_id WHERE c.client_id = @c",
            ("@c", Manager.ClientId)));
    }

    [Fact]
    public async Task Source_ibans_and_deposits_come_from_the_clients_account_claims()
    {
        var ibans = await Result(await Send(HttpMethod.Get, "users/source-ibans"));
        var deposits = await Result(await Send(HttpMethod.Get, "users/deposits"));

        Assert.Equal(new[] { Manager.Account }, ibans.EnumerateArray().Select(x => x.GetString()));
        // Each deposit is checked as an iban:depositNumber pair. The response is sorted, and the
        // expected pairs are written in that order.
        Assert.Equal(new[] { $"{Manager.Intermediary}:1234", $"{Manager.Account}:20817909002" },
            deposits.EnumerateArray().Select(x => x.GetProperty("iban").GetString() + ":" + x.GetProperty("depositNumber").GetString()).Order());
    }

    private async Task<HttpResponseMessage> Send(HttpMethod method, string path, object body = null)
    {
        // Every path lies under the manager's client; a body, when given, is sent as JSON.
        var request = new HttpRequestMessage(method, $"/api/v1/clients/{Manager.ClientId}/{path}") { Content = body == null ? null : JsonContent.Create(body) };
        if (method != HttpMethod.Get)
        {
            // The token is fetched fresh for each write, because the program refuses
            // state-changing requests without it.
            var current = await Result(await _client.GetAsync("/api/v1/users/current"));
            request.Headers.Add("X-AntiForgery-Token", current.GetProperty("csrfToken").GetString());
        }

        return await _client.SendAsync(request);
    }

    private static async Task<JsonElement> Result(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        // On failure, the response body becomes the assertion message.
        Assert.True(response.IsSuccessStatusCode, text);
        return JsonDocument.Parse(text).RootElement.GetProperty("result");
    }

    private static object Body(string id, string nationalCode, bool reports = false, bool confirm = false, bool write = false) => new
    {
        Id = id, FirstName = "علی", LastName = "رضایی", NationalCode = nationalCode, MobileNumber = "09121234567", Email = "a@example.com",
        CanViewReports = reports, CanConfirmPaymentOrder = confirm, CanAddOrEditPaymentOrder = write
    };

    /// <summary>
    /// Folds claims into type:value pairs sorted by type, then value, joined by spaces, for example
    /// "clientId:X scope:payment-orders.write scope:reports.view".
    /// </summary>
    private static async Task<string> Claims(string userId) => (string)await TestData.Scalar(
        "SELECT GROUP_CONCAT(CONCAT(claim_type, ':', claim_value) ORDER BY claim_type, claim_value SEPARATOR ' ') FROM user_claims WHERE user_id = @id", ("@id", userId));

    /// <summary>
    /// A random national code with its check digit.
    /// </summary>
    private static string NationalCode()
    {
        // Next excludes its upper bound, so the result always has nine digits with a nonzero first
        // digit.
        var digits = Random.Shared.Next(100_000_000, 999_999_999).ToString();
        // Digit i is weighted 10 - i, from 10 down to 2. For example, 123456789 gives 210, and 210
        // % 11 = 1.
        var remainder = digits.Select((d, i) => (d - '0') * (10 - i)).Sum() % 11;
        // A remainder of 0 or 1 is itself the check digit. Remainders 2 to 10 give 11 - remainder,
        // from 9 down to 1, so the code is always ten digits.
        return digits + (remainder < 2 ? remainder : 11 - remainder);
    }
}
