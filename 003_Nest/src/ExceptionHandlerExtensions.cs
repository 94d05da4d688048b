/*
 * Passes an exception to an optional handler, returning false when the handler is null or does not
 * handle the exception.
 */
using System;

namespace Obberio.Nest
{
    public static class ExceptionHandlerExtensions
    {
        public static bool TryHandle(this IExceptionHandler handler, Exception e)
        {
            return handler != null && handler.Handle(e);
        }
    }
}
