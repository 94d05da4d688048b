/*
 * Converts PermissionsModel to and from a JSON object that has one boolean property per
 * permission. Reading starts from an existing model or from BriveviaRoles.Limited and applies each
 * recognised property. Properties it does not recognise are stored in MissingProperties, and
 * inverted-default permissions that are absent are set to true. Writing emits RoleId, the
 * permissions, the stored unrecognised properties, tags and companies, in a layout chosen by
 * LinkedUserModelVersion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obberio.Models.Users
{
    public class UserPermissionsJsonConverter : JsonConverter<PermissionsModel>
    {
        /// <summary>
        /// Returns a snapshot array, so later reads that add properties do not change what the
        /// caller holds.
        /// </summary>
        public static IEnumerable<JProperty> GetMissingPermissionsProperties(PermissionsModel permissions)
        {
            return permissions.MissingProperties.ToArray();
        }

        public override PermissionsModel ReadJson(JsonReader reader, Type objectType, PermissionsModel existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            // Whichever instance is chosen here is modified in place and returned.
            PermissionsModel permissions = hasExistingValue ? existingValue : BriveviaRoles.Limited;

            // Starts with every inverted-default permission; each one found in the JSON is
            // removed, and those left are set to true afterwards. For example, a missing
            // CanSoftDelete becomes true, while CanSoftDelete set to false in the JSON stays
            // false.
            var s = PermissionsModel.PermissionsWithInvertedDefaultValue.ToList();

            JObject jObject = JObject.Load(reader);
            foreach (JProperty prop in jObject.Properties())
            {
                // A permission-named property whose value is not a boolean falls through to
                // MissingProperties, as does a RoleId that is not a valid Guid.
                if (prop.Value.Type == JTokenType.Boolean && Enum.TryParse(prop.Name, out UserPermissions permission))
                {
                    s.Remove(permission);

                    permissions[permission] = prop.Value.Value<bool>();
                }
                else if (prop.Name == nameof(PermissionsModel.RoleId) && Guid.TryParse(prop.Value.Value<string>(),
                    out Guid roleId))
                {
                    permissions.RoleId = roleId;
                }
                else if (prop.Name == nameof(PermissionsModel.UserTags) && prop.Value.Type == JTokenType.Array)
                {
                    // Replaces the existing tag set rather than adding to it.
                    permissions.UserTags = new HashSet<string>(prop.Value.Values<string>());
                }
                else if (prop.Name == nameof(PermissionsModel.FileStorageAccessibleCompanies) &&
                         prop.Value.Type == JTokenType.Array)
                {
                    permissions.FileStorageAccessibleCompanies =
                        new HashSet<string>(prop.Value.Values<string>());
                }
                else
                {
                    // Kept so that WriteJson can emit the property again.
                    permissions.MissingProperties.Add(prop);
                }
            }

            foreach (UserPermissions item in s)
            {
                permissions[item] = true;
            }

            return permissions;
        }

        public override void WriteJson(JsonWriter writer, PermissionsModel value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(nameof(PermissionsModel.RoleId));
            writer.WriteValue(value.RoleId);

            // From version 18 the tags follow RoleId directly; older versions write them after the
            // unrecognised properties.
            if (value.LinkedUserModelVersion >= 18)
            {
                SerializeUserTags(writer, value);
            }

            foreach (UserPermissions perm in PermissionsModel.KnownPermissions)
            {
                // Versions below 18 do not write these two permissions.
                if (value.LinkedUserModelVersion < 18 &&
                    (perm == UserPermissions.CanSeeActionDetails ||
                     perm == UserPermissions.CanAccessFileStorage)) continue;

                // With DefaultValueHandling.Ignore, a value equal to its default is left out. On
                // read, an omitted true default is restored, but an omitted false default keeps
                // whatever value the starting instance held.
                if (serializer.DefaultValueHandling == DefaultValueHandling.Ignore &&
                    value[perm] == PermissionsModel.DefaultPermissionValues[perm])
                {
                    continue;
                }

                writer.WritePropertyName(perm.ToString());
                writer.WriteValue(value[perm]);
            }

            foreach (JProperty missingProperty in value.MissingProperties)
            {
                missingProperty.WriteTo(writer);
            }

            if (value.LinkedUserModelVersion < 18)
            {
                SerializeUserTags(writer, value);
            }

            // A null or empty company set writes no property.
            if (value.FileStorageAccessibleCompanies is { Count: > 0 })
            {
                writer.WritePropertyName(nameof(PermissionsModel.FileStorageAccessibleCompanies));
                writer.WriteStartArray();

                foreach (string item in value.FileStorageAccessibleCompanies)
                {
                    writer.WriteValue(item);
                }

                writer.WriteEndArray();
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes the tag array only when the set is non-null and non-empty.
        /// </summary>
        private static void SerializeUserTags(JsonWriter writer, PermissionsModel value)
        {
            if (value.UserTags is { Count: > 0 })
            {
                writer.WritePropertyName(nameof(PermissionsModel.UserTags));
                writer.WriteStartArray();

                foreach (string item in value.UserTags)
                {
                    writer.WriteValue(item);
                }

                writer.WriteEndArray();
            }
        }
    }
}
