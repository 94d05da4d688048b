/*
 * Models companies stored as documents whose key is the company Id prefixed with "Company_". A
 * Site stands for a single company and reports its own Id as its only site, while a Regroupment
 * holds a sorted list of site Ids and reports those instead. Both clamp their model version to at
 * least 2. CompanyEqualityComparer treats two companies as equal when their Id strings match.
 * TimeFormat and AccessCredentials are small value holders.
 */
using Newtonsoft.Json;
using Peak.Tools;
using System.Collections.Generic;

namespace Obberio.Models
{
  public abstract class Company
  {
    [JsonProperty(Order = 2)]
    public string Id { get; set; }
    [JsonProperty(Order = 3)]
    public string Name { get; set; }

    [JsonIgnore]
    public string CouchId => IdFrom(Id);

    /// <summary>
    /// Example: companyId "42" gives "Company_42"; a null companyId yields the bare prefix, because
    /// interpolation renders null as empty.
    /// </summary>
    public static string IdFrom(string companyId) => $"{Constants.IdPrefix}{companyId}";

    public abstract IEnumerable<string> GetSiteIds();

    public static class Constants
    {
      public const string IdPrefix = "Company_";
    }
  }

  public class Site : Company
  {
    private int _modelVersion;

    public Site()
    {
      SiteModelVersion = 2;
    }

    [JsonProperty(Order = 1)]
    public int SiteModelVersion
    {
      get => _modelVersion;
      // Values below 2 are raised to 2, so reading a stored version of 1 keeps 2, while 5 is kept
      // as 5.
      set => _modelVersion = System.Math.Max(value, 2);
    }

    [JsonProperty(Order = 4)]
    public string CloudFileStorageSystem { get; set; }

    public override IEnumerable<string> GetSiteIds()
    {
      return new[] { Id };
    }
  }

  public class Regroupment : Company
  {
    private int _modelVersion;

    public Regroupment()
    {
      SiteIds = new SortedListBy<string, string>(s => s);
      RegroupmentModelVersion = 2;
    }

    [JsonProperty(Order = 1)]
    public int RegroupmentModelVersion
    {
      get => _modelVersion; set => _modelVersion = System.Math.Max(value, 2);
    }

    [JsonProperty(Order = 4)]
    public SortedListBy<string, string> SiteIds { get; }

    public override IEnumerable<string> GetSiteIds() => SiteIds;

    /// <summary>
    /// Newtonsoft finds this method by its name, so a regroupment with no site Ids is written
    /// without a SiteIds key.
    /// </summary>
    public bool ShouldSerializeSiteIds() => SiteIds != null && SiteIds.Count > 0;
  }

  public class CompanyEqualityComparer : IEqualityComparer<Company>, IEqualityComparer<Site>, IEqualityComparer<Regroupment>
  {
    /// <summary>
    /// Only Id is compared; a null x or y throws NullReferenceException here, and two null Ids
    /// count as equal.
    /// </summary>
    public bool Equals(Company x, Company y) => x.Id == y.Id;

    public int GetHashCode(Company company) => company.Id.GetHashCode();

    public bool Equals(Site x, Site y) => x.Id == y.Id;

    public int GetHashCode(Site site) => site.Id.GetHashCode();

    public bool Equals(Regroupment x, Regroupment y) => x.Id == y.Id;

    public int GetHashCode(Regroupment regroupment) => regroupment.Id.GetHashCode();
  }

  public class TimeFormat
  {
    public static string Default { get { return string.Empty; } }
    public static string TimeFormat24H { get { return "HH:mm"; } }
    public static string TimeFormat12H { get { return "h:mm tt"; } }
  }

  public class AccessCredentials
  {
    public string Username { get; set; }
    public string Password { get; set; }
  }
}
