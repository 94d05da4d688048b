/*
 * Copies a shared criteria set into a search document, with its user name, criteria, dates,
 * comment and five permission flags. When no expiry was given, it derives one from the share date.
 * The base class's date is the expiry, and IsExpired compares that expiry with the current time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Obberio.Models.Criteria;

namespace Obberio.Models.Elasticsearch
{
  public class SearchableSharedCriteria : SearchableModel
  {
    public SearchableSharedCriteria() => Criteria = new List<DisplayedCriteria>();

    public SearchableSharedCriteria(SharedCriterias sharedCriteria) : this()
    {
      Id              = sharedCriteria.Id.Normalize();
      UserFullName    = sharedCriteria.UserFullName;

      // Only the dictionary's values are kept; a null or empty dictionary leaves Criteria empty.
      if (sharedCriteria.DisplayedCriterias is not null && sharedCriteria.DisplayedCriterias.Any())
        Criteria.AddRange(sharedCriteria.DisplayedCriterias.Values);

      SharedDate = sharedCriteria.SharedDate;

      // DateTimeOffset.MinValue counts as no expiry. In that case expiry is set to 23:59:59 on the
      // calendar day 21 days after SharedDate; for example, a share made at 09:00 on day 1 of a
      // 31-day month expires on day 22 at 23:59:59. The new DateTime converts implicitly and takes
      // the local offset of the machine.
      DateTimeOffset plus21Days = SharedDate.AddDays(21);
      ExpiryDate = sharedCriteria.ExpiryDate == DateTimeOffset.MinValue
                     ? new DateTime(plus21Days.Year, plus21Days.Month, plus21Days.Day, 23, 59, 59)
                     : sharedCriteria.ExpiryDate;

      Comment = sharedCriteria.Comment;

      CanSeeLinkedDocuments = sharedCriteria.CanSeeLinkedDocuments;
      CanOpenLinkedDocuments = sharedCriteria.CanOpenLinkedDocuments;
      CanSeeSavedResults = sharedCriteria.CanSeeSavedResults;
      CanOpenSavedResults = sharedCriteria.CanOpenSavedResults;
      CanSeeActionDetails = sharedCriteria.CanSeeActionDetails;
    }

    public string UserFullName { get; set; }
    public DateTimeOffset SharedDate { get; set; }
    public DateTimeOffset ExpiryDate { get; set; }

    public List<DisplayedCriteria> Criteria { get; }
    public string Comment { get; set; }
    public bool CanSeeLinkedDocuments { get; set; }
    public bool CanOpenLinkedDocuments { get; set; }
    public bool CanSeeSavedResults { get; set; }
    public bool CanOpenSavedResults { get; set; }
    public bool CanSeeActionDetails { get; set; }
    /// <summary>
    /// Evaluated at every read against the current time, so the result can change while no field
    /// changes.
    /// </summary>
    [JsonIgnore]
    public bool IsExpired => ExpiryDate < DateTimeOffset.Now;
    
    /// <summary>
    /// Uses the DateTime part of the expiry, so generic date handling works on the expiry rather
    /// than the share date.
    /// </summary>
    [JsonIgnore]
    public override DateTime DateTime => ExpiryDate.DateTime;

    [JsonIgnore]
    public override string DateFieldName => nameof(ExpiryDate);
  }
}
