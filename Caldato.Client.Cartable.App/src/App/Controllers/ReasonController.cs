/*
 * Returns the payment reasons listed under the PaymentReasons configuration section, bound to
 * PaymentReason objects and sent in a 200 AutoWrapper response.
 */
using AutoWrapper.Wrappers;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

using Caldato.Client.Cartable.App.App.Helpers.MetaData;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Caldato.Client.Cartable.App.App.Controllers;

[Route("api/v1")]
public class ReasonController : AppControllerBase {
    private readonly IConfiguration _configuration;
    public ReasonController(IConfiguration configuration) {
        _configuration = configuration;
    }

    [HttpGet("reasons")]
    public async Task<ApiResponse> GetReasons()
    {
        // Binding runs on every call, and a missing section makes Get return null, so the response
        // data is then null.
        var result = _configuration.GetSection("PaymentReasons").Get<List<PaymentReason>>();
        return new ApiResponse(result, StatusCodes.Status200OK);
    }
}
