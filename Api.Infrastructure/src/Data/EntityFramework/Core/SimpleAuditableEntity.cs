/*
 * Base class for entities whose creator, last editor, timestamps and removal flag are stored as
 * columns; DbContextBase sets every field except IsRemoved on save.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Api.Infrastructure.Data.EntityFramework.Core;

/// <summary>
/// Audit columns that DbContextBase fills on save.
/// </summary>
public abstract class SimpleAuditableEntity
{
    /// <summary>
    /// The name fields are capped at 100 characters, and DbContextBase writes an empty string
    /// rather than null when no user is known.
    /// </summary>
    [Required]
    [MaxLength(100)]
    public string CreatedBy { get; set; }

    [Required]
    [MaxLength(100)]
    public string CreatedByDisplayName { get; set; }

    public DateTime CreatedOn { get; set; }

    [Required]
    [MaxLength(100)]
    public string LastModifiedBy { get; set; }

    [Required]
    [MaxLength(100)]
    public string LastModifiedByDisplayName { get; set; }

    public DateTime LastModifiedOn { get; set; }

    public bool IsRemoved { get; set; }
}
