namespace Api.Infrastructure.Documentation.Model;

/// <summary>
/// The documented shape of the wrapped answers: version, status code, message and result.
/// </summary>
public class GenericApiResponse
{
    public string Version { get; set; }

    public int StatusCode { get; set; }

    public string Message { get; set; }

    public object Result { get; set; }
}
