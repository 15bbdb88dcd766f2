/*
 * Stand-in for the WDSF API client library (see Client.cs): the error the service answers with.
 */
namespace Wdsf.Api.Client.Exceptions
{
    using System;

    public class ApiException : Exception
    {
        public ApiException(string message)
            : base(message)
        {
        }
    }
}
