/*
 * Loads application configuration from a database row that holds a JSON document.
 * AddEntityFramework registers an EntityFrameworkConfigurationSource, whose Build creates the
 * provider. The provider's LoadData builds a short-lived AppConfigurationStoreDbContext through
 * OptionsAction, reads the row whose key equals StorageKey and parses its value as JSON. Load then
 * adds DefaultValues for keys that the document did not supply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using System.Threading.Tasks;
using Api.Infrastructure.Configuration.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Api.Infrastructure.Data.EntityFramework.AppConfiguration;

/// <summary>
/// One stored configuration document: a JSON object keyed by "applicationId:environment".
/// </summary>
[Table("app_configurations")]
public class AppConfigurationEntry
{
    /// <summary>
    /// The key column holds the whole storage key in at most 200 characters, so one row stores one
    /// complete document.
    /// </summary>
    [Key]
    [MaxLength(200)]
    [Column("key")]
    public string Key { get; set; }

    [Column("value")]
    public string Value { get; set; }
}

public class AppConfigurationStoreDbContext : DbContext
{
    public AppConfigurationStoreDbContext(DbContextOptions<AppConfigurationStoreDbContext> options) : base(options)
    {
    }

    public DbSet<AppConfigurationEntry> Configurations { get; set; }
}

public class EntityFrameworkConfigurationSource : JsonConfigurationSource
{
    public Action<DbContextOptionsBuilder> OptionsAction { get; set; }

    /// <summary>
    /// Values kept where the stored document has no value of the same key.
    /// </summary>
    public IDictionary<string, string> DefaultValues { get; set; }

    public override IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        return new EntityFrameworkConfigurationProvider(this);
    }
}

public class EntityFrameworkConfigurationProvider : JsonConfigurationProvider
{
    private readonly EntityFrameworkConfigurationSource _source;

    public EntityFrameworkConfigurationProvider(EntityFrameworkConfigurationSource source) : base(source)
    {
        _source = source;
    }

    public override async Task<JsonDocument> LoadData()
    {
        try
        {
            var builder = new DbContextOptionsBuilder<AppConfigurationStoreDbContext>();
            // OptionsAction runs on every load and configures the provider and connection; the
            // context built from it is disposed when LoadData ends.
            _source.OptionsAction(builder);
            await using var context = new AppConfigurationStoreDbContext(builder.Options);
            var entry = await context.Configurations.AsNoTracking().FirstOrDefaultAsync(x => x.Key == _source.StorageKey);

            // A missing row and a null value both give a null document rather than an error.
            return entry?.Value == null ? null : JsonDocument.Parse(entry.Value, JsonConfigurationParser.JsonDocumentOptions);
        }
        catch (Exception e) when (_source.OnLoadException != null)
        {
            _source.OnLoadException(e);
            return null;
        }
    }

    public override void Load()
    {
        base.Load();
        // TryAdd keeps stored values. For example, with a document holding A = 1 and defaults A =
        // 0 and B = 2, Data ends with A = 1 and B = 2. A null DefaultValues adds nothing.
        foreach (var (key, value) in _source.DefaultValues ?? new Dictionary<string, string>())
        {
            Data.TryAdd(key, value);
        }
    }
}

public static class EntityFrameworkConfigurationExtensions
{
    public static IConfigurationBuilder AddEntityFramework(this IConfigurationBuilder builder, Action<DbContextOptionsBuilder> optionsAction,
        string storageKey, string basePath = null, IDictionary<string, string> defaultValues = null, Action<Exception> onLoadException = null)
    {
        return builder.Add(new EntityFrameworkConfigurationSource
        {
            OptionsAction = optionsAction,
            StorageKey = storageKey,
            BasePath = basePath,
            DefaultValues = defaultValues,
            OnLoadException = onLoadException
        });
    }
}
