/*
 * Adapts the local Pilgrim engine to the ICouch interface: it creates database wrappers for a name
 * and folder and lists existing database names. Its static constructor sends Pilgrim's log output
 * into the framework's internal logger.
 */
using System;
using System.Collections.Generic;
using ParkFramework.NoSql;
using Peak.Tools.Logger.Models;
using PilgrimFramework;

namespace ParkFramework.Wrappers.PilgrimWrapper
{
    class PilgrimCouch : ICouch
    {
        /// <summary>
        /// Runs once when the type is first used, so the log handler is attached a single time
        /// however many instances exist.
        /// </summary>
        static PilgrimCouch()
        {
            Pilgrim.LogMe += RedirectPilgrimLog;
        }

        [Peak.Tools.Logger.IgnoreStackInLog]
        static void RedirectPilgrimLog(string message, Exception exception, bool isError, Dictionary<string, string> customDetails)
        {
            LogLevel level = LogLevel.Information;
            if (isError)
                level = LogLevel.Error;
            else if (exception != null)
                level = LogLevel.Warning;
            Park.InternalLogger.Log(message, exception, level, customDetails);
        }
        
        public ICouchDatabase CreateDatabase(string name, string folder)
        {
            return new PilgrimDatabase(name, folder);
        }

        public IEnumerable<string> GetAllDatabaseNames(string databaseFolder)
        {
            return Pilgrim.GetAllDatabaseNames(databaseFolder);
        }
    }
}
