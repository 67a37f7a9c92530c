/*
 * Tests two configuration sources by building a ConfigurationBuilder from each. One fetches a JSON
 * value over HTTP from a local server; the other reads a row of a MariaDB table through Entity
 * Framework. Each test uses a fresh random key, so rows and routes from other runs never match.
 * The last test checks that a failing source reports through its OnLoadException callback instead
 * of stopping Build.
 */
using Api.Infrastructure.Configuration.Api;
using Api.Infrastructure.Data.EntityFramework.AppConfiguration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using MySqlConnector;
using Xunit;

namespace BackEnd.Tests.Infrastructure;

public class ConfigurationSourceTests
{
    /// <summary>
    /// The database name is stripped off below so the database can be created first.
    /// </summary>
    private const string Database = "Server=127.0.0.1;Port=3306;User=backend;Password=backend;Database=backend_infra_tests";
    private static readonly ServerVersion MariaDb = ServerVersion.Parse("10.11-mariadb");

    /// <summary>
    /// Serves the value wrapped as {"value": ..., "lastUpdate": ...} only for the given key and
    /// X-Api-Key header; anything else gets 401.
    /// </summary>
    private static async Task<(WebApplication App, Uri Endpoint)> ServeAsync(string key, string apiKey, string json)
    {
        var (app, address) = await LocalServer.StartAsync(a => a.MapGet("/config/{name}", (string name, HttpRequest r) =>
            name == key && r.Headers["X-Api-Key"] == apiKey
                ? Results.Text($"{{\"value\": {json}, \"lastUpdate\": \"2024-01-01T00:00:00\"}}", "application/json")
                : Results.Unauthorized()));
        return (app, new Uri(address + "config/"));
    }

    [Fact]
    public async Task Api_source_gets_the_key_with_the_api_key_and_flattens_it_under_the_base_path()
    {
        var key = "cartable-" + Guid.NewGuid().ToString("N");
        var (app, endpoint) = await ServeAsync(key, "secret", "{\"Db\": {\"Hosts\": [\"a\", \"b\"], \"Port\": 3306}}");
        await using var _ = app;

        var config = new ConfigurationBuilder()
            .Add(new ApiConfigurationSource { ApiEndpointAddress = endpoint, StorageKey = key, ApiKey = "secret", BasePath = "App" })
            .Build();

        // Arrays flatten to index keys under BasePath, so the second host sits at App:Db:Hosts:1,
        // and numbers become strings.
        Assert.Equal("b", config["App:Db:Hosts:1"]);
        Assert.Equal("3306", config["App:Db:Port"]);
    }

    [Fact]
    public async Task Entity_framework_source_reads_the_row_of_its_key_and_keeps_defaults_it_lacks()
    {
        var key = $"app{Guid.NewGuid():N}:Production";
        // Connects without a database, since the test database may not exist yet.
        await using (var connection = new MySqlConnection(Database.Replace("Database=backend_infra_tests", "")))
        {
            await connection.OpenAsync();
            await using var command = new MySqlCommand(
                "CREATE DATABASE IF NOT EXISTS backend_infra_tests; " +
                "CREATE TABLE IF NOT EXISTS backend_infra_tests.app_configurations (`key` VARCHAR(200) PRIMARY KEY, `value` LONGTEXT); " +
                "INSERT INTO backend_infra_tests.app_configurations (`key`, `value`) VALUES (@key, @value)", connection);
            command.Parameters.AddWithValue("@key", key);
            // The stored value has a comment and a trailing comma, so the source must accept both.
            command.Parameters.AddWithValue("@value", "{\n // settings\n \"Name\": \"cartable\", \"Features\": [true, null],\n}");
            await command.ExecuteNonQueryAsync();
        }

        var config = new ConfigurationBuilder()
            .AddEntityFramework(o => o.UseMySql(Database, MariaDb), key,
                defaultValues: new Dictionary<string, string> { ["Name"] = "default", ["Healthz:Ping"] = "on" })
            .Build();

        // The stored row overrides the default Name, while Healthz:Ping, absent from the row,
        // keeps its default.
        Assert.Equal("cartable", config["Name"]);
        // true reads back as "True", and null as an empty string.
        Assert.Equal("True", config["Features:0"]);
        Assert.Equal("", config["Features:1"]);
        Assert.Equal("on", config["Healthz:Ping"]);
    }

    [Fact]
    public async Task Load_failures_reach_OnLoadException()
    {
        var key = "cartable-" + Guid.NewGuid().ToString("N");
        var (app, endpoint) = await ServeAsync(key, "secret", "{}");
        await using var _ = app;
        var errors = new List<Exception>();

        var config = new ConfigurationBuilder()
            .Add(new ApiConfigurationSource { ApiEndpointAddress = endpoint, StorageKey = key, ApiKey = "wrong", OnLoadException = errors.Add })
            .AddEntityFramework(o => o.UseMySql(Database.Replace("3306", "1"), MariaDb), "app:Production",
                defaultValues: new Dictionary<string, string> { ["Healthz:Ping"] = "on" }, onLoadException: errors.Add)
            .Build();

        // One error per source, and Build still completes with the defaults in place.
        Assert.Equal(2, errors.Count);
        Assert.Equal("on", config["Healthz:Ping"]);
    }
}
