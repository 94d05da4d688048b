/*
 * Builds localized parse-error details and throws them as this exception type. Each Throw helper
 * looks up resource strings for the given culture. Most helpers start with a line-number message
 * and then add a case-specific message. The text is stored in ExceptionDetailsMessage rather than
 * in the base Message. The helpers return void but always end by throwing, so code after a call to
 * one of them does not run.
 */
using DatabaseHelper.Models;
using Obberio.Nest.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Obberio.Nest
{
    public
    class NestParsingException : Exception
    {
        public NestParsingException() : base() { }
        public NestParsingException(string unhandledExceptionMessage)
           : base(unhandledExceptionMessage) { }

        /// <summary>
        /// Holds the user-facing details. The throw helpers use the parameterless constructor, so
        /// the base Message keeps the framework default.
        /// </summary>
        public string ExceptionDetailsMessage { get; set; }

        public static string GetBoldErrorMessage(CultureInfo cultureInfo)
        {
            // Looks up the general localized error text for the given culture, independent of any
            // row.
            return string.Format(Resources.ResourceManager.GetString("NestErrorInExcelMessage", cultureInfo));
        }

        public static void ThrowUnresolvedIdException(int rowNumber, string caption, CultureInfo cultureInfo)
        {
            // Row-specific messages are built the same way: the ErrorOnLine text formatted with
            // the row number, then the specific resource text formatted with the caption. The 512
            // is only the builder's initial capacity.
            var message = new StringBuilder(512);
            message.Append(string.Format(Resources.ResourceManager.GetString("ErrorOnLine", cultureInfo), rowNumber));
            message.Append(string.Format(Resources.ResourceManager.GetString("Verify", cultureInfo), caption));
            throw new NestParsingException() { ExceptionDetailsMessage = message.ToString() };
        }

        public static void ThrowInterTableException(int rowNumber, string caption, IEnumerable<string> columnCaptions, CultureInfo cultureInfo)
        {
            var message = new StringBuilder(512);
            message.Append(string.Format(Resources.ResourceManager.GetString("ErrorOnLine", cultureInfo), rowNumber));
            // Between column captions the join puts a quote, a blank line, an indented dash and an
            // opening quote. For captions A and B this yields A", a blank line, then an indented -
            // "B.
            message.Append(string.Format(Resources.ResourceManager.GetString("InterTableTriggersExceptionMessage", cultureInfo), caption, string.Join("\"\n\n  - \"", columnCaptions)));
            throw new NestParsingException() { ExceptionDetailsMessage = message.ToString() };
        }

        public static void ThrowMissingDataSourceException(int rowNumber, string caption, CultureInfo cultureInfo)
        {
            var message = new StringBuilder(512);
            message.Append(string.Format(Resources.ResourceManager.GetString("ErrorOnLine", cultureInfo), rowNumber));
            message.Append(string.Format(Resources.ResourceManager.GetString("MissingDatasourceExceptionMessage", cultureInfo), caption));
            throw new NestParsingException() { ExceptionDetailsMessage = message.ToString() };
        }

        public static void ThrowLexiconException(string message, CultureInfo cultureInfo)
        {
            // Unlike the other helpers, this one adds no row prefix: it gives the localized
            // lexicon text, a newline, then the caller's message unchanged.
            throw new NestParsingException() { ExceptionDetailsMessage = Resources.ResourceManager.GetString("LexiconExceptionMessage", cultureInfo) + "\n" + message };
        }

        public static void ThrowCopyWithIncompatibleTypesException(int rowNumber, string copySourceId, string copyTargetId, CultureInfo cultureInfo)
        {
            var message = new StringBuilder(512);
            message.Append(string.Format(Resources.ResourceManager.GetString("ErrorOnLine", cultureInfo), rowNumber));
            message.Append(string.Format(Resources.ResourceManager.GetString("CopyWithIncompatibleTypesException", cultureInfo), copySourceId, copyTargetId));
            throw new NestParsingException() { ExceptionDetailsMessage = message.ToString() };
        }

        public static void ThrowMissingTrailingUnderscoreException(int rowNumber, string caption, CultureInfo cultureInfo)
        {
            var message = new StringBuilder(512);
            message.Append(string.Format(Resources.ResourceManager.GetString("ErrorOnLine", cultureInfo), rowNumber));
            // This has the same shape as the unresolved-id helper and differs only in the resource
            // key used for the second part.
            message.Append(string.Format(Resources.ResourceManager.GetString("MissingTrailingUnderscoreExceptionMessage", cultureInfo), caption));
            throw new NestParsingException() { ExceptionDetailsMessage = message.ToString() };
        }
    }
}
