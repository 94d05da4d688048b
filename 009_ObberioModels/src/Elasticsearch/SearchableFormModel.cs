/*
 * Turns a form into a document for the search index. The mapping constructor copies the form's id,
 * name, tags, dates and status flags, takes the revision as a separate argument, and asks
 * Validator.Instance whether the form is valid. Rows, DateSuggests and RefPdfLinks start empty and
 * are left for other code to fill. Tags and those three lists are written to JSON only when they
 * are non-empty. The base class's date accessors both point at FormDate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Obberio.Models.Elasticsearch
{
  public class SearchableFormModel : SearchableModel
  {
    /// <summary>
    /// Every list is created here, and the mapping constructor chains to this one, so no list is
    /// null right after construction.
    /// </summary>
    public SearchableFormModel()
    {
      Rows = new List<Row>();
      Tags = new List<InnerValue<string>>();
      RefPdfLinks = new List<RefPdfLinksModel>();
      DateSuggests = new List<RelativeDateSuggest>();
    }

    /// <summary>
    /// formModel is dereferenced at once, so passing null throws NullReferenceException.
    /// </summary>
    public SearchableFormModel(FormModel formModel, string revision) : this()
    {
      Id = formModel.Id;
      Rev = revision;
      Name = formModel.Name;

      // Null or empty tags leave the list empty. Otherwise each tag becomes an InnerValue; for
      // example, tags "a" and "b" are written as [{"Value":"a"},{"Value":"b"}].
      if(formModel.Tags is not null && formModel.Tags.Any())
        Tags.AddRange(formModel.Tags.Select(t => new InnerValue<string> { Value = t }));

      // Only the DateTime part of FormDate is copied, so the search document holds a plain
      // DateTime.
      FormDate = formModel.FormDate.DateTime;
      FormDateHasTime = formModel.FormDateHasTime;

      // Validity is computed at mapping time; later changes to the form are not reflected until
      // the document is built again.
      IsValid = Validator.Instance.IsValid(formModel);

      // A form with no due date leaves DueDate null.
      if (formModel.DueDate.HasValue)
        DueDate = formModel.DueDate.Value.DateTime;

      IsLate = formModel.IsLate;
      // InProgress is the inverse of the archived flag: an archived form gives false.
      InProgress = !formModel.IsArchived;
      IsVerified = formModel.IsVerified;
      IsVerifiedSatisfactory = formModel.IsVerifiedSatisfactory;
      IsInNoProduction = formModel.IsInNoProduction;
    }

    public List<RelativeDateSuggest> DateSuggests { get; private set; }
    public string Rev { get; set; }

    public List<InnerValue<string>> Tags { get; private set; }
    public DateTime FormDate { get; set; }
    public bool FormDateHasTime { get; set; }

    /// <summary>
    /// DefaultValueHandling.Include writes false even under settings that omit default values, so
    /// the field is always present in the document and never missing.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
    public bool IsValid { get; set; }
    public bool IsLate { get; set; }
    public bool InProgress { get; set; }
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
    public bool IsVerified { get; set; }
    public bool IsVerifiedSatisfactory { get; set; }

    public List<Row> Rows { get; private set; }

    /// <summary>
    /// Fixed string tokens, one per named value, grouped as true/false/NA followed by pairs of
    /// states.
    /// </summary>
    public class Constants
    {
      public const string SearchableTrue = @"504a9af12f40416b840cdce7c6043b6e";
      public const string SearchableFalse = @"84dbc9f9fc2a44c29f1aa73633068ccf";
      public const string SearchableNA = @"a4aea665b8084c0382c0af371184d606";

      public const string SearchableStateC = @"28e6a187048740848712c6df2f559e34";
      public const string SearchableStateNC = @"ce6c011696da46a594e2eea8937770c4";
      public const string SearchableStateS = @"eb59bc65b9734c988710a5852e6513bb";
      public const string SearchableStateI = @"f491b9244bbb4c86a967e3e37b8f3c07";

      public const string SearchableStateM = @"141f034878744754a88843f02c33842e";
      public const string SearchableStateOFI = @"84f7a9a27265493bb31e5cb75bfe4e43";

      public const string SearchableStateGreen = @"26a3a71a042e4ecab6e6a960f9e3a82e";
      public const string SearchableStateRed = @"fc85df7d02a94901a7cc434436361a61";
      public const string SearchableStateYellow = @"1f65f3df4bf54903a53e458f1740bb8c";
      public const string SearchableStateMale = @"0833f86934e34afbb30b66689335523c";
      public const string SearchableStateFemale = @"37e9a4746de547cbaccc3087094761cf";
      public const string SearchableStateAlreadyObserved = @"d37806e7d6b94935abc48d5a8e064d40";
      public const string SearchableStateNoProduction = @"d39eac64d10840f7a91e274ca985d278";

      public const string SearchableStatePass = @"bafc21c48c084144b5ee41988fc8ee10";
      public const string SearchableStateFail = @"91c08fa40a9d4037b438542fce65dc42";

      public const string SearchableStateAccepted = @"2c371b365da74978afb4f4f0bb6fa2d3";
      public const string SearchableStateRefused = @"47c6ec76fd1b4269845a5238c6c6d5a6";

      public const string SearchableStatePositive = @"baba2417a11340da8d5b4a5e3ff64e8d";
      public const string SearchableStateNegative = @"6e4825b71963452a8e77772b3a68e4e9";

      public const string SearchableStateAcceptable = @"97d9d8a69727401c97081bf6b8af28e9";
      public const string SearchableStateUnacceptable = @"d5cca20c338948d89113d10a62f17014";

      public const string SearchableStateClean = @"f20e7c3c4c1f43a0a302ffe205e8afb3";
      public const string SearchableStateDirty = @"9414e07423b94730b29740507d61e892";

      public const string SearchableStateCheck = @"e408c664ce1e422486016201cdef54a4";
      public const string SearchableStateCross = @"08596aeecb5c436a9eb8cc6660130056";

      public const string SearchableStateHappy = @"5c8c6b92747b4989a657cd2386be50aa";
      public const string SearchableStateSad = @"eefc6b1331f546edb3cc810047b326c9";
    }

    /// <summary>
    /// Numbering starts at 1, so January to December match month numbers 1 to 12. The relative
    /// periods continue from Today at 13 to LastYear at 20.
    /// </summary>
    public enum RelativeDateSuggest
    {
      January = 1,
      February,
      March,
      April,
      May,
      June,
      July,
      August,
      September,
      October,
      November,
      December,
      Today,
      Yesterday,
      ThisWeek,
      LastWeek,
      ThisMonth,
      LastMonth,
      ThisYear,
      LastYear
    }
    public DateTime? DueDate { get; set; }

    public List<RefPdfLinksModel> RefPdfLinks { get; private set; }
    public bool IsInNoProduction { get; set; }

    /// <summary>
    /// The constructor never sets this, so it stays false unless assigned; Include still writes
    /// that false.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
    public bool IsSoftDeleted { get; set; }

    /// <summary>
    /// Code working on SearchableModel reads this value, so generic date handling uses the form's
    /// date here.
    /// </summary>
    [JsonIgnore]
    public override DateTime DateTime => FormDate;
    
    [JsonIgnore]
    public override string DateFieldName => nameof(FormDate);

    public bool ShouldSerializeTags() => Tags != null && Tags.Count > 0;
    /// <summary>
    /// Rows are written only if at least one row has a cell. Two rows with zero cells each are
    /// therefore left out entirely.
    /// </summary>
    public bool ShouldSerializeRows() => Rows is not null && Rows.Count > 0 && Rows.Any(r => r.Cells.Count > 0);
    public bool ShouldSerializeRefPdfLinks() => RefPdfLinks != null && RefPdfLinks.Count > 0;
    public bool ShouldSerializeDateSuggests() => DateSuggests != null && DateSuggests.Count > 0;

    /// <summary>
    /// Pairs a name with a LinkHistoryId Guid.
    /// </summary>
    public class RefPdfLinksModel
    {
      public string Name { get; set; }
      public Guid LinkHistoryId { get; set; }
    }
  }
}
