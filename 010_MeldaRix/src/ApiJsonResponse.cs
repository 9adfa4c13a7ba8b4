using Newtonsoft.Json;

namespace MeldaRix
  {
  /// <summary>
  /// Parameter-Typed equivalent to the APIJsonResponse class in the MeldaRix .Net toolkit.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public sealed class ApiJsonResponse<T> : IApiJsonResponse
    {
    /// <summary>
    /// Set by the service when the call failed; CheckForJsonResponseError throws only when this is
    /// true.
    /// </summary>
    public bool Error { get; set; }

    public string ErrorMessage { get; set; }

    public int ErrorCode { get; set; }

    public T Value { get; set; }
    }
  }
