/*
 * Holds settings for a Drive connection, including client credentials, refresh token and type,
 * application name, folder list, user id and a string predicate.
 */
using System;

namespace Peak.Tools.CloudFileStorage.Drive
{
    public class DriveSettings
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string RefreshToken { get; set; }
        public string TokenType { get; set; }
        public string  ApplicationName { get; set; }
        public string[] FileStorageFolders { get; set; }
        public string UserId { get; set; }
        public Predicate<string> IsDefaultVideosFolder { get; set; }
    }
}
