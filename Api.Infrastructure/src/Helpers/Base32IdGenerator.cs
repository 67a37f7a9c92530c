/*
 * Supplies IIdGenerator ids by delegating to UniqueIdGenerator's Base32 generation.
 */
namespace Api.Infrastructure.Helpers;

public class Base32IdGenerator : IIdGenerator
{
    public string GenerateId()
    {
        return UniqueIdGenerator.GenerateBase32();
    }
}
