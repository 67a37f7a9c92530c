/*
 * Holds the per-directive settings that CspMiddleware turns into the policy header; each item type
 * renders its directive's source list through ToString.
 */
using System.Text;

namespace Api.Infrastructure.Security.Features.Core.ContentSecurityPolicy
{
  public class CspOptions
  {
    /// <summary>
    /// Every directive starts with a fresh item, and since Self defaults to true, an unconfigured
    /// directive still includes 'self'.
    /// </summary>
    public CspPolicyItem Default { get; set; } = new CspPolicyItem();
    public CspPolicyItem Image { get; set; } = new CspPolicyItem();
    public CspPolicyItem Style { get; set; } = new CspPolicyItem();
    public CspPolicyItem Font { get; set; } = new CspPolicyItem();
    public CspPolicyItem Object { get; set; } = new CspPolicyItem();
    public CspPolicyItem Script { get; set; } = new CspPolicyItem();
    public CspPolicyItem Worker { get; set; } = new CspPolicyItem();
    public CspPolicyItem Frame { get; set; } = new CspPolicyItem();
    public CspPolicyItem FrameAncestors { get; set; } = new CspPolicyItem();
    public CspPolicyItem Connect { get; set; } = new CspPolicyItem();
    public CspSandboxItem Sandbox { get; set; } = new CspSandboxItem();
  }

  public class CspPolicyItem
  {
    public List<string> AllowedDomains { get; set; } = new();
    public bool Self { get; set; } = true;
    public bool UnsafeInline { get; set; }
    public bool UnsafeEval { get; set; }
    public List<string> AdditionalProperties { get; set; } = new();
    public Dictionary<string, List<string>> AllowedSchemas { get; set; } = new();

    /// <summary>
    /// Appends tokens in a fixed order: 'self', domains, 'unsafe-eval', 'unsafe-inline', schemas,
    /// then additional properties. Null lists are treated as empty, yet each list step still
    /// appends a space. Example: Self true, AllowedDomains [a, b], UnsafeInline true and the rest
    /// empty gives " 'self' a b 'unsafe-inline' ".
    /// </summary>
    public override string ToString()
    {
      StringBuilder result = new();

      if (Self)
      {
        result.Append(" 'self'");
      }

      result.Append(" " + string.Join(" ", AllowedDomains ?? new List<string>()));

      if (UnsafeEval)
      {
        result.Append(" 'unsafe-eval'");
      }

      if (UnsafeInline)
      {
        result.Append(" 'unsafe-inline'");
      }

      if (AllowedSchemas != null)
      {
        foreach (var schema in AllowedSchemas)
        {
          // Each schema entry renders as key, colon, then its values, so key data with values [x]
          // becomes " data: x".
          result.Append(" " + schema.Key + ": " + string.Join(" ", schema.Value ?? new List<string>()));
        }
      }

      result.Append(" " + string.Join(" ", AdditionalProperties ?? new List<string>()));

      return result.ToString();
    }
  }

  public class CspSandboxItem
  {
    public bool AllowForms { get; set; }
    public bool AllowSameOrigin { get; set; }
    public bool AllowScripts { get; set; }
    public bool AllowDownloads { get; set; }
    public bool AllowDownloadsWithoutUserInteraction { get; set; }
    public bool AllowModals { get; set; }
    public bool AllowPopups { get; set; }

    /// <summary>
    /// Emits one space-prefixed token per true flag, in declaration order. With every flag false
    /// the result is empty, leaving the sandbox directive with no tokens.
    /// </summary>
    public override string ToString()
    {
      StringBuilder result = new();

      if (AllowForms)
      {
        result.Append(" allow-forms");
      }

      if (AllowSameOrigin)
      {
        result.Append(" allow-same-origin");
      }

      if (AllowScripts)
      {
        result.Append(" allow-scripts");
      }

      if (AllowDownloads)
      {
        result.Append(" allow-downloads");
      }

      if (AllowDownloadsWithoutUserInteraction)
      {
        // The emitted token says user-activation, although the property name says UserInteraction.
        result.Append(" allow-downloads-without-user-activation");
      }

      if (AllowModals)
      {
        result.Append(" allow-modals");
      }

      if (AllowPopups)
      {
        result.Append(" allow-popups");
      }

      return result.ToString();
    }
  }
}
