/*
 * Builds health check items from configuration. Each child of the given section names a kind in
 * its "Type" value, and the options' DiscriminatorsByKey maps that kind to a type. The
 * configuration binder then binds the child to that type. The child's key becomes the item's Name,
 * replacing any default, so the list holds one item per child in section order.
 */
using Api.Infrastructure.Extensions;
using Api.Infrastructure.HealthChecks.HealthChecks;

using Microsoft.Extensions.Configuration;

using System;
using System.Collections.Generic;

namespace Api.Infrastructure.HealthChecks.DataSources;

public class AppSettingsDataSource : IAppHealthCheckDataSource
{
    private readonly AppHealthCheckOptions _appHealthCheckOptions;
    private readonly IConfigurationSection _configurationSection;

    public AppSettingsDataSource(
        AppHealthCheckOptions appHealthCheckOptions,
        IConfigurationSection configurationSection)
    {
        _appHealthCheckOptions = appHealthCheckOptions ??
            throw new ArgumentNullException(nameof(appHealthCheckOptions));

        _configurationSection = configurationSection ??
            throw new ArgumentNullException(nameof(configurationSection));
    }

    public List<HealthCheckItem> Retrieve()
    {
        var list = new List<HealthCheckItem>();

        foreach (var child in _configurationSection.GetChildren())
        {
            var type = child["Type"];

            var discriminator = _appHealthCheckOptions.DiscriminatorsByKey[type];

            HealthCheckItem item = child.Get(discriminator).As<HealthCheckItem>();

            item.Name = child.Key;

            list.Add(item);
        }

        return list;
    }
}
