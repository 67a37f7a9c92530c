/*
 * Lets controller actions take DevExtreme load options as a parameter. The attribute sends binding
 * to the custom binder. The binder passes each key the DevExtreme parser asks for to the request's
 * value providers. A parse failure is logged and recorded as a model error instead of being
 * thrown.
 */
using System;
using System.Threading.Tasks;
using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Data.Helpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json.Linq;
using ILogger = Serilog.ILogger;

namespace Caldato.Client.Cartable.App.Infrastructure.DevExtreme;

[ModelBinder(BinderType = typeof(DataSourceLoadOptionsBinder))]
public class DataSourceLoadOptions : DataSourceLoadOptionsBase
{
}

public class DataSourceLoadOptionsBinder : IModelBinder
{
    private readonly ILogger _logger;

    public DataSourceLoadOptionsBinder(ILogger logger)
    {
        _logger = logger;
    }
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        var options = new DataSourceLoadOptions();

        try
        {
            // The lookup returns the first value for the key, or null when the request does not
            // carry that key.
            DataSourceLoadOptionsParser.Parse(options, key => bindingContext.ValueProvider.GetValue(key).FirstOrDefault());
            bindingContext.Result = ModelBindingResult.Success(options);
        }
        catch (Exception exception)
        {
            _logger.Warning(exception, "Failed to bind input");
            // Result is left unset here, so the binding counts as failed and ModelState holds the
            // error.
            bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, "invalid input");
        }
        return Task.CompletedTask;
    }
}
