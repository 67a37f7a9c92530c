/*
 * Request body that carries only the current client secret.
 */
namespace Caldato.Client.Cartable.App.App.Services.Main.Dto;

public class UpdateClientSecretRequestDto
{
    public string CurrentClientSecret { get; set; }
}
