using System.Net;
using System.Text;
using Xunit;

namespace BackEnd.Tests.App;

public class StartTests : IClassFixture<StartTests.SignedIn>
{
    public class SignedIn : AppFactory
    {
        public SignedIn() : base(("clientId", "start-tests"), ("name", "start-tests"))
        {
            TestData.Execute("DELETE FROM clients WHERE client_id = 'start-tests'").GetAwaiter().GetResult();
            TestData.AddClient("start-tests", "secret").GetAwaiter().GetResult();
        }
    }

    private readonly HttpClient _client;

    public StartTests(SignedIn factory)
    {
        _client = factory.CreateClient();
    }

    [Fact]
    public async Task Health_answers_as_a_whole_per_tag_and_per_item()
    {
        var all = await _client.GetAsync("/healthz");
        Assert.Contains("\"Self\"", await all.Content.ReadAsStringAsync());

        // "network" (the ping item) and "Network" (the settings' TCP items) are one tag.
        var tag = await _client.GetAsync("/healthz/tags/network");
        Assert.Equal(HttpStatusCode.OK, tag.StatusCode);
        var tagged = await tag.Content.ReadAsStringAsync();
        Assert.Contains("\"InternetConnectivity\"", tagged);
        Assert.Contains("\"Redis\"", tagged);
        Assert.DoesNotContain("\"Self\"", tagged);

        var item = await _client.GetAsync("/healthz/items/InternetConnectivity");
        Assert.Equal(HttpStatusCode.OK, item.StatusCode);
        Assert.DoesNotContain("\"Self\"", await item.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Swagger_document_and_ui_are_served()
    {
        var doc = await _client.GetStringAsync("/swagger/v1/swagger.json");
        Assert.Contains("/api/v1/reasons", doc);
        Assert.Contains("OAuth2", doc);

        var ui = await _client.GetAsync("/swagger/index.html");
        Assert.Equal(HttpStatusCode.OK, ui.StatusCode);
    }

    [Fact]
    public async Task Client_diagnostics_log_json_lines_and_refuse_other_text()
    {
        var ok = await _client.PostAsync("/diagnostics/client", new StringContent("{\"a\":1}\n{\"b\":2}", Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.OK, ok.StatusCode);

        var bad = await _client.PostAsync("/diagnostics/client", new StringContent("not json", Encoding.UTF8, "text/plain"));
        Assert.False(bad.IsSuccessStatusCode);
    }

    [Fact]
    public async Task Reasons_are_wrapped_and_access_denied_is_plain()
    {
        var reasons = await _client.GetStringAsync("/api/v1/reasons");
        Assert.Contains("\"statusCode\":200", reasons);
        Assert.Contains("SALA", reasons);

        var denied = await _client.GetStringAsync("/api/v1/Home/AccessDenied");
        Assert.Equal("عدم دسترسی", denied);
    }

    [Fact]
    public async Task Calls_without_sign_in_are_refused()
    {
        using var anonymous = new AppFactory();
        var client = anonymous.CreateClient(new() { AllowAutoRedirect = false });

        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/v1/reasons")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/v1/Home/AccessDenied")).StatusCode);
    }
}
