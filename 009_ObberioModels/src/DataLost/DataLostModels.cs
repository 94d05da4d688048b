/*
 * Holds the records used to recover lost data. LastSequence stores a company's two sequence
 * counters. DataLostModels<T> carries the document id, company id, recovery state and resolved
 * state, and each subclass adds one typed property for the conflicted entity. SetEntity is how
 * that entity gets attached.
 */
using Obberio.Models.Link;

namespace Obberio.Models.DataLost
{
  public class LastSequence
  {
    public string CompanyId { get; set; }
    public long Sequence { get; set; }
    public long UserSequence { get; set; }
  }

  public class DataLostConflictedExistingTagsModel : DataLostModels<ExistingTags>
  {
    public ExistingTags ExistingTags { get; set; }

    public override void SetEntity(ExistingTags obj) => ExistingTags = obj;
  }

  public class DataLostConflictedFormModel : DataLostModels<FormModel>
  {
    public FormModel FormModel { get; set; }
    public override void SetEntity(FormModel obj) => FormModel = obj;
  }

  public class DataLostConflictedLinkRevisionModel : DataLostModels<LinkRevision>
  {
    public LinkRevision LinkRevision { get; set; }
    public override void SetEntity(LinkRevision obj) => LinkRevision = obj;
  }

  public class DataLostConflictedTemplateModel : DataLostModels<TemplateModel>
  {
    public TemplateModel TemplateModel { get; set; }
    public override void SetEntity(TemplateModel obj) => TemplateModel = obj;
  }

  public class DataLostConflictedUserModel : DataLostModels<User>
  {
    public User User { get; set; }
    public override void SetEntity(User obj) => User = obj;
  }

  public abstract class DataLostModels<T>
  {
    public string Id { get; set; }
    public string DocumentId { get; set; }
    public string CompanyId { get; set; }
    public RecoveryState State { get; set; }
    public ResolvedState Resolved { get; set; }
    /// <summary>
    /// Each subclass stores the object in its own single property, so code that holds only a
    /// DataLostModels&lt;T&gt; can attach the entity without knowing which subclass it has.
    /// </summary>
    public abstract void SetEntity(T obj);
  }
}
