using Newtonsoft.Json;
using PilgrimFramework.Models;
using PilgrimFramework.Replication;

namespace PilgrimFramework.Views
{
    public enum ViewStatus
    {
        /// <summary>
        /// The view is being processed
        /// </summary>
        Processing,

        /// <summary>
        /// The view completed processing successfully
        /// </summary>
        Completed,

        /// <summary>
        /// There was an error processing the view
        /// </summary>
        Error
    }

}
