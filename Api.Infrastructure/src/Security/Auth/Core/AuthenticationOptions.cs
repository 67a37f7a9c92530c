/*
 * Settings for the app's authentication setup: default scheme names, an enabled flag, a callback
 * over the AuthenticationBuilder, and a list of providers, each an AuthenticationProvider subclass
 * that adds its own scheme to the builder.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Authentication;

namespace Api.Infrastructure.Security.Auth.Core;

public class AuthenticationOptions
{
    /// <summary> Signals that PII (Personal Identifiable Information) can be fed to the client </summary>
    public bool ShowPII { get; set; } = false;

    public Action<AuthenticationBuilder> PostConfiguration { get; set; }

    public string DefaultScheme { get; set; }
    public string DefaultChallengeScheme { get; set; }
    public string DefaultAuthenticationScheme { get; set; }
    public string DefaultSignInScheme { get; set; }
    public string DefaultSignOutScheme { get; set; }

    public bool IsEnabled { get; set; }

    public List<AuthenticationProvider> AuthenticationProviders { get; set; } = new List<AuthenticationProvider>();
}

public abstract class AuthenticationProvider
{
    /// <summary>
    /// Subclasses register their handler on the given builder; the Mock and OpenIdConnect providers
    /// use Name as the scheme name.
    /// </summary>
    public abstract void Build(AuthenticationBuilder auth);

    #region Base Attributes

    public bool IsEnabled { get; set; }
    public string Name { get; set; }

    #endregion
}
