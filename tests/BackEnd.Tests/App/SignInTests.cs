/*
 * Signs in through the program's real cookie and OpenID Connect setup against a separate auth
 * server, replaying what a browser does. Each test first recreates the auth server's user with
 * chosen claims. A Browser then opens the home page, follows every redirect and posts the auth
 * server's self-posting form, recording each path it visits. The tests check the visited path
 * sequence, the claims merged from the user and the client, client tokens, the antiforgery token,
 * sign-out, and the refusal of a user with no client. The Browser holds the program's cookies
 * itself so it can drop them as a browser would.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace BackEnd.Tests.App;

/// <summary>
/// The program's own cookie and OpenID Connect providers against the stand-in auth server on
/// 127.0.0.1:5100, which signs in the user its Auth:UserName setting names.
/// </summary>
public class SignInTests : IClassFixture<SignInTests.SignInApp>
{
    private const string UserName = "0012345678";
    private const string ProgramAddress = "http://127.0.0.1:5000"; // WellKnownOptions, so the auth server's redirects name it

    public class SignInApp : AppFactory
    {
        /// <summary>
        /// Only this client gets the reports.view claim. The other client exists so the token
        /// endpoint can be asked for a client the user does not hold.
        /// </summary>
        public readonly string ClientId = TestData.Unique("signin");
        public readonly string OtherClientId = TestData.Unique("signin-other");

        public SignInApp()
        {
            TestData.AddClient(ClientId, "secret-" + ClientId, ("scope", "reports.view")).GetAwaiter().GetResult();
            TestData.AddClient(OtherClientId, "secret-" + OtherClientId).GetAwaiter().GetResult();
        }
    }

    private readonly SignInApp _app;

    public SignInTests(SignInApp app)
    {
        _app = app;
    }

    [Fact]
    public async Task Sign_in_through_the_auth_server_brings_the_users_claims_and_the_clients_claims()
    {
        // The user holds users.manage while reports.view comes from the client row, so the current
        // user's scopes must show both.
        var (browser, home) = await SignIn(("clientId", _app.ClientId), ("scope", "users.manage"));

        Assert.Equal(HttpStatusCode.OK, home.StatusCode);
        // Visited keeps paths only. The anonymous home redirects to authorization, the auth
        // server's form posts to the callback, and the callback sends the browser home.
        Assert.Equal(new[] { "/", "/connect/authorize", "/signin-oidc", "/" }, browser.Visited);
        var me = await browser.Result("/api/v1/users/current");
        // Sorted before comparing, since these tests fix no order for the merged scopes.
        Assert.Equal(new[] { "reports.view", "users.manage" }, me.GetProperty("scopes").EnumerateArray().Select(x => x.GetString()).Order());
        Assert.Equal(_app.ClientId, me.GetProperty("clients")[0].GetProperty("key").GetString());
    }

    [Fact]
    public async Task Logout_signs_out_through_the_end_session_and_change_password_redirects()
    {
        var (browser, _) = await SignIn(("clientId", _app.ClientId));

        // Send is used instead of Open, so the redirect is observed rather than followed.
        var change = await browser.Send(HttpMethod.Get, "/change-password");
        Assert.Equal("http://127.0.0.1:5100/account/change-password", change.Headers.Location?.ToString());

        // Cleared so the assertion below covers only the sign-out path.
        browser.Visited.Clear();
        // Without submitForms the loop stops at the authorization page, which is why the expected
        // list ends there.
        await browser.Open("/logout");
        // Back home, where the anonymous caller is sent to sign in again.
        Assert.Equal(new[] { "/logout", "/connect/endsession", "/signout-callback-oidc", "/", "/connect/authorize" }, browser.Visited);
        Assert.False(browser.HasCookie(".AspNetCore.CookieDefault"));
        Assert.Equal(HttpStatusCode.Unauthorized, (await browser.Send(HttpMethod.Get, "/api/v1/users/current")).StatusCode);
    }

    [Fact]
    public async Task Client_token_is_issued_for_a_client_of_the_user_only()
    {
        var (browser, _) = await SignIn(("clientId", _app.ClientId));

        var token = await browser.Send(HttpMethod.Get, $"/api/v1/clients/{_app.ClientId}/token");
        Assert.Equal(HttpStatusCode.OK, token.StatusCode);
        // The JWT payload is the middle dot-separated part, in base64url. Mapping '-' and '_' back
        // to '+' and '/' makes it plain base64.
        var payload = (await token.Content.ReadAsStringAsync()).Split('.')[1].Replace('-', '+').Replace('_', '/');
        // Pads to a multiple of four. A 10-character payload gets (4 - 2) % 4 = 2 '=' signs; a
        // 12-character one gets (4 - 0) % 4 = 0.
        var claims = JsonDocument.Parse(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='))).RootElement;
        Assert.Equal(_app.ClientId, claims.GetProperty("client_id").GetString());

        // The user's clientId claim names only the first client, so asking for the other one
        // answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await browser.Send(HttpMethod.Get, $"/api/v1/clients/{_app.OtherClientId}/token")).StatusCode);
    }

    [Fact]
    public async Task Current_user_has_name_clients_and_an_antiforgery_token_the_program_accepts()
    {
        var (browser, _) = await SignIn(("clientId", _app.ClientId), ("scope", "users.manage"));

        var me = await browser.Result("/api/v1/users/current");
        // The auth server builds the display name from the user name.
        Assert.Equal("Test " + UserName, me.GetProperty("name").GetString());
        Assert.Equal(_app.ClientId, me.GetProperty("clients")[0].GetProperty("value").GetString());

        // A state-changing call: refused without the token, let through to the action (a wrong current secret) with it.
        var body = "{\"currentClientSecret\":\"wrong\"}";
        var url = $"/api/v1/clients/{_app.ClientId}/secret/new";
        Assert.Equal(HttpStatusCode.BadRequest, (await browser.Send(HttpMethod.Put, url, new StringContent(body, Encoding.UTF8, "application/json"))).StatusCode);
        // The token comes from the current user's csrfToken and goes in the X-AntiForgery-Token
        // header. The 422 shows the request reached the action, which then refused the wrong
        // secret.
        var withToken = await browser.Send(HttpMethod.Put, url, new StringContent(body, Encoding.UTF8, "application/json"), me.GetProperty("csrfToken").GetString());
        Assert.Equal(HttpStatusCode.UnprocessableEntity, withToken.StatusCode);
    }

    [Fact]
    public async Task A_user_with_no_client_id_is_refused()
    {
        // No clientId claim is given, so the user holds only a scope.
        var (browser, home) = await SignIn(("scope", "users.manage"));

        // The SPA fallback answers under the fallback policy, the controllers under the default policy.
        Assert.Equal(HttpStatusCode.Forbidden, home.StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await browser.Send(HttpMethod.Get, "/api/v1/reasons")).StatusCode);
    }

    /// <summary>
    /// Makes the stand-in's user (only one row of its name) with the given claims and signs in as a browser does.
    /// </summary>
    private async Task<(Browser, HttpResponseMessage)> SignIn(params (string Type, string Value)[] claims)
    {
        // Claims are deleted before their users, because the join needs the users rows to find
        // them. Only one user of this name may exist, and each sign-in relies on that.
        await TestData.Execute("DELETE c FROM user_claims c JOIN users u ON u.id = c.user_id WHERE u.user_name = @u; DELETE FROM users WHERE user_name = @u",
            ("@u", UserName));
        await TestData.AddUser(UserName, claims);
        var browser = new Browser(_app);
        // Forms are posted so the whole sign-in runs to its end. The returned response is the
        // final page after the last redirect.
        return (browser, await browser.Open("/", submitForms: true));
    }

    /// <summary>
    /// A browser: the program's address goes to the test server, others to the outside servers; it
    /// keeps the program's cookies (Secure ones too, as browsers do on 127.0.0.1), follows redirects
    /// and, when asked, posts the auth server's self-posting form.
    /// </summary>
    private sealed class Browser
    {
        /// <summary>
        /// Created with redirects and cookie handling off, so every hop and every cookie passes
        /// through Send.
        /// </summary>
        private readonly HttpClient _program;
        /// <summary>
        /// Its handler keeps the auth server's cookies on its own. Redirects are left to Open so
        /// each hop is recorded.
        /// </summary>
        private readonly HttpClient _outside = new(new HttpClientHandler { AllowAutoRedirect = false });
        private readonly Dictionary<string, string> _cookies = new();
        /// <summary>
        /// The last requested address; Open resolves relative Location headers against it.
        /// </summary>
        private Uri _current;

        public readonly List<string> Visited = new();

        public Browser(AppFactory factory)
        {
            _program = factory.CreateClient(new() { AllowAutoRedirect = false, HandleCookies = false });
        }

        /// <summary>
        /// Matches by prefix, so a cookie whose name adds any suffix to the given one also counts.
        /// </summary>
        public bool HasCookie(string name) => _cookies.Keys.Any(x => x.StartsWith(name));

        public async Task<HttpResponseMessage> Send(HttpMethod method, string url, HttpContent content = null, string antiforgeryToken = null)
        {
            // A relative url resolves against the program's address; an absolute one keeps its own
            // host.
            _current = new Uri(new Uri(ProgramAddress), url);
            Visited.Add(_current.AbsolutePath);
            // Only requests to the program's authority go to the test server. They are sent with a
            // relative address, since the factory's client supplies its own base address.
            var toProgram = _current.GetLeftPart(UriPartial.Authority) == ProgramAddress;
            var request = new HttpRequestMessage(method, toProgram ? new Uri(_current.PathAndQuery, UriKind.Relative) : _current) { Content = content };
            if (!toProgram)
            {
                // Outside requests carry none of the program's cookies and no antiforgery header.
                return await _outside.SendAsync(request);
            }

            // All held cookies go out together in one Cookie header.
            request.Headers.TryAddWithoutValidation("Cookie", string.Join("; ", _cookies.Select(x => x.Key + "=" + x.Value)));
            if (antiforgeryToken != null)
            {
                request.Headers.Add("X-AntiForgery-Token", antiforgeryToken);
            }

            var response = await _program.SendAsync(request);
            foreach (var cookie in response.Headers.TryGetValues("Set-Cookie", out var values) ? values : [])
            {
                // Only the name=value part before the first ';' counts. It is split at the first
                // '=' only, so values containing '=' stay whole.
                var pair = cookie.Split(';')[0].Split('=', 2);
                // An empty value is how a cookie gets cleared, so the cookie is dropped instead of
                // being kept empty.
                if (pair[1] == "")
                    _cookies.Remove(pair[0]);
                else
                    _cookies[pair[0]] = pair[1];
            }

            return response;
        }

        public async Task<HttpResponseMessage> Open(string url, bool submitForms = false)
        {
            var response = await Send(HttpMethod.Get, url);
            while (true)
            {
                // Each redirect becomes a GET resolved against the address just requested, and
                // Send records it in Visited.
                if (response.Headers.Location != null)
                {
                    response = await Send(HttpMethod.Get, new Uri(_current, response.Headers.Location).ToString());
                    continue;
                }

                var html = await response.Content.ReadAsStringAsync();
                // Matches the auth server's form markup exactly, single quotes included; any other
                // form is not posted.
                var form = Regex.Match(html, "<form method='post' action='([^']*)'>");
                if (!submitForms || !form.Success)
                {
                    return response;
                }

                // Hidden field values are HTML-decoded, then sent back form-encoded. The POST's
                // answer re-enters the loop, so its redirects are followed too.
                var fields = Regex.Matches(html, "name='([^']*)' value='([^']*)'")
                                  .ToDictionary(x => x.Groups[1].Value, x => WebUtility.HtmlDecode(x.Groups[2].Value));
                response = await Send(HttpMethod.Post, WebUtility.HtmlDecode(form.Groups[1].Value), new FormUrlEncodedContent(fields));
            }
        }

        public async Task<JsonElement> Result(string url)
        {
            var response = await Send(HttpMethod.Get, url);
            // Fails the test on any status but 200, then returns the "result" member of the
            // response envelope.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("result");
        }
    }
}
