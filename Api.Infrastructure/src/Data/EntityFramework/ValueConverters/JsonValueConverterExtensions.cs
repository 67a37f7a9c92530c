/*
 * Adds HasJsonConversion, which maps a property of any type to a JSON text column using
 * System.Text.Json default settings.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Api.Infrastructure.Data.EntityFramework.ValueConverters;

public static class JsonValueConverterExtensions
{
    /// <summary>
    /// Stores the value as JSON text; changes inside it are found by comparing the JSON.
    /// </summary>
    public static PropertyBuilder<T> HasJsonConversion<T>(this PropertyBuilder<T> builder)
    {
        // The comparer treats two values as equal when their JSON text is equal and hashes that
        // text. It takes snapshots by a serialize-then-deserialize round trip, so in-place edits
        // to a nested object are detected as changes on save.
        builder.HasConversion(
            v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null),
            v => JsonSerializer.Deserialize<T>(v, (JsonSerializerOptions)null),
            new ValueComparer<T>(
                (a, b) => JsonSerializer.Serialize(a, (JsonSerializerOptions)null) == JsonSerializer.Serialize(b, (JsonSerializerOptions)null),
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null).GetHashCode(),
                v => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(v, (JsonSerializerOptions)null), (JsonSerializerOptions)null)));
        return builder;
    }
}
