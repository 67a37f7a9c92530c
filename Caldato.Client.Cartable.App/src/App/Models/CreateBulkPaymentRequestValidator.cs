/*
 * FluentValidation rules for CreateBulkPaymentRequest. The bank code is read once from
 * BankOptions:BankCode in the constructor and captured by the source-IBAN rule.
 */
using Api.Infrastructure.Extensions;
using FluentValidation;
using Microsoft.Extensions.Configuration;
using System.Numerics;

namespace Caldato.Client.Cartable.App.App.Models;

public class CreateBulkPaymentRequestValidator : AbstractValidator<CreateBulkPaymentRequest>
{
    public CreateBulkPaymentRequestValidator(IConfiguration configuration)
    {
        var bankCode = configuration["BankOptions:BankCode"];

        // Checks the trimmed name, so padding doesn't count toward the length: "  abcd  " trims to
        // four characters and fails the five-character minimum.
        RuleFor(o => o.Name == null ? null : o.Name.Trim())
            .NotNull()
            .NotEmpty()
            .MinimumLength(5).WithMessage("طول فیلد نام درخواست پرداخت باید حداقل 5 کاراکتر باشد").WithName("عنوان درخواست")
            .Must(PropertyValidation.IsSafeMultiCultureString);

        When(o => (o.Description ?? string.Empty).Trim().HasValue(),
            () =>
            {
                RuleFor(o => o.Description).Must(PropertyValidation.IsSafeMultiCultureString);
            });

        // With the Stop cascade, the bank-code match runs only on an IBAN that is non-null,
        // non-empty and has passed IsValidBankAccount.
        RuleFor(o => o.SourceIban).Cascade(CascadeMode.Stop)
            .NotNull()
            .NotEmpty().WithName("شبای مبدا")
            .Must(PropertyValidation.IsValidBankAccount)
            .Must((o, code) => PropertyValidation.MatchBankCode(o.SourceIban, bankCode)).WithMessage("شبای مبدا صحیح نمی باشد");

        // NotEmpty rejects the default value, so an Amount of 0 fails.
        RuleFor(o => o.Amount).Cascade(CascadeMode.Stop)
            .NotNull()
            .NotEmpty()
            .WithName("مبلغ");

        RuleFor(o => o.NumberOfTransactions).Cascade(CascadeMode.Stop)
            .NotNull()
            .NotEmpty()
            .WithName("تعداد تراکنش ها");

        // A null RunOn passes; otherwise it must be later than the current time.
        RuleFor(o => o.RunOn).Cascade(CascadeMode.Stop)
            .GreaterThan(DateTime.Now)
            .WithName("زمان اجرا").WithMessage("زمان اجرا می بایست از تاریخ فعلی بزرگتر باشد");
    }
}
