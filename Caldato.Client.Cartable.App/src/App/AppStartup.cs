/*
 * Applies pending Entity Framework Core migrations to four database contexts at startup. Init
 * resolves each context from one scope and migrates them one at a time.
 */
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Store.Ef;
using Api.Infrastructure.CoreServices.Settings.Store.Rdbms;
using Api.Infrastructure.Startup;
using App.IbanInquiry.Iban.Entities;
using Microsoft.EntityFrameworkCore;
using Caldato.Client.Cartable.App.App.Services.Event;

namespace Caldato.Client.Cartable.App.App;

internal class AppStartup : IAppStartup
{
    public async Task Init(IServiceProvider services, IConfiguration configuration, IHostEnvironment host)
    { 
        // The scope, and the contexts resolved here, are disposed when the migrations end.
        using var serviceScope = services.CreateScope();
        var scope = serviceScope.ServiceProvider;
        // Each migration is awaited before the next starts. A failure here throws out of Init and
        // leaves the later contexts unmigrated.
        await scope.GetRequiredService<BatchIbanInquiryDbContext>().Database.MigrateAsync();
        await scope.GetRequiredService<SettingDbContext>().Database.MigrateAsync();
        await scope.GetRequiredService<WorkflowDbContext>().Database.MigrateAsync();
        await scope.GetRequiredService<AppEventDbContext>().Database.MigrateAsync();
    }
}
