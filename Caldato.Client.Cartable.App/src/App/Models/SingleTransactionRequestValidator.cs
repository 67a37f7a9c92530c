/*
 * Checks one transfer request against limits taken from configuration and from the caller's
 * claims. The claims are read once, from the current HTTP context, when the validator is built.
 * Field rules cover the owner name, description, IBAN and a positive amount. The request is then
 * mapped to SingleTransaction and sorted into normal, ACH or RTGS, and the amount cap for that
 * type applies. Optional fields are checked only when they hold a value.
 */
using Api.Infrastructure.Extensions;
using AutoMapper;
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Caldato.Client.Cartable.App.App.Models
{
    public class SingleTransactionRequestValidator : AbstractValidator<SingleTransactionRequest>
    {
        public SingleTransactionRequestValidator(IHttpContextAccessor contextAccessor, IMapper mapper)
        {
            var configuration = Startup.StaticConfig;
            // The owner-name limit is read once here so the error message can show the number.
            var maxDestinationAccountOwner = configuration["BankOptions:ValidationConstrains:SingleTransaction:DestinationAccountOwnerMaxLength"].ToInt16();
            RuleFor(o => o.DestinationAccountOwner)
                .Cascade(CascadeMode.Stop)
                .NotNull()
                .NotEmpty().WithName("نام صاحب حساب")
                .MaximumLength(configuration["BankOptions:ValidationConstrains:SingleTransaction:DestinationAccountOwnerMaxLength"].ToInt16())
                .WithMessage($"نام گیرنده نمیتواند بیشتر از {maxDestinationAccountOwner} کاراکتر باشد");

            // An empty or absent description skips the length check entirely.
            When(r => r.Description.HasValue(),
                () => RuleFor(o => o.Description)
                    .Cascade(CascadeMode.Stop)
                    .MaximumLength(configuration["BankOptions:ValidationConstrains:SingleTransaction:DescriptionMaxLength"].ToInt16())
                    .WithName("شرح تراکنش"));

            // The rule applies to the trimmed IBAN. Length is checked before IsValidBankAccount,
            // and the message embeds the value that was given.
            RuleFor(o => o.DestinationIban.SafeTrim())
                .Cascade(CascadeMode.Stop)
                .NotNull()
                .NotEmpty()
                .MaximumLength(26)
                .Must(PropertyValidation.IsValidBankAccount)
                .WithMessage("شبای ورودی {PropertyValue} نامعتبر است");

            // Zero and negative amounts fail here, whatever the payment type.
            RuleFor(o => o.Amount).Cascade(CascadeMode.Stop).NotNull().NotEmpty().GreaterThan(decimal.Zero)
                .WithName("مبلغ");

            // The claims below come from the request that builds this validator, so each caps
            // value reflects that caller.
            var context = contextAccessor.HttpContext;

            // GetClaim is asynchronous; .Result blocks until the claim value is ready.
            var rtgsProcessor = context.GetClaim("RtgsProcessor").Result;

            // If the RtgsProcessor claim is null, the default RTGS provider version is used.
            // Either value selects which RTGS max-amount key is read below.
            var processorApiVersion = rtgsProcessor ?? configuration["PaymentOptions:rtgs:default-provider:version"];


            // A claim value, when present, overrides the configured cap. Without a
            // NormalPerTransferMaxAmount claim, the cap comes from
            // PaymentOptions:normal:maxAmount:v1.
            var maxPerNormalAmount =
                (context.GetClaim("NormalPerTransferMaxAmount").Result?.ToString() ?? configuration["PaymentOptions:normal:maxAmount:v1"]).ToDecimal();
            var maxPerAchAmount = (context.GetClaim("AchPerTransferMaxAmount").Result?.ToString() ?? configuration["PaymentOptions:ach:maxAmount:v1"]).ToDecimal();
            var maxPerRtgsAmount = (context.GetClaim("RtgsPerTransferMaxAmount").Result?.ToString() ?? configuration[$"PaymentOptions:rtgs:maxAmount:{processorApiVersion}"]).ToDecimal();

            // Each When maps the request and classifies it with GetPaymentType. That method
            // returns exactly one of the three types, so only one of these cap rules applies.
            When(o => mapper.Map<SingleTransaction>(o).IsNormalTransaction(), () =>
            {
                RuleFor(o => o.Amount).GreaterThan(decimal.Zero)
                    .LessThanOrEqualTo(maxPerNormalAmount)
                    .WithMessage("مبلغ تراکنش از سقف مبلغ تراکنش انتقال وجه عادی بیشتر است");
            });
            When(o => mapper.Map<SingleTransaction>(o).IsAch(), () =>
            {
                RuleFor(o => o.Amount).GreaterThan(decimal.Zero)
                    .LessThanOrEqualTo(maxPerAchAmount)
                    .WithMessage("مبلغ تراکنش از سقف مبلغ تراکنش انتقال وجه پایا بیشتر است");
            });
            When(o => mapper.Map<SingleTransaction>(o).IsRtgs(), () =>
            {
                RuleFor(o => o.Amount).GreaterThan(decimal.Zero)
                    .LessThanOrEqualTo(maxPerRtgsAmount)
                    .WithMessage("مبلغ تراکنش از سقف مبلغ تراکنش انتقال وجه ساتنا بیشتر است");
            });
            
            // A payment number, when given, is letters and digits only and at most 50 characters.
            When(o => o.PaymentNumber.HasValue(), () =>
            {
                RuleFor(o => o.PaymentNumber)
                    .MaximumLength(50).WithName("شناسه پرداخت")
                    .Matches("^[A-Za-z0-9]*$");
            });

            // The second condition alone makes the reason-code check apply to any non-null
            // ReasonCode, an empty one included.
            When(o => o.ReasonCode.HasValue() || o.ReasonCode != null, () =>
            {
                RuleFor(o => o.ReasonCode)
                    .Must(Helpers.MetaData.MetaDataValidator.IsValidReasonCode)
                    .WithMessage("علت پرداخت صحیح نمی باشد")
                    .WithName("علت پرداخت");
            });

            // A tracking ID, when given, may hold letters, digits, dots and hyphens, up to 36
            // characters.
            When(o => o.TrackingId.HasValue(), () =>
            {
                RuleFor(o => o.TrackingId)
                    .Matches("^[A-Za-z0-9.\\-]*$")
                    .MaximumLength(36);
            });
        }
    }
}
