/*
 * One stored setting row: its key and its raw string value.
 */
namespace Api.Infrastructure.CoreServices.Settings.Store.Rdbms.Models;

public class Setting
{
  public string Key { get; set; }

  public string Value { get; set; }
}
