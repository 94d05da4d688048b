/*
 * Holds company-wide settings serialized with Newtonsoft under one fixed Guid, with properties
 * written in their Order values. Several properties are written under JSON names that differ from
 * the property names. The constructor sets defaults, and any property present in the JSON being
 * read overwrites them. The extension method turns the stored time zone id into a TimeZoneInfo.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class Configurations
    {
        public static readonly Guid UniqueId = new("16bf5337-2f4c-4dd5-972b-e59778172e52");

        /// <summary>
        /// Newtonsoft calls this constructor before it fills properties. A document without, say,
        /// CloudFileStorageSystem reads back as "dropbox", and one without AiModerationEnabled
        /// reads back as true.
        /// </summary>
        [JsonConstructor]
        public Configurations()
        {
            ConfigurationsModelVersion = 1;
            CloudFileStorageSystem = "dropbox";
            HasAccessToArchives = true;
            AiModerationEnabled = true;
            ImportationConfiguration = ImportationConfiguration.OnlyRemoteFiles;
        }

        /// <summary>
        /// The setter is private, but the JsonProperty attribute lets Newtonsoft assign it while
        /// reading, so a stored version replaces the constructor's 1.
        /// </summary>
        [JsonProperty(Order = 1)]
        public int ConfigurationsModelVersion { get; private set; }

        /// <summary>
        /// Read and written as NestDropboxPath. Changing that key would leave this property
        /// unfilled when existing documents are read.
        /// </summary>
        [JsonProperty("NestDropboxPath", Order = 2)]
        public string? NestFolderFullPathAsId { get; set; }

        [JsonProperty(Order = 3)]
        public string? NestFolderFullPathAsIdOnMainAccount { get; set; }

        /// <summary>
        /// Read and written as LogoDropboxPath, not LogoPath.
        /// </summary>
        [JsonProperty("LogoDropboxPath", Order = 4)]
        public string? LogoPath { get; set; }

        [JsonProperty(Order = 5)]
        public string? LoginImagesPath { get; set; }

        [JsonProperty(Order = 6)]
        public string? CompanyName { get; set; }

        [JsonProperty(Order = 7)]
        public string? Language { get; set; }

        [JsonProperty(Order = 8)]
        public string? TimeZoneId { get; set; }

        /// <summary>
        /// Read and written as ArchiveInterfere. Nothing in this class reads the value.
        /// </summary>
        [JsonProperty("ArchiveInterfere", Order = 9)]
        public bool ArchiveInterfereObsolete { get; set; }

        [JsonProperty(Order = 10)]
        public ArchivingConfirmation ArchivingConfirmation { get; set; }

        [JsonProperty(Order = 11)]
        public string? CloudFileStorageSystem { get; set; }

        [JsonProperty(Order = 12)]
        public string? ListsPath { get; set; }

        [JsonProperty(Order = 13)]
        public int DaysBeforeArchivedFormImagesRemoval { get; set; }

        /// <summary>
        /// The constructor also sets true, so a missing value reads as true whatever the
        /// serializer's default-value handling is.
        /// </summary>
        [JsonProperty(Order = 14)]
        [DefaultValue(true)]
        public bool HasAccessToArchives { get; set; }

        [JsonProperty(Order = 15)]
        public string? OutputLogger { get; set; }

        [JsonProperty(Order = 16)]
        public string? TimeFormat { get; set; }

        [JsonProperty(Order = 17)]
        public ImportationConfiguration ImportationConfiguration { get; set; }

        [JsonProperty(Order = 18)]
        public string? ClientUniqueId { get; set; }

        [JsonProperty(Order = 19)]
        public bool CompanyCanManageCustomRole { get; set; }

        /// <summary>
        /// As with HasAccessToArchives, the constructor sets true, so the value is true when absent
        /// from the JSON.
        /// </summary>
        [JsonProperty(Order = 20)]
        [DefaultValue(true)]
        public bool AiModerationEnabled { get; set; }

        [JsonProperty(Order = 21)]
        public int? VideoBitRate { get; set; }

        [JsonProperty(Order = 22)]
        public bool CanUseAi { get; set; }

        [JsonProperty(Order = 23)]
        public Guid FileStorageHierarchyId { get; set; }

        /// <summary>
        /// Not serialized. Every instance reports the same fixed Guid, so only one configuration
        /// document exists per key.
        /// </summary>
        [JsonIgnore]
        public Guid Id => UniqueId;
    }

    public static class ConfigurationsExtensions
    {
        /// <summary>
        /// Return the <see cref="TimeZoneInfo"/> based on the Timezone Id found under his instance.
        /// </summary>
        public static TimeZoneInfo GetCompanyTimeZone(this Configurations configurations)
        {
            // Throws on a null instance. A null or unrecognized TimeZoneId is passed to
            // PeakTimeZoneInfo unchanged, and that method decides the outcome.
            if (configurations is null)
            {
                throw new ArgumentNullException(nameof(configurations));
            }

            return Peak.Tools.PeakTimeZoneInfo.GetTimeZoneInfo(configurations.TimeZoneId);
        }
    }
}
