/*
 * Holds the payload for one IBAN inquiry and a list type for many, each checked with
 * FluentValidation. The list validator applies the single-item rules to every element.
 */
using System.Collections.Generic;
using FluentValidation;
using Persian.Plus.FluentValidation.Extensions;

namespace App.IbanInquiry.Iban.Dto;

#region -- Request --

public class IbanInquiryRequestDto
{
    public string DestinationIban { get; set; } = default!;
    public long? Amount { get; set; } = default;
    public string? Description { get; set; } = default;
    public string? PaymentNumber { get; set; } = default;
    public string? ReasonCode { get; set; } = default;
    public string? TrackingId { get; set; } = default;
}

public class IbanInquiryRequestDtoValidator : AbstractValidator<IbanInquiryRequestDto>
{
    public IbanInquiryRequestDtoValidator()
    {
        RuleFor(x => x.DestinationIban).NotNull().NotEmpty().IranianIbanNumber();
        // A null Amount passes, as do null values in the optional fields below, because
        // FluentValidation's comparison, length and regex checks skip null values.
        RuleFor(x => x.Amount).GreaterThan(0);
        RuleFor(x => x.Description).PersianOrEnglishPhrase().MaximumLength(100);
        RuleFor(x => x.PaymentNumber).Matches(@"^\d{1,30}$");
        // With the length fixed at 4, the unanchored pattern still requires all four characters to
        // be uppercase A–Z: "ABCD" passes and "ABCd" fails.
        RuleFor(x => x.ReasonCode).MinimumLength(4).MaximumLength(4).Matches(@"[A-Z]{4}");
        RuleFor(x => x.TrackingId).Matches(@"^[A-Za-z0-9\-]{1,40}$");
    }
}

public class IbansInquiryRequestDto : List<IbanInquiryRequestDto> { }

public class IbansInquiryRequestDtoValidator : AbstractValidator<IbansInquiryRequestDto>
{
    public IbansInquiryRequestDtoValidator()
    {
        RuleForEach(x => x).SetValidator(new IbanInquiryRequestDtoValidator());
    }
}

#endregion
