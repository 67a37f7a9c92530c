/*
 * Plain data for one approval step, checked by ApprovementStepDtoValidator.
 */
namespace Caldato.Client.Cartable.App.App.Models;

public class ApprovementStepDto
{
    public string UserId { get; set; }
    public string StepTitle { get; set; }
    public string StepId { get; set; }
}
