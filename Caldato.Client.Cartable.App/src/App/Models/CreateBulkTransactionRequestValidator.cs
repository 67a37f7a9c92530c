/*
 * Checks a bulk transaction request. The transaction list must be non-null and non-empty, and
 * validation stops at the first of these checks that fails. Each item is then checked by
 * SingleTransactionRequestValidator, built with the same context accessor and mapper.
 */
using System.Linq;
using AutoMapper;
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Caldato.Client.Cartable.App.App.Models;

public class CreateBulkTransactionRequestValidator : AbstractValidator<CreateBulkTransactionRequest>
{
    public CreateBulkTransactionRequestValidator(IConfiguration configuration, IHttpContextAccessor contextAccessor,
        IMapper mapper)
    {
        RuleFor(o => o.Transactions)
            .Cascade(CascadeMode.Stop)
            .NotNull()
            .NotEmpty()
            .Must(x => x.Any())
            .WithMessage("درخواست فاقد ریزتراکنش است")
            .ForEach(t => t.SetValidator(new SingleTransactionRequestValidator(contextAccessor, mapper)));
    }
}
