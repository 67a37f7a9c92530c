/*
 * Checks that four EF contexts have migrations matching their current models, all of them applied.
 * It then reads the table names of the connected schema and requires the expected tables to be
 * among them.
 */
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Store.Ef;
using Api.Infrastructure.CoreServices.Settings.Store.Rdbms;
using App.IbanInquiry.Iban.Entities;
using App.Notification.Store.Ef;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace BackEnd.Tests.Libraries;

public class MigrationTests(LibraryFixture fx) : IClassFixture<LibraryFixture>
{
    [Fact]
    public async Task Migrations_agree_with_the_models_and_build_the_tables_on_an_empty_database()
    {
        foreach (var db in new DbContext[] { fx.Get<WorkflowDbContext>(), fx.Get<SettingDbContext>(), fx.Get<BatchIbanInquiryDbContext>(), fx.Get<AnnouncementDbContext>() })
        {
            // True would mean the model changed after the last migration snapshot; the context
            // type name is the failure message.
            Assert.False(db.Database.HasPendingModelChanges(), db.GetType().Name);
            Assert.Empty(await db.Database.GetPendingMigrationsAsync());
        }

        // EF Core maps a scalar SqlQuery result from a column named Value, hence the alias;
        // DATABASE() limits rows to the current schema.
        var tables = await fx.Get<WorkflowDbContext>().Database
            .SqlQuery<string>($"SELECT table_name AS Value FROM information_schema.tables WHERE table_schema = DATABASE()").ToListAsync();
        Assert.Superset(new HashSet<string> { "workflow_definitions", "workflow_instances", "settings", "batch_iban_inquiry_requests",
            "batch_iban_inquiry_request_items", "announcements" }, tables.ToHashSet());
    }
}
