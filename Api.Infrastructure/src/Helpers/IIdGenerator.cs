namespace Api.Infrastructure.Helpers;

/// <summary>
/// Makes identifiers as strings.
/// </summary>
public interface IIdGenerator
{
    /// <summary>
    /// Generates an id
    /// </summary>
    /// <returns>string</returns>
    string GenerateId();
}
