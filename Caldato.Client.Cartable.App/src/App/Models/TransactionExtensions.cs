/*
 * Extension methods on SingleTransaction. They decide its payment type from its destination IBAN
 * and amount, pick the provider key for that type, and compute its wage. The wage uses caps from
 * configuration. Payment type is always computed here from the transaction's data rather than read
 * from its PaymentType field. The validator relies on this for amount caps.
 */
using Api.Infrastructure.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Caldato.Client.Cartable.App.App.Models;

public static class TransactionExtensions
{
    /// <summary>
    /// Returns the computed payment type and its provider key. For RTGS the key is the
    /// RtgsProcessor claim if it is non-empty, otherwise the configured RTGS default version. Other
    /// types use their own configured default-provider version.
    /// </summary>
    public static (string paymentType, string providerKey) GetTransactionApiProvider(this SingleTransaction transaction,
        HttpContext context, IConfiguration configuration)
    {
        var processorApiVersion =
            transaction.ProcessorApiVersion.HasValue()
                ? transaction.ProcessorApiVersion
                : configuration[$"PaymentOptions:{transaction.PaymentType}:default-provider:version"];

        var paymentType = GetPaymentType(transaction);

        var rtgsProcessor = context.GetClaim("RtgsProcessor").Result;
        var processorRtgsApiVersion =
            rtgsProcessor?.ToString().HasValue() == true
                ? rtgsProcessor.ToString()
                : configuration["PaymentOptions:rtgs:default-provider:version"];

        var providerKey = paymentType.IsEqualCaseInsensitive(PaymentTypes.Rtgs)
            ? processorRtgsApiVersion
            : configuration[$"PaymentOptions:{paymentType}:default-provider:version"];

        return (paymentType, providerKey);
    }

    /// <summary>
    /// ACH wage is amount times ratio, truncated to long and clamped between min and max. With
    /// ratio 0.001, amount 50,000,000 gives 50,000, and a max of 40,000 returns 40,000. RTGS is
    /// capped only at the top. Normal transfers pay 0.
    /// </summary>
    public static long CalculateWage(this SingleTransaction transaction, IConfiguration configuration)
    {
        var maxAchWage = configuration["Wage:AchMaxWage"].ToInt64();
        var minAchWage = configuration["Wage:AchMinWage"].ToInt64();
        var achWageRatio = configuration["Wage:AchWageRatio"].ToDecimal();
        var maxRtgsWage = configuration["Wage:RtgsMaxWage"].ToInt64();
        var rtgsWageRatio = configuration["Wage:RtgsWageRatio"].ToDecimal();

        if (transaction.IsAch())
        {
            var achWage = (long)(transaction.Amount * achWageRatio);
            if (achWage >= maxAchWage) return maxAchWage;
            if (achWage >= minAchWage) return achWage;
            return minAchWage;
        }

        if (transaction.IsRtgs())
        {
            // The product is truncated before the comparison, so a value just over max after
            // truncation still returns max.
            if ((long)(transaction.Amount * rtgsWageRatio) > maxRtgsWage)
                return maxRtgsWage;

            return (long)(transaction.Amount * rtgsWageRatio);
        }

        return 0;
    }

    /// <summary>
    /// Internal IBANs are checked first, so an internal transfer is normal at any amount. Otherwise
    /// an amount at or below the ACH cap for the processor version (v1 if unset) is ACH, and
    /// anything above it is RTGS.
    /// </summary>
    private static string GetPaymentType(SingleTransaction transaction)
    {
        var configuration = Startup.StaticConfig;
        var processorApiVersion = transaction.ProcessorApiVersion.HasValue() ? transaction.ProcessorApiVersion : "v1";
        if (transaction.DestinationIban.IsInternal(configuration))
            return PaymentTypes.NormalTransfer;
        if (transaction.Amount <= configuration[$"PaymentOptions:ach:maxAmount:{processorApiVersion}"].ToDecimal())
            return PaymentTypes.Ach;

        return PaymentTypes.Rtgs;
    }


    public static bool IsNormalTransaction(this SingleTransaction transaction)
    {
        return GetPaymentType(transaction).IsEqualCaseInsensitive(PaymentTypes.NormalTransfer);
    }

    public static bool IsAch(this SingleTransaction transaction)
    {
        return GetPaymentType(transaction).IsEqualCaseInsensitive(PaymentTypes.Ach);
    }

    public static bool IsRtgs(this SingleTransaction transaction)
    {
        return GetPaymentType(transaction).IsEqualCaseInsensitive(PaymentTypes.Rtgs);
    }
}
