// Stand-in (in-process replacement) for the generated IO.Swagger client and the notes service.
using System;
using System.Collections.Generic;

namespace IO.Swagger.Client;

public class Configuration
{
    public IDictionary<string, string> DefaultHeader { get; set; } = new Dictionary<string, string>();
    public string BasePath { get; set; }
}

public interface IApiAccessor
{
    Configuration Configuration { get; set; }
}

public class ApiException : Exception
{
    public ApiException(int errorCode, string message) : base(message) => ErrorCode = errorCode;
    public int ErrorCode { get; }
}

public class ApiResponse<T>
{
    public ApiResponse(int statusCode, T data) => (StatusCode, Data) = (statusCode, data);
    public int StatusCode { get; }
    public T Data { get; }
}
