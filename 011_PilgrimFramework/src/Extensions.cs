/*
 * Lets code log an exception through Pilgrim.Log and throw it in one expression, as in throw new
 * X(...).LogIt(); each call logs it as an error and returns the same exception.
 */
using System;
using System.Collections.Generic;

namespace PilgrimFramework
{
    internal static class Extensions
    {
        public static T LogIt<T>(this T exception)
            where T : Exception
        {
            // An exception that hasn't been thrown yet has no StackTrace, so the current stack,
            // where LogIt was called, is sent instead.
            Dictionary<string, string> extraDetails = new Dictionary<string, string>();
            extraDetails.Add("StackTrace", Environment.StackTrace);
            Pilgrim.Log(string.Empty, exception, extraDetails);
            return exception;
        }

        public static T LogIt<T>(this T exception, string message)
            where T : Exception
        {
            Dictionary<string, string> extraDetails = new Dictionary<string, string>();
            extraDetails.Add("StackTrace", Environment.StackTrace);
            Pilgrim.Log(message, exception, extraDetails);
            return exception;
        }
    }
}
