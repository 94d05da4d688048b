using System;

namespace Peak.Tools.CloudFileStorage
{
    public class CloudFileStorageMember
    {
        /// <summary>
        /// This constructor skips the checks below, so Id and Email stay null until they are set.
        /// </summary>
        public CloudFileStorageMember() { }

        /// <summary>
        /// Both id and email must be non-empty here. A null Email can only come from the
        /// parameterless constructor or the setter.
        /// </summary>
        public CloudFileStorageMember(string id, string email, bool accepted)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (string.IsNullOrEmpty(email))
            {
                throw new ArgumentNullException(nameof(email));
            }

            Email = email;
            Id = id;
            Accepted = accepted;
        }

        /// <summary>
        /// <para>
        /// Gets or sets the email of the member in the company.
        /// </para>
        /// <para>
        /// This may be null if the cloud storage is a group of anonymous shared access keys, such as Azure Storage.
        /// </para>
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the user identifier on the cloud storage.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this member invitation has been accepted.
        /// </summary>
        public bool Accepted { get; set; }
    }
}
