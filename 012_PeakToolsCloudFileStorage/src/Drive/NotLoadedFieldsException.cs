/*
 * Reports Drive file fields that were absent because the request did not ask for them. It keeps
 * the missing fields and the fields needed as separate strings, and both appear in the message.
 */
using Peak.Tools.CloudFileStorage.Exceptions;

namespace Peak.Tools.CloudFileStorage.Drive
{
    public class NotLoadedFieldsException : CloudFileStorageException
    {
        public string NotLoadedFields { get; }
        public string NeededFields { get; }

        /// <summary>
        /// With one argument, the missing fields also serve as the needed fields, and there is no
        /// inner exception.
        /// </summary>
        public NotLoadedFieldsException(string notLoadedFields) : this(notLoadedFields, notLoadedFields, null)
        {
        }

        public NotLoadedFieldsException(string notLoadedFields, string neededFields) : this(notLoadedFields, neededFields, null)
        {
        }

        public NotLoadedFieldsException(string notLoadedFields, string neededFields, Exception? innerException) : base($"The fields {notLoadedFields} were not loaded, the fields needed are {neededFields}", innerException)
        {
            NotLoadedFields = notLoadedFields;
            NeededFields = neededFields;
        }
    }
}
