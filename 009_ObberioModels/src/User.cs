/*
 * Models a user account stored as ordered JSON, including its credentials, profile fields with
 * last-modified stamps, a permissions object and the companies the user belongs to. Access checks
 * go through Companies, RegroupmentId and the permissions' user tags. Two legacy flags forward to
 * the permissions indexer and are written only for user model versions below 18. Unknown JSON keys
 * are kept in MissingProperties so they are written back. Before each write and after each read,
 * the serialization callbacks copy UserModelVersion into Permissions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Peak.Tools;
using Peak.Tools.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace Obberio.Models
{
  public class GetUserResponse : User
  {
    public SsoConfigurations SsoConfigurations { get; set; }
  }

  public class User
  {
    private string _linkId;
    private int _modelVersion;

    /// <summary>
    /// Newtonsoft uses this parameterless constructor when reading, so a user whose JSON has no
    /// Permissions key keeps BriveviaRoles.Limited.
    /// </summary>
    public User() : this(BriveviaRoles.Limited)
    {
    }

    public User(PermissionsModel permissions)
    {
      UserModelVersion = 18;
      Companies = new SortedListBy<Company, string>(c => c.Id);
      Permissions = permissions;
    }

    #region Properties
    [JsonProperty(Order = 1)]
    public int UserModelVersion
    {
      get => _modelVersion;
      // Versions below 14 are raised to 14, while new users start at 18.
      set => _modelVersion = Math.Max(value, 14);
    }

    [JsonProperty(Order = 2)]
    public string Id { get; set; }

    [JsonProperty(Order = 3)]
    public string Username { get; set; }

    [JsonProperty(Order = 4)]
    public DateTimeOffset UsernameLastModified { get; set; }

    [JsonProperty(Order = 5)]
    public string LinkId
    {
      // When no link id is set, or it is empty, the Username is returned instead; for example, a
      // null _linkId with Username "u1" gives "u1".
      get => string.IsNullOrEmpty(_linkId) ? Username : _linkId;
      set => _linkId = value;
    }

    [JsonProperty(Order = 6)]
    public string RegroupmentId { get; set; }

    [JsonProperty(Order = 7)]
    public string Password { get; set; }

    [JsonProperty(Order = 8)]
    public DateTimeOffset PasswordLastModified { get; set; }

    [JsonProperty(Order = 9)]
    public string FullName { get; set; }

    [JsonProperty(Order = 10)]
    public DateTimeOffset FullNameLastModified { get; set; }

    [JsonProperty(Order = 11)]
    public bool IsNestUser { get; set; }

    [JsonProperty(Order = 12)]
    public DateTimeOffset IsNestUserLastModified { get; set; }

    [JsonProperty(Order = 13)]
    public bool EmailNotification { get; set; }

    [JsonProperty(Order = 14)]
    public DateTimeOffset EmailNotificationLastModified { get; set; }

    [JsonProperty(Order = 15)]
    public SignatureModel Signature { get; set; }

    [JsonProperty(Order = 16)]
    public DateTimeOffset SignatureLastModified { get; set; }

    [JsonProperty(Order = 17)]
    public string SignatureChangedByDeviceId { get; set; }

    [JsonProperty(Order = 18)]
    public string SignatureChangedByDeviceName { get; set; }

    [JsonProperty(Order = 19)]
    public string SignatureChangedByAdditionalData { get; set; }

    [JsonProperty(Order = 20)]
    public PermissionsModel Permissions { get; set; }

    [JsonProperty(Order = 21)]
    public DateTimeOffset PermissionsLastModified { get; set; }

    [JsonProperty(Order = 22)]
    public SortedListBy<Company, string> Companies { get; }

    [JsonProperty(PropertyName = "CompanyId", Order = 23)]
    public string CompanyIdObsolete { get; set; }

    [JsonProperty(Order = 24)]
    public string UserSoftDeletedByUserLinkId { get; set; }

    [JsonProperty(Order = 25)]
    public string UserSoftDeletedByUserCompanyId { get; set; }

    [JsonProperty(Order = 26)]
    public string Language { get; set; }

    [JsonProperty(Order = 27)]
    public bool CanAccessFileStorage
    {
      // This reads and writes through the Permissions indexer, so a null Permissions throws. In
      // JSON written by this class, Permissions (order 20) comes before this key, so an old flag
      // is applied to the permissions object that was already read.
      get => Permissions[UserPermissions.CanAccessFileStorage];
      set => Permissions[UserPermissions.CanAccessFileStorage] = value;
    }

    [JsonProperty(Order = 28)]
    public bool CanSeeActionDetails
    {
      get => Permissions[UserPermissions.CanSeeActionDetails];
      set => Permissions[UserPermissions.CanSeeActionDetails] = value;
    }

    [JsonProperty(Order = 29)]
    public string PreferredFormLanguage { get; set; }

    [JsonProperty(Order = 31)]
    public int FailedConnectionAttempt { get; set; }

    [JsonProperty(Order = 32)]
    public bool IsLockedOut { get; set; }

    [JsonProperty(Order = 33)]
    public DateTime LastLockoutDate { get; set; }

    /// <summary>
    /// A value of "device" is left out when writing; when reading, a missing key keeps the
    /// initializer's "device".
    /// </summary>
    [DefaultValue("device")]
    [JsonProperty(Order = 34, DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string ColorTheme { get; set; } = "device";

    [JsonProperty(Order = 35)]
    public string SsoSubjectId { get; set; }

    [JsonProperty(Order = 36)]
    public DateTimeOffset SsoSubjectIdLastModified { get; set; }

    [JsonIgnore]
    public bool IsSsoLinked => !string.IsNullOrEmpty(SsoSubjectId);

    [JsonProperty(Order = 37)]
    public bool IsSsoExempt { get; set; }

    [JsonProperty(Order = 38)]
    public DateTimeOffset IsSsoExemptLastModified { get; set; }

    /// <summary>
    /// JSON keys with no matching member are collected here and written back out, so fields this
    /// class does not know about survive a read and write.
    /// </summary>
    [JsonExtensionData(ReadData = true, WriteData = true)]
    public IDictionary<string, JToken> MissingProperties { get; } = new Dictionary<string, JToken>();

    [JsonIgnore]
    public string DatabaseId
    {
      get
      {
        // A user without a regroupment uses the Id of the first entry in Companies; an empty
        // Companies throws InvalidOperationException from First().
        if (!IsRegroupment) return Companies.First().Id;
        return RegroupmentId;
      }
    }

    [JsonIgnore]
    public bool IsRegroupment => !string.IsNullOrEmpty(RegroupmentId);

    [JsonIgnore]
    public bool IsInfrastructureRole => Permissions.RoleId == BriveviaCustomRoles.Infrastructure.Id;

    [JsonIgnore]
    public bool IsAPIRole => Permissions.RoleId == BriveviaCustomRoles.API.Id;

    [JsonIgnore]
    public bool IsDbUploadRole => Permissions.RoleId == BriveviaCustomRoles.DbUpload.Id;

    #endregion

    #region Methods

    public static bool HasAccessToTags(HashSet<string> userTags, IEnumerable<string> tags)
    {
      // An empty userTags means no restriction. Otherwise at least one tag must overlap: userTags
      // {"a"} with tags ["b","a"] gives true, and with no tags it gives false.
      return !userTags.Any() || tags.Any(userTags.Contains);
    }

    public bool HasAccessToCompany(string companyId)
    {
      // A match on any company Id or on RegroupmentId grants access; a null companyId matches when
      // RegroupmentId is also null.
      return Companies.Any(c => c.Id == companyId) || RegroupmentId == companyId;
    }

    public bool HasAccessToTags(IEnumerable<string> tags)
    {
      return HasAccessToTags(Permissions.UserTags, tags);
    }

    public string GetInitials()
    {
      // Names are split on spaces, commas and periods, and each word becomes its uppercased first
      // letter followed by a period. Each part of a hyphenated word is handled the same way. For
      // example, "jean-luc picard" gives "J.-L. P." A null FullName throws.
      string[] names = FullName.Split(new char[] { ' ', ',', '.' }, StringSplitOptions.RemoveEmptyEntries);
      return string.Join(" ", names.Select(name =>
      {
        if (name.Contains('-'))
          name = string.Join("-", name.Split('-').Select(subname => !subname.Any() ? string.Empty : subname.Substring(0, 1).ToUpper() + "."));
        else
          name = name.Substring(0, 1).ToUpper() + ".";
        return name;
      }));
    }

    #endregion

    #region Should serialize methods
    /// <summary>
    /// LinkId is written only when it was set explicitly, even to an empty string, so the Username
    /// fallback is never stored as a link id.
    /// </summary>
    public bool ShouldSerializeLinkId() => _linkId != null;
    /// <summary>
    /// Because the version is clamped to at least 14, the legacy flags are written only for
    /// versions 14 to 17.
    /// </summary>
    public bool ShouldSerializeCanAccessFileStorage() => UserModelVersion < 18;
    public bool ShouldSerializeCanSeeActionDetails() => UserModelVersion < 18;
    #endregion

    #region Add information to user model
    /// <summary>
    /// Inside User, the name Company refers to this nested class, not to Obberio.Models.Company, so
    /// Companies holds plain Id and Name pairs.
    /// </summary>
    public class Company
    {
      [JsonProperty(Order = 1)]
      public string Id { get; set; }
      [JsonProperty(Order = 2)]
      public string Name { get; set; }
    }

    public class SignatureModel
    {
      [JsonProperty(Order = 1)]
      [JsonConverter(typeof(SizeFJsonConverter))]
      public SizeF Size { get; set; }

      [JsonProperty(Order = 2)]
      [JsonConverter(typeof(LinesJsonConverter))]
      public List<List<PointF>> Lines { get; set; }
    }

    #endregion

    /// <summary>
    /// Runs before writing, so the permissions object carries this user's current model version.
    /// </summary>
    [OnSerializing]
    internal void OnSerializing(StreamingContext context)
    {
      if (Permissions != null)
        Permissions.LinkedUserModelVersion = UserModelVersion;
    }

    /// <summary>
    /// Runs after all properties are read, so the version copied into Permissions is the one from
    /// the JSON, after clamping.
    /// </summary>
    [OnDeserialized]
    internal void OnDeserialized(StreamingContext context)
    {
      if (Permissions != null)
        Permissions.LinkedUserModelVersion = UserModelVersion;
    }
  }

  public class UserCompanyMapping
  {
    public string Id { get; set; }
    public string Username { get; set; }
    public string CompanyId { get; set; }
    public string UserLinkId { get; set; }
    public List<string> Roles { get; set; }
  }

  public class UserLite
  {
    public string Username { get; set; }
    public string FullName { get; set; }
    public string LinkId { get; set; }
  }
}
