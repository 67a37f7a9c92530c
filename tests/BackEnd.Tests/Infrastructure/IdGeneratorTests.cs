/*
 * Checks the id helpers: Base32 ids are 26 characters from A–Z and 2–7 and never repeat,
 * sequential GUIDs come out in ordinal order, and random numbers stay within their bounds.
 */
using Api.Infrastructure.Helpers;
using Xunit;

namespace BackEnd.Tests.Infrastructure;

public class IdGeneratorTests
{
    [Fact]
    public void Ids_are_unique_and_well_formed_and_random_numbers_stay_in_range()
    {
        var base32 = Enumerable.Range(0, 200).Select(_ => new Base32IdGenerator().GenerateId()).ToList();
        Assert.All(base32, id => Assert.Matches("^[A-Z2-7]{26}$", id));
        Assert.Equal(base32.Count, base32.Distinct().Count());

        var guids = Enumerable.Range(0, 200).Select(_ => new SequentialGuidGenerator().GenerateId()).ToList();
        Assert.All(guids, id => Assert.True(Guid.TryParse(id, out _)));
        // Equal to its own distinct, ordinally sorted copy, so the ids are unique and strictly
        // increasing in creation order.
        Assert.Equal(guids.Distinct().Order(StringComparer.Ordinal), guids);

        var random = new RandomGenerator();
        var draws = Enumerable.Range(0, 500).Select(_ => random.Next(-3, 3)).ToList();
        // 500 draws from Next(-3, 3) cover exactly -3 to 2, so the upper bound is exclusive, and
        // equal bounds throw.
        Assert.Equal(Enumerable.Range(-3, 6), draws.Distinct().Order());
        Assert.Throws<ArgumentOutOfRangeException>(() => random.Next(5, 5));
    }
}
