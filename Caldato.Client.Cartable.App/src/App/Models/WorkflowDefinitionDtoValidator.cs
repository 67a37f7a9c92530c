/*
 * Validates a workflow definition: its step list must exist and be non-empty, no two steps may
 * share a user id, and each step then goes through ApprovementStepDtoValidator.
 */
using Persian.Extensions;
using FluentValidation;
using Caldato.Client.Cartable.App.App.Helpers.MetaData;
using Api.Infrastructure.Extensions;


namespace Caldato.Client.Cartable.App.App.Models
{
    public class WorkflowDefinitionDtoValidator : AbstractValidator<WorkflowDefinitionDto>
    {
        public WorkflowDefinitionDtoValidator()
        {
            _ = RuleFor(x => x.Steps)
                .NotEmpty()
                .NotNull()
                .Must(x => x.Count > 0)
                .WithName("مراحل")
                .Must(MetaDataValidator.IsUniqueInCollection)
                .WithMessage("خطا در ورودی: کاربر هر مرحله باید منحصربفرد و غیرتکراری باشد.")
                .ForEach(t => t.SetValidator(new ApprovementStepDtoValidator()));
        }
    }
}
