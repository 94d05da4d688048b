/*
 * Copies a saved result into a search document: the normalized id, name, user name, date, the
 * criteria and both result totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Peak.Tools;
using Obberio.Models.Criteria;

namespace Obberio.Models.Elasticsearch
{
  public class SearchableSavedResults : SearchableModel
  {
    public SearchableSavedResults() => Criteria = new List<DisplayedCriteria>();

    public SearchableSavedResults(SavedResults savedResults) : this()
    {
      // Normalize is called here in static form rather than as an extension on the id.
      Id = CommonExtensions.Normalize(savedResults.Id);
      Name = savedResults.Name;
      UserFullName = savedResults.UserFullName;
      Date = savedResults.Date;

      // Only the dictionary's values are kept and its keys are dropped; a null or empty dictionary
      // leaves Criteria empty.
      if (savedResults.Criterias is not null && savedResults.Criterias.Any())
        Criteria.AddRange(savedResults.Criterias.Values);

      TotalSatisfactoryResults = savedResults.TotalSatisfactoryResults;
      TotalUnsatisfactoryResults = savedResults.TotalUnsatisfactoryResults;
    }

    public string UserFullName { get; set; }
    public DateTime Date { get; set; }
    public List<DisplayedCriteria> Criteria { get; set; }

    /// <summary>
    /// Include keeps a total of 0 in the JSON instead of omitting it.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
    public int TotalSatisfactoryResults { get; set; }

    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
    public int TotalUnsatisfactoryResults { get; set; }

    /// <summary>
    /// Date serves as the base class's date, so generic date handling uses the saved result's date.
    /// </summary>
    [JsonIgnore]
    public override DateTime DateTime => Date;
    
    [JsonIgnore]
    public override string DateFieldName => nameof(Date);
  }
}
