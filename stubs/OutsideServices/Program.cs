// Stand-in for the outside servers the program talks to (auth server, bulk payment API, deposit API, SMS gateway, SMTP sink), on one host.
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using MySqlConnector;

namespace OutsideServices;

public static class Program
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // The signing key is kept in a file, so a restart does not strand clients that cached the key set.
        var rsa = RSA.Create(2048);
        var keyFile = builder.Configuration["Auth:KeyFile"];
        if (File.Exists(keyFile))
            rsa.ImportFromPem(File.ReadAllText(keyFile));
        else
            File.WriteAllText(keyFile, rsa.ExportRSAPrivateKeyPem());
        var key = new RsaSecurityKey(rsa) { KeyId = Base64UrlEncoder.Encode(SHA256.HashData(rsa.ExportParameters(false).Modulus))[..16] };
        builder.Services.AddSingleton(key);
        builder.Services.AddProblemDetails();
        builder.Services.AddAuthentication().AddJwtBearer(o =>
        {
            o.MapInboundClaims = false;
            o.TokenValidationParameters = new TokenValidationParameters { IssuerSigningKey = key, ValidateIssuer = false, ValidateAudience = false };
        });
        builder.Services.AddAuthorization();
        builder.Services.AddHostedService<SmtpSink>();

        var app = builder.Build();
        app.UseStatusCodePages();
        // After the status-code pages, so a refused caller also gets a problem-details body.
        app.UseAuthorization();
        app.MapAuthServer();
        app.MapBulkPaymentApi();
        app.MapDepositApi();
        app.MapSmsGateway();
        app.MapGet("/api/v1/emails", () => SmtpSink.Received);
        app.Run();
    }

    /// <summary>Runs one statement (or several, separated by ';') with values bound to @p0, @p1, ... and returns the rows it reads.</summary>
    public static async Task<List<object[]>> Rows(this IConfiguration config, string db, string sql, params object[] values)
    {
        await using var connection = new MySqlConnection(config.GetConnectionString(db));
        await connection.OpenAsync();
        await using var command = new MySqlCommand(sql, connection);
        for (var i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue($"@p{i}", values[i]);
        await using var reader = await command.ExecuteReaderAsync();
        var rows = new List<object[]>();
        while (await reader.ReadAsync())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
        }
        return rows;
    }
}
