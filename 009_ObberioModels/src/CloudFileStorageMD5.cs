/*
 * Thread-safe string-to-string map named MD5s under one fixed Guid Id; the Id is not written to
 * JSON, only the map is.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;

namespace Obberio.Models
{
    public class CloudFileStorageMD5
    {
        public static readonly Guid UniqueId = new Guid("c5c5d085-93e4-4854-9a9c-9ee87a231c16");

        public ConcurrentDictionary<string, string> MD5s { get; }

        [JsonIgnore]
        public Guid Id => UniqueId;

        public CloudFileStorageMD5()
        {
            MD5s = new ConcurrentDictionary<string, string>();
        }
    }
}
