/*
 * Declares a contract that takes an exception and returns a boolean result.
 */
using System;

namespace Obberio.Nest;

public interface IExceptionHandler
{
    bool Handle(Exception exception);
}
