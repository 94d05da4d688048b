/*
 * Holds a form template that is persisted as JSON with a fixed property order, and turns it into
 * new forms. CreateForm serializes the template, strips the type marker, deserializes the JSON as
 * a FormModel, and then gives the form a new identity, date and version and empties the copied
 * histories. CreateFormWithActionDetail adds one Create entry on top of that. MergeTemplateInfos
 * carries the Id, tag history and action history from a stored template onto a replacement. The
 * ShouldSerialize methods keep empty collections and unset dates out of the JSON.
 */
using Newtonsoft.Json;
using Obberio.Models.Document;
using Obberio.Models.Link;
using Obberio.Models.VisualElements;
using System;
using System.Collections.Generic;
using System.Linq;
using Peak.Tools;
using Peak.Tools.Serialization;
using DatabaseHelper.Models;

namespace Obberio.Models
{
  public class TemplateModel
  {
    private string _templateId;
    private int _modelVersion;

    /// <summary>
    /// Get-only collections must be created here so that they are never null; when reading JSON,
    /// the serializer fills these existing instances.
    /// </summary>
    public TemplateModel()
    {
      Data = new Data();
      VisualElements = new SequencedList<IVisualElement>();
      Tags = new List<string>();
      TagsChanges = new SortedDictionary<string, DateTimeOffset>();
      SuggestedTagsByEditor = new Dictionary<string, List<string>>();
      SuggestedTagsForDocument = new List<string>();
      RefExternalLinkChanges = new SortedDictionary<Guid, DateTimeOffset>();
      ActionDetails = new SortedListBy<ActionDetail, Guid>(a => a.Id);
      TemplateModelVersion = 51;
      DefaultImageOrVideoValuesByTarget = new Dictionary<Target, string>();
      AutoincrementKeyNames = new List<string>();
      IgnoredRules = new List<IgnoredRule>();
    }

    #region Properties
    [JsonProperty(Order = 1)]
    public int TemplateModelVersion
    {
      get => _modelVersion;
      // Stored versions below 15 are raised to 15; for example, 10 becomes 15.
      set => _modelVersion = Math.Max(value, 15);
    }

    [JsonProperty(Order = 2)]
    public string TemplateId
    {
      get => _templateId;
      set
      {
        // Any string that parses as a Guid is stored as guid.Normalize(), so different spellings
        // of one Guid go through the same conversion. Other strings, and null (which TryParse
        // rejects), are kept as given.
        if (Guid.TryParse(value, out var guid))
        {
          _templateId = guid.Normalize();
        }
        else
        {
          _templateId = value;
        }
      }
    }

    [JsonProperty(Order = 3)]
    public string Name { get; set; }

    [JsonProperty(Order = 4)]
    public bool FormDateHasTime { get; set; }

    /// <summary>
    /// The JSON key stays "SourcePath" even though the property is SourceId; renaming it would stop
    /// stored templates from loading this value.
    /// </summary>
    [JsonProperty(PropertyName = "SourcePath", Order = 5)]
    public string SourceId { get; set; }

    [JsonProperty(Order = 6)]
    public FooterInformations FooterInformations { get; set; }

    [JsonProperty(Order = 7)]
    public DateTimeOffset LastImportedDate { get; set; }

    [JsonProperty(Order = 8)]
    public List<string> Tags { get; }

    [JsonProperty(Order = 9)]
    public SortedDictionary<string, DateTimeOffset> TagsChanges { get; }

    [JsonProperty(Order = 10)]
    public Dictionary<string, List<string>> SuggestedTagsByEditor { get; }

    [JsonProperty(Order = 11)]
    public List<string> SuggestedTagsForDocument { get; }

    [JsonProperty(Order = 12)]
    public ExternalLinkFolder ExternalLinkFolder { get; set; }

    [JsonProperty(Order = 13)]
    public SortedDictionary<Guid, DateTimeOffset> RefExternalLinkChanges { get; }

    [JsonProperty(Order = 14)]
    public Data Data { get; private set; }

    [JsonProperty(Order = 15)]
    public SortedListBy<ActionDetail, Guid> ActionDetails { get; }

    [JsonProperty(Order = 16)]
    public SequencedList<IVisualElement> VisualElements { get; }

    [JsonProperty(PropertyName = "FooterDate", Order = 17)]
    public DateTime FooterDateObsolete { get; set; }

    [JsonProperty(PropertyName = "TemplateVersion", Order = 18)]
    public int TemplateVersionObsolete { get; set; }

    [JsonProperty(Order = 19)]
    public string[] SupportedLanguages { get; set; }

    [JsonProperty(Order = 20)]
    public Dictionary<string, string> FormNameTranslations { get; set; }

    [JsonProperty(Order = 21)]
    public bool IncludeAiWarning { get; set; }

    /// <summary>
    /// The three JsonIgnore properties are not written, so CreateForm's JSON round trip never
    /// passes them on to the form.
    /// </summary>
    [JsonIgnore]
    public List<IgnoredRule> IgnoredRules { get; set; }

    [JsonIgnore]
    public Dictionary<Target, string> DefaultImageOrVideoValuesByTarget { get; }

    [JsonIgnore]
    public List<string> AutoincrementKeyNames { get; }       
    #endregion

    #region Methods

    /// <summary>
    /// Only the TemplateId and the two histories come from the old model; every other field of the
    /// new model stays as it is. Clearing first makes sure none of the new model's own entries
    /// survive next to the old ones.
    /// </summary>
    public static void MergeTemplateInfos(TemplateModel newTemplateModel, TemplateModel oldTemplateModel)
    {
      newTemplateModel.TemplateId = oldTemplateModel.TemplateId;
      newTemplateModel.TagsChanges.Clear();
      newTemplateModel.TagsChanges.AddRange(oldTemplateModel.TagsChanges);
      newTemplateModel.ActionDetails.Clear();
      newTemplateModel.ActionDetails.AddRange(oldTemplateModel.ActionDetails);
    }

    /// <summary>
    /// CreateForm clears ActionDetails, so the Create entry added here is the form's only action
    /// detail. Its AdditionalData records the origin as "Workspace" or "Linked form", depending on
    /// fromWorkspace.
    /// </summary>
    public FormModel CreateFormWithActionDetail(User user, string deviceId, string deviceName, bool fromWorkspace)
    {
      FormModel form = CreateForm();

      form.ActionDetails.Add(new ActionDetail
      {
        UserLinkId = user.LinkId,
        FullName = user.FullName,
        DeviceId = deviceId,
        DeviceName = deviceName,
        Date = DateTimeOffset.Now,
        Type = ActionType.Create,
        AdditionalData = PeakSerializer.Serialize(new { Origin = fromWorkspace ? "Workspace" : "Linked form" })
      });

      return form;
    }

    public FormModel CreateForm()
    {
      // Removing the "$type" metadata stops the recorded template type from steering
      // deserialization, so the JSON can be read as a FormModel.
      var json = PeakSerializer.GetAndRemoveProperty<string>("$type", PeakSerializer.Serialize(this), out _);
      // Every written template property that has a matching FormModel member is copied. Empty
      // collections and an unset LastImportedDate are not written, so the form keeps its own
      // defaults for those.
      FormModel form = PeakSerializer.Deserialize<FormModel>(json);

      form.Id = Guid.NewGuid().Normalize();
      form.FormModelVersion = TemplateModelVersion;
      // The current time goes through Normalize along with FormDateHasTime, so the template
      // decides how the form date is stored.
      form.FormDate = DateTimeOffset.Now.Normalize(FormDateHasTime);
      form.FormDateLastChanged = DateTimeOffset.Now;
      form.SupportedLanguages = SupportedLanguages;
      form.FormNameTranslations = FormNameTranslations;
      // The round trip copied the template's history. These clears make each new form start with
      // no tag changes, link changes or action details.
      form.TagsChanges.Clear();
      form.RefExternalLinkChanges.Clear();
      form.ActionDetails.Clear();

      return form;
    }
    #endregion

    #region Should serialize methods
    /// <summary>
    /// Each ShouldSerializeX method is picked up by Newtonsoft by name and leaves out the matching
    /// key when it returns false.
    /// </summary>
    public bool ShouldSerializeTags() => Tags != null && Tags.Count > 0;

    public bool ShouldSerializeTagsChanges() => TagsChanges != null && TagsChanges.Count > 0;

    public bool ShouldSerializeSuggestedTagsByEditor() => SuggestedTagsByEditor != null && SuggestedTagsByEditor.Count > 0;

    public bool ShouldSerializeSuggestedTagsForDocument() => SuggestedTagsForDocument != null && SuggestedTagsForDocument.Count > 0;

    public bool ShouldSerializeRefExternalLinkChanges() => RefExternalLinkChanges != null && RefExternalLinkChanges.Count > 0;

    /// <summary>
    /// DateTimeOffset.MinValue is the default of an unset date, so a template that was never
    /// imported has no LastImportedDate key.
    /// </summary>
    public bool ShouldSerializeLastImportedDate() => LastImportedDate != DateTimeOffset.MinValue;

    public bool ShouldSerializeActionDetails() => ActionDetails != null && ActionDetails.Count > 0;

    public bool ShouldSerializeSupportedLanguages() => SupportedLanguages != null && SupportedLanguages.Length > 0;

    #endregion
  }

}
