/*
 * Base for search documents: Id, CompanyId and Name are written, while each subclass supplies its
 * own date and date field name outside the JSON.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models.Elasticsearch
{
  public abstract class SearchableModel
  {
    public string Id { get; set; }
    public string CompanyId { get; set; }
    public string Name { get; set; }
    [JsonIgnore] public abstract DateTime DateTime { get; }
    [JsonIgnore] public abstract string DateFieldName { get; }
  }
}
