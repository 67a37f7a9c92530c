using IdentityServer4.Models;
using MySqlConnector;

namespace BackEnd.Tests.App;

/// <summary>
/// Rows of the outside-owned tables (the `cartable` database the program and the stand-in
/// servers share), written with parameters. Every caller passes its own unique ids.
/// </summary>
public static class TestData
{
    public const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=cartable;User ID=backend;Password=backend";

    public static string Unique(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N")[..10];

    public static Task Execute(string sql, params (string Name, object Value)[] parameters) => Scalar(sql, parameters);

    public static async Task<object> Scalar(string sql, params (string Name, object Value)[] parameters)
    {
        await using var connection = new MySqlConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = new MySqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }

        return await command.ExecuteScalarAsync();
    }

    /// <summary>
    /// A client with its SHA-256 secret, the plain secret as its "ClientSecret" property, and claims.
    /// </summary>
    public static async Task AddClient(string clientId, string secret, params (string Type, string Value)[] claims)
    {
        var id = Convert.ToInt32(await Scalar("INSERT INTO clients (client_id, client_name, protocol_type) VALUES (@c, @c, 'oidc'); SELECT LAST_INSERT_ID();",
            ("@c", clientId)));
        await Execute("INSERT INTO client_secret (client_id, value, type) VALUES (@id, @v, 'SharedSecret')", ("@id", id), ("@v", secret.Sha256()));
        await Execute("INSERT INTO client_property (client_id, `key`, value) VALUES (@id, 'ClientSecret', @v)", ("@id", id), ("@v", secret));
        foreach (var (type, value) in claims)
        {
            await Execute("INSERT INTO client_claim (client_id, type, value) VALUES (@id, @t, @v)", ("@id", id), ("@t", type), ("@v", value));
        }
    }

    /// <summary>
    /// A user (user name = national code) with claims; returns its id.
    /// </summary>
    public static async Task<string> AddUser(string userName, params (string Type, string Value)[] claims)
    {
        var id = Guid.NewGuid().ToString();
        await Execute("INSERT INTO users (id, user_name, normalized_user_name, national_code, first_name, last_name, lockout_enabled, email_confirmed, " +
                      "mobile_number_confirmed, multi_factor_authentication_enabled, access_failed_count, logon_enabled, security_stamp) " +
                      "VALUES (@id, @u, UPPER(@u), @u, 'Test', @u, 0, 0, 0, 0, 0, 1, @s)",
            ("@id", id), ("@u", userName), ("@s", Guid.NewGuid().ToString()));
        foreach (var (type, value) in claims)
        {
            await Execute("INSERT INTO user_claims (user_id, claim_type, claim_value) VALUES (@id, @t, @v)", ("@id", id), ("@t", type), ("@v", value));
        }

        return id;
    }
}
