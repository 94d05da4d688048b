/*
 * One revision of a linked file: paths, change date, version, history id, head flag, and
 * signatures keyed by UserLinkId.
 */
using System;
using Newtonsoft.Json;
using Peak.Tools;

namespace Obberio.Models.Link
{
  public class LinkRevision
  {
    private int _modelVersion;

    public LinkRevision()
    {
      Signatures            = new SortedListBy<LinkSignature, string>(s => s.UserLinkId);
      // A new revision starts at model version 5. If the JSON has no such field, a deserialized
      // object keeps that 5.
      LinkRevisionModelVersion = 5;
    }

    [JsonProperty(Order = 1)]
    public int LinkRevisionModelVersion
    {
      get => _modelVersion;
      // Any value below 2 is raised to 2: for example, 0 or 1 is stored as 2, while 7 stays 7.
      set => _modelVersion = Math.Max(value, 2);
    }

    [JsonProperty(Order = 2)]
    public Guid Id { get; set; }

    [JsonProperty(Order = 3)]
    public string Name { get; set; }

    [JsonProperty(Order = 4)]
    public string OriginalPath { get; set; }

    [JsonProperty(Order = 5)]
    public string CopyPath { get; set; }

    [JsonProperty(Order = 6)]
    public DateTimeOffset ChangeDate { get; set; }

    [JsonProperty(Order = 7)]
    public int Version { get; set; }

    [JsonProperty(Order = 8)]
    public Guid HistoryId { get; set; }

    [JsonProperty(Order = 9)]
    public bool IsHead { get; set; }

    [JsonProperty(Order = 10)]
    public SortedListBy<LinkSignature, string> Signatures { get; }

    [JsonProperty(Order = 11)] public bool NoSignatureRequested { get; set; }

    public class LinkSignature
    {
      /// <summary>
      /// Written under the JSON key "Username", so the property name and the key differ.
      /// </summary>
      [JsonProperty("Username", Order = 1)]
      public string UserLinkId { get; set; }

      [JsonProperty(Order = 2)]
      public DateTimeOffset Date { get; set; }

      [JsonProperty(Order = 3)]
      public User.SignatureModel Signature { get; set; }
    }
  }
}
