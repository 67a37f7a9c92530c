// Stand-in for the OpenID Connect sign-in service: discovery, JWKS, authorize (no password screen), token, userinfo, end-session.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace OutsideServices;

public static class AuthServer
{
    private record Grant(string ClientId, string RedirectUri, string UserId, string Nonce, string Scope, string Challenge, string ChallengeMethod, DateTime Expires);

    private static readonly ConcurrentDictionary<string, Grant> Codes = new();

    public static void MapAuthServer(this WebApplication app)
    {
        var config = app.Configuration;
        var key = app.Services.GetRequiredService<RsaSecurityKey>();

        app.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
        {
            var issuer = Issuer(request);
            return new
            {
                issuer,
                jwks_uri = issuer + "/.well-known/openid-configuration/jwks",
                authorization_endpoint = issuer + "/connect/authorize",
                token_endpoint = issuer + "/connect/token",
                userinfo_endpoint = issuer + "/connect/userinfo",
                end_session_endpoint = issuer + "/connect/endsession",
                response_types_supported = new[] { "code" },
                response_modes_supported = new[] { "form_post", "query" },
                subject_types_supported = new[] { "public" },
                id_token_signing_alg_values_supported = new[] { "RS256" },
                code_challenge_methods_supported = new[] { "plain", "S256" },
                token_endpoint_auth_methods_supported = new[] { "client_secret_basic", "client_secret_post" }
            };
        });

        app.MapGet("/.well-known/openid-configuration/jwks", () =>
        {
            var p = key.Rsa.ExportParameters(false);
            return new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = key.KeyId, n = Base64UrlEncoder.Encode(p.Modulus), e = Base64UrlEncoder.Encode(p.Exponent) } } };
        });

        // Signs in the user the Auth:UserName setting names and hands the client a one-time code.
        app.MapGet("/connect/authorize", async (HttpRequest request) =>
        {
            var q = request.Query;
            // A wrong client_id or a response_type other than code gives a 400 problem page here,
            // whereas OAuth 2.0 reports such request errors back to the redirect_uri as an error
            // parameter when that URI is valid.
            if (q["client_id"] != config["Auth:ClientId"] || q["response_type"] != "code")
                return Results.Problem("unknown client_id or unsupported response_type", statusCode: 400);
            var user = (await config.Rows("Identity", "SELECT id FROM users WHERE user_name = @p0", config["Auth:UserName"])).FirstOrDefault();
            if (user == null)
                return Results.Problem($"no user named {config["Auth:UserName"]} in the identity store", statusCode: 400);

            var code = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
            // The redirect_uri is stored as sent and later compared only with the token request,
            // whereas OpenID Connect requires it to match exactly a URI registered for the client,
            // and this stub keeps no such list.
            Codes[code] = new Grant(q["client_id"], q["redirect_uri"], (string)user[0], q["nonce"], q["scope"], q["code_challenge"], q["code_challenge_method"], DateTime.UtcNow.AddMinutes(5));
            var answer = new Dictionary<string, string> { ["code"] = code, ["scope"] = q["scope"], ["state"] = q["state"] }.Where(x => x.Value != null).ToList();
            if (q["response_mode"] != "form_post")
                return Results.Redirect(QueryHelpers.AddQueryString(q["redirect_uri"], answer));
            var fields = string.Concat(answer.Select(x => $"<input type='hidden' name='{x.Key}' value='{WebUtility.HtmlEncode(x.Value)}'/>"));
            return Results.Content($"<html><body onload='document.forms[0].submit()'><form method='post' action='{WebUtility.HtmlEncode(q["redirect_uri"])}'>{fields}<noscript><button>Continue</button></noscript></form></body></html>", "text/html");
        });

        app.MapPost("/connect/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var (clientId, secret) = ClientCredentials(request, form);
            var issuer = Issuer(request);
            switch (form["grant_type"].ToString())
            {
                case "authorization_code":
                    if (clientId != config["Auth:ClientId"] || secret != config["Auth:ClientSecret"])
                        return Error("invalid_client");
                    if (!Codes.TryRemove(form["code"].ToString(), out var grant) || grant.ClientId != clientId || grant.RedirectUri != form["redirect_uri"]
                        || grant.Expires < DateTime.UtcNow || !PkceHolds(grant, form["code_verifier"]))
                        return Error("invalid_grant");
                    // The id token names the user and the client it acts for; the program's claims transformer adds the rest from the stores.
                    var idClaims = (await UserClaims(config, grant.UserId)).Where(c => c.Type is "name" or "clientId").Append(new Claim("sub", grant.UserId)).ToList();
                    if (grant.Nonce != null)
                        idClaims.Add(new Claim("nonce", grant.Nonce));
                    return Results.Json(new
                    {
                        id_token = Sign(key, issuer, clientId, idClaims),
                        access_token = Sign(key, issuer, null, Scopes(grant.Scope).Append(new Claim("sub", grant.UserId)).Append(new Claim("client_id", clientId))),
                        token_type = "Bearer",
                        expires_in = 3600,
                        scope = grant.Scope
                    });
                case "client_credentials":
                    // Secrets are stored as base64 SHA-256 of the plain secret.
                    var client = (await config.Rows("ClientConfiguration",
                        @"SELECT c.id, c.client_claims_prefix FROM clients c JOIN client_secret s ON s.client_id = c.id
                          WHERE c.client_id = @p0 AND c.enabled AND s.value = @p1 AND (s.expiration IS NULL OR s.expiration > UTC_TIMESTAMP())",
                        clientId, Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(secret ?? ""))))).FirstOrDefault();
                    if (client == null)
                        return Error("invalid_client");
                    var scope = string.IsNullOrWhiteSpace(form["scope"]) ? config["Auth:ApiScope"] : form["scope"].ToString();
                    var claims = (await config.Rows("ClientConfiguration", "SELECT type, value FROM client_claim WHERE client_id = @p0", client[0]))
                        .Select(c => new Claim((string)client[1] + c[0], (string)c[1]))
                        .Concat(Scopes(scope)).Append(new Claim("client_id", clientId));
                    return Results.Json(new { access_token = Sign(key, issuer, null, claims), token_type = "Bearer", expires_in = 3600, scope });
                default:
                    return Error("unsupported_grant_type");
            }
        });

        app.MapMethods("/connect/userinfo", new[] { "GET", "POST" }, async (ClaimsPrincipal principal) =>
        {
            var sub = principal.FindFirstValue("sub");
            var claims = (await UserClaims(config, sub)).Append(new Claim("sub", sub));
            return claims.GroupBy(c => c.Type).ToDictionary(g => g.Key, g => g.Count() == 1 ? (object)g.First().Value : g.Select(c => c.Value));
        }).RequireAuthorization(p => p.RequireClaim("sub"));

        // Any post_logout_redirect_uri is followed and neither an id_token_hint nor a session is
        // checked, whereas OpenID Connect RP-initiated logout redirects only to URIs registered
        // for the client.
        app.MapGet("/connect/endsession", (string post_logout_redirect_uri, string state) =>
            post_logout_redirect_uri == null ? Results.Text("Signed out.")
                : Results.Redirect(state == null ? post_logout_redirect_uri : QueryHelpers.AddQueryString(post_logout_redirect_uri, "state", state)));
    }

    private static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    /// <summary>
    /// Every token error, invalid_client included, is a 400 here, whereas OAuth 2.0 answers a
    /// failed client that authenticated through the Authorization header with a 401 and a
    /// WWW-Authenticate header.
    /// </summary>
    private static IResult Error(string error) => Results.Json(new { error }, statusCode: 400);

    private static IEnumerable<Claim> Scopes(string scope) =>
        (scope ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => new Claim("scope", s));

    // client_secret_basic (form-url-encoded id and secret in a Basic header) or client_secret_post.
    private static (string, string) ClientCredentials(HttpRequest request, IFormCollection form)
    {
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            return (form["client_id"], form["client_secret"]);
        var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..])).Split(':', 2);
        return (WebUtility.UrlDecode(pair[0]), WebUtility.UrlDecode(pair.ElementAtOrDefault(1)));
    }

    private static bool PkceHolds(Grant grant, string verifier) =>
        grant.Challenge == null || verifier != null && grant.Challenge ==
        (grant.ChallengeMethod == "S256" ? Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) : verifier);

    private static async Task<IEnumerable<Claim>> UserClaims(IConfiguration config, string userId) =>
        (await config.Rows("Identity",
            "SELECT 'name', user_name FROM users WHERE id = @p0 UNION ALL SELECT claim_type, claim_value FROM user_claims WHERE user_id = @p0", userId))
        .Select(c => new Claim((string)c[0], (string)c[1] ?? ""));

    private static string Sign(RsaSecurityKey key, string issuer, string audience, IEnumerable<Claim> claims) =>
        new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = issuer,
            Audience = audience,
            Subject = new ClaimsIdentity(claims),
            SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.RsaSha256)
        });
}
