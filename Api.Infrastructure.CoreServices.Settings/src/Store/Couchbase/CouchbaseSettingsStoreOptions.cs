/*
 * Connection and location for the Couchbase store; Bucket has no default, while Scope and
 * Collection default to "_default".
 */
namespace Api.Infrastructure.CoreServices.Settings.Store.Couchbase;

public class CouchbaseSettingsStoreOptions
{
  public bool IsSecure { get; set; }

  public string Host { get; set; } = "localhost";

  public string UserName { get; set; }

  public string Password { get; set; }

  public string Scope { get; set; } = "_default";

  public string Bucket { get; set; }

  public string Collection { get; set; } = "_default";
}
