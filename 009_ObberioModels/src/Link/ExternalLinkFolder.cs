/*
 * Models a folder tree of external links. Each folder holds plain, reference and copy links plus
 * child folders, each kept in a SortedListBy with its own string key. The Has properties and the
 * All enumerations walk the whole tree recursively, while AllLinksOfCurrentFolder covers only this
 * folder. Collections are written to JSON only when non-empty. The corruption fields are ignored
 * by JSON and exist only at runtime.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Peak.Tools;
using Obberio.Models.EditorElements;

namespace Obberio.Models.Link
{
  public class ExternalLinkFolder
  {
    /// <summary>
    /// A ConcurrentBag lets several threads add file names at the same time.
    /// </summary>
    [JsonIgnore]
    public ConcurrentBag<string> CorruptedFiles { get; set; } = new();

    public ExternalLinkFolder()
    {
      // Sort keys are as follows. Plain links use the name, then "_", then the file name of the
      // path; for example, name "Spec" with path "docs/a.pdf" gives "Spec_a.pdf". Ref links use
      // the id text, copies use the source path and folders use the name.
      ExternalLinks      = new SortedListBy<ExternalLink, string>(e => e.Name + "_" + System.IO.Path.GetFileName(e.Path));
      RefExternalLinks   = new SortedListBy<RefExternalLink, string>(r => r.Id.ToString());
      CopyExternalLinks  = new SortedListBy<CopyExternalLink, string>(c => c.SourcePath);
      ExternalFolders    = new SortedListBy<ExternalLinkFolder, string>(f => f.Name);
    }

    [JsonProperty(Order = 1)]
    public string Name { get; set; }

    [JsonProperty(Order = 2)]
    public SortedListBy<ExternalLink, string> ExternalLinks { get; }

    [JsonProperty(Order = 3)]
    public SortedListBy<RefExternalLink, string> RefExternalLinks { get; }

    [JsonProperty(Order = 4)]
    public SortedListBy<CopyExternalLink, string> CopyExternalLinks { get; }

    [JsonProperty(Order = 5)]
    public SortedListBy<ExternalLinkFolder, string> ExternalFolders { get; }

    /// <summary>
    /// A folder counts as empty only when it has no child folders and no links of any kind; one
    /// empty child folder already makes it non-empty.
    /// </summary>
    [JsonIgnore]
    public bool IsEmpty => ExternalFolders.Count == 0 && !HasLink;

    /// <summary>
    /// Checks this folder's three link lists, then recurses into every subfolder.
    /// </summary>
    [JsonIgnore]
    public bool HasLink => ExternalLinks.Count > 0 || RefExternalLinks.Count > 0 || CopyExternalLinks.Count > 0 || ExternalFolders.Any(f => f.HasLink);

    [JsonIgnore]
    public bool HasNearLink => ExternalLinks.Count > 0 || ExternalFolders.Any(f => f.HasNearLink);

    [JsonIgnore]
    public bool HasRefLink => RefExternalLinks.Count > 0 || ExternalFolders.Any(f => f.HasRefLink);

    [JsonIgnore]
    public bool HasCopyLink => CopyExternalLinks.Count > 0 || ExternalFolders.Any(f => f.HasCopyLink);

    /// <summary>
    /// Only plain links are tested, through Media.IsVideo on the path, both here and in every
    /// subfolder.
    /// </summary>
    [JsonIgnore]
    public bool HasVideoLink => ExternalLinks.Any(link => Media.IsVideo(link.Path)) || ExternalFolders.Any(f => f.HasVideoLink);

    [JsonIgnore]
    public bool IsFolderCorrupted { get; set; }

    /// <summary>
    /// Yields this folder's plain links, then copy links, then ref links, without descending into
    /// subfolders. Copy and ref links are returned as ExternalLink.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<ExternalLink> AllLinksOfCurrentFolder
    {
      get
      {
        foreach (ExternalLink link in ExternalLinks)
          yield return link;

        foreach (CopyExternalLink link in CopyExternalLinks)
          yield return link;

        foreach (RefExternalLink link in RefExternalLinks)
          yield return link;
      }
    }

    /// <summary>
    /// Depth-first: this folder's plain links come first, then each subfolder's links in list
    /// order, recursively; the same pattern is used for AllRefLinks and AllCopyLinks.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<ExternalLink> AllNearLinks
    {
      get
      {
        foreach (ExternalLink link in ExternalLinks)
          yield return link;

        foreach (ExternalLinkFolder folder in ExternalFolders)
          foreach (ExternalLink link in folder.AllNearLinks)
            yield return link;
      }
    }

    [JsonIgnore]
    public IEnumerable<RefExternalLink> AllRefLinks
    {
      get
      {
        foreach (RefExternalLink link in RefExternalLinks)
          yield return link;

        foreach (ExternalLinkFolder folder in ExternalFolders)
          foreach (RefExternalLink link in folder.AllRefLinks)
            yield return link;
      }
    }

    [JsonIgnore]
    public IEnumerable<CopyExternalLink> AllCopyLinks
    {
      get
      {
        foreach (CopyExternalLink link in CopyExternalLinks)
          yield return link;

        foreach (ExternalLinkFolder folder in ExternalFolders)
          foreach (CopyExternalLink link in folder.AllCopyLinks)
            yield return link;
      }
    }

    /// <summary>
    /// Json.NET skips empty lists through these methods, so a folder with no content is written
    /// with Name only.
    /// </summary>
    public bool ShouldSerializeExternalLinks() => ExternalLinks is not null && ExternalLinks.Count > 0;
    public bool ShouldSerializeRefExternalLinks() => RefExternalLinks is not null && RefExternalLinks.Count > 0;
    public bool ShouldSerializeCopyExternalLinks() => CopyExternalLinks is not null && CopyExternalLinks.Count > 0;
    public bool ShouldSerializeExternalFolders() => ExternalFolders is not null && ExternalFolders.Count > 0;
  }
}
