/*
 * Reads payment reasons from the ReasonOptions:Reasons configuration section and matches codes
 * against them case-insensitively. It also checks tracking ids and approver user ids for
 * duplicates. Each lookup reads the section again through GetReasonList.
 */
using Api.Infrastructure.Extensions;
using Microsoft.Extensions.Configuration;
using Caldato.Client.Cartable.App.App.Models;
using System.Collections.Generic;
using System.Linq;

namespace Caldato.Client.Cartable.App.App.Helpers.MetaData
{
    public static class MetaDataValidator
    {
        public static IList<PaymentReason> GetReasonList()
        {
            // A missing section makes Get return null, so the list falls back to empty and every
            // code check fails.
            var list = Startup.StaticConfig.GetSection("ReasonOptions:Reasons").Get<List<PaymentReason>>()?.ToList();

            return list ?? new List<PaymentReason>();
        }


        public static PaymentReason GetReasonByCode(string code)
        {
            if (code.HasValue() && code.IsValidReasonCode())
            {
                var list = GetReasonList();

                return list.FirstOrDefault(r => r.Code.IsEqualCaseInsensitive(code));
            }

            // Blank or unknown codes get an empty reason instead of null.
            return new PaymentReason { Code = "", Description = "" };
        }


        public static bool IsValidReasonCode(this string value)
        {
            var list = GetReasonList().ToList();

            return list.Any(a => a.Code.IsEqualCaseInsensitive(value));
        }


        public static bool IsUniqueInCollection(IEnumerable<SingleTransactionRequest> transactions)
        {
            var trackingIds = new HashSet<string>();

            // ReSharper disable once SimplifyLinqExpression
            return !transactions.Select(x => x.TrackingId).Where(x => x.HasValue()).Any(x => !trackingIds.Add(x));
        }

        public static bool IsUniqueInCollection(IEnumerable<ApprovementStepDto> steps)
        {
            var userIds = new HashSet<string>();

            // Same rule for steps: blank user ids may repeat, others must be distinct.
            return steps.All(x => !x.UserId.HasValue() || userIds.Add(x.UserId));
        }
    }

    public class PaymentReason
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
