using System;

namespace VelviRio.Shared
{
    /// <summary>
    /// The plain result of a service call: IsSuccess, and when it is false, Error says why.
    /// </summary>
    public class Response : IResponse
    {
        public Boolean IsSuccess { get; set; }
        public Error Error { get; set; }
    }

    /// <summary>
    /// A result that carries its data in Value.
    /// </summary>
    public class Response<T> : Response
    {
        public T Value { get; set; }
    }

    public class Error
    {
        public string ErrorMessage { get; set; }
        public ErrorMode ErrorMode { get; set; }

        public Error(string message, ErrorMode mode)
        {
            ErrorMessage = message;
            ErrorMode = mode;
        }
    }
}
