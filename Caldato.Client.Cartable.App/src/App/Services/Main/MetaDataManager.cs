/*
 * Reads payment reasons from the "ReasonOptions:Reasons" configuration section through
 * Startup.StaticConfig and looks one up by code.
 */
using System.Collections.Generic;
using System.Linq;
using Api.Infrastructure.Extensions;
using Microsoft.Extensions.Configuration;
using Caldato.Client.Cartable.App.App.Helpers.MetaData;

namespace Caldato.Client.Cartable.App.App.Services.Main
{
    public static class MetaDataManager
    {
        public static IList<PaymentReason> GetReasonList()
        {
            // Binds the section again on every call. If the section is missing, Get returns null
            // and an empty list is returned instead.
            return Startup.StaticConfig.GetSection("ReasonOptions:Reasons").Get<List<PaymentReason>>()?.ToList() ?? new List<PaymentReason>();
        }

        public static PaymentReason GetReasonByCode(string code)
        {
            // A valid code that is absent from the list yields null from FirstOrDefault. A code
            // rejected by either check yields a reason whose Code and Description are empty.
            if (code.HasValue() && MetaDataValidator.IsValidReasonCode(code))
                return GetReasonList().FirstOrDefault(r => r.Code == code);
            return new PaymentReason() { Code = "", Description = "" };
        }
    }

}
