namespace Caldato.Client.Cartable.App.App.Services.Main.Dto;

/// <summary>
/// A key and its display value, e.g. a client id and its name.
/// </summary>
public record KeyValue<TKey, TValue>(TKey Key, TValue Value);
