/*
 * Carries only whether a user is enabled.
 */
namespace Caldato.Client.Cartable.App.App.Services.Main.Dto;

public class UserStatusDto
{
    public bool IsEnabled { get; set; }
}
