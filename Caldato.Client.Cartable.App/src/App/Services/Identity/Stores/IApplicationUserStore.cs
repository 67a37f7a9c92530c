/*
 * Bundles the ASP.NET Core Identity store contracts for AppUser into one interface, so a single
 * store handles users, passwords, security stamps, lockout, email, phone numbers and claims. It
 * adds a lookup by phone number.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using IdentityModel.Client;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Persian.Plus;
using Caldato.Client.Cartable.App.App.Controllers;
using Caldato.Client.Cartable.App.App.Models;
using Caldato.Client.Cartable.App.App.Services.Identity.Entities;

namespace Caldato.Client.Cartable.App.App.Services.Identity.Stores
{
    public interface IApplicationUserStore : IUserStore<AppUser>, IUserPasswordStore<AppUser>,
        IUserSecurityStampStore<AppUser>,
        IUserLockoutStore<AppUser>, IUserEmailStore<AppUser>, IUserPhoneNumberStore<AppUser>,
        IUserClaimStore<AppUser>
    {
        /// <summary>
        /// Returns a list rather than one user, so callers must handle both no match and several
        /// matches for the same mobile number.
        /// </summary>
        Task<List<AppUser>> FindByPhoneNumberAsync(string mobile, CancellationToken cancellationToken = default(CancellationToken));
    }
}
