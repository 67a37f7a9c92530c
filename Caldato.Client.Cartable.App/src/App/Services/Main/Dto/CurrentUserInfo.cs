namespace Caldato.Client.Cartable.App.App.Services.Main.Dto;

/// <summary>
/// What the front end needs of the signed-in user: display name, antiforgery request token,
/// scopes and the clients the user holds.
/// </summary>
public record CurrentUserInfo<TName, TToken, TScopes, TClients>(TName Name, TToken CsrfToken, TScopes Scopes, TClients Clients);
