/*
 * Supplies IIdGenerator ids as strings of GUIDs from the SequentialGuid library's shared
 * generator.
 */
namespace Api.Infrastructure.Helpers;

public class SequentialGuidGenerator : IIdGenerator
{
    public string GenerateId()
    {
        return global::SequentialGuid.SequentialGuidGenerator.Instance.NewGuid().ToString();
    }
}
