/*
 * Registers the approval workflow services for dependency injection. The manager and the Entity
 * Framework store are scoped, and WorkflowDbContext is configured by the caller's options action.
 * TryAddScoped keeps any ICurrentUserInfoAccessor registered earlier and adds the default one only
 * when none exists.
 */
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Store;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Store.Ef;
using Api.Infrastructure.Security.Auth;
using Api.Infrastructure.Security.Auth.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Api.Infrastructure.CoreServices.Biz.Workflow.Approval;

public static class StartupExtensions
{
    public static IServiceCollection AddWorkflowServices(this IServiceCollection services,
        Action<DbContextOptionsBuilder> options)
    {
        services.AddScoped<ApprovalWorkflowManager>();
        services.AddDbContext<WorkflowDbContext>(options);
        services.AddScoped<IWorkflowStore, EfWorkflowStore>();
        services.TryAddScoped<ICurrentUserInfoAccessor, CurrentUserInfoAccessor>();
        return services;
    }
}
