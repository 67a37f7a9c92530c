// Stand-in for the Persian.Plus library (not served here): validation attributes and FluentValidation rules for Persian input.
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using Persian.Extensions;
using Persian.Plus.Extensions;

namespace Persian.Plus.DataAnnotations
{
    /// <summary>Empty values pass; pair with [Required].</summary>
    public class PersianLettersAttribute : ValidationAttribute
    {
        public PersianLettersAttribute() : base("The {0} field may contain only Persian letters.")
        {
        }

        public override bool IsValid(object value) => string.IsNullOrEmpty(value as string) || ((string)value).IsPersianLetters();
    }

    /// <summary>Empty values pass; pair with [Required].</summary>
    public class IranianNationalCodeAttribute : ValidationAttribute
    {
        public IranianNationalCodeAttribute() : base("The {0} field is not a valid Iranian national code.")
        {
        }

        public override bool IsValid(object value) => string.IsNullOrEmpty(value as string) || ((string)value).IsValidIranianNationalCode();
    }
}

namespace Persian.Plus.FluentValidation.Extensions
{
    /// <summary>Null values pass, as with FluentValidation's own rules.</summary>
    public static class PersianRuleBuilderExtensions
    {
        public static IRuleBuilderOptions<T, string> IranianIbanNumber<T>(this IRuleBuilder<T, string> ruleBuilder) =>
            ruleBuilder.Must(v => v == null || v.IsValidIranianIbanNumber())
                .WithMessage("'{PropertyName}' is not a valid Iranian IBAN.");

        public static IRuleBuilderOptions<T, string> PersianOrEnglishPhrase<T>(this IRuleBuilder<T, string> ruleBuilder) =>
            ruleBuilder.Must(v => v == null || v.IsPersianOrEnglishPhrase())
                .WithMessage("'{PropertyName}' may contain only Persian or English letters, digits and punctuation.");
    }
}
