/*
 * Holds a light summary of a template: its Id, name, tags and name translations. Every constructor
 * leaves Tags non-null, and the serializer leaves the Tags key out when it is empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Models
{
  public class TemplateModelLite
  {
    public TemplateModelLite()
    {
      Tags = new string[0];
    }

    /// <summary>
    /// ToArray copies the tags, so later changes to the template's list do not reach this summary.
    /// </summary>
    public TemplateModelLite(TemplateModel model)
      : this(model.TemplateId, model.Name, model.Tags.ToArray(), model.FormNameTranslations)
    {
    }

    public TemplateModelLite(string templateId, string name, string[] tags, Dictionary<string, string> formNameTranslations)
    {
      TemplateId = templateId;
      Name = name;
      // A null tags argument becomes an empty array, which ShouldSerializeTags then leaves out of
      // the JSON.
      Tags = tags ?? new string[0];
      FormNameTranslations = formNameTranslations;
    }

    public string TemplateId { get; set; }
    public string Name { get; set; }
    public string[] Tags { get; set; }

    public Dictionary<string, string> FormNameTranslations { get; set; }

    public bool ShouldSerializeTags() => Tags != null && Tags.Length > 0;
  }
}
