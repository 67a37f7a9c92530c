/*
 * Request body carrying a single approve-or-reject flag.
 */
namespace Caldato.Client.Cartable.App.App.Models;

public class ApprovalRequest
{
    public bool IsApproved { get; set; }
}
