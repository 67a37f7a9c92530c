/*
 * FluentValidation rules for ApprovementStepDto: StepTitle must be non-empty and 3 to 50
 * characters long, and UserId must be non-empty and at most 50 characters; StepId is not checked.
 */
using FluentValidation;
using Microsoft.Extensions.Configuration;

namespace Caldato.Client.Cartable.App.App.Models;

public class ApprovementStepDtoValidator : AbstractValidator<ApprovementStepDto>
{

    public ApprovementStepDtoValidator()
    {

        RuleFor(x => x.StepTitle)
            .NotEmpty()
            .NotNull()
            .MaximumLength(50)
            .MinimumLength(3);

        RuleFor(x => x.UserId)
            .NotEmpty()
            .NotNull()
            .MaximumLength(50);

    }

}
