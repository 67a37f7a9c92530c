/*
 * MatchBankCode matches a full IBAN's bank code and returns false, rather than failing, for an
 * IBAN too short to hold one.
 */
using Api.Infrastructure.Extensions;
using Xunit;

namespace BackEnd.Tests.Infrastructure;

public class PropertyValidationTests
{
    [Fact]
    public void Bank_code_matches_only_an_iban_long_enough_to_hold_one()
    {
        Assert.True(PropertyValidation.MatchBankCode("IR500563272712689175508555", "056"));
        Assert.False(PropertyValidation.MatchBankCode("IR500", "056"));
    }
}
