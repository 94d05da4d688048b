/*
 * Revision string and deletion flag that ChangesRevisionComparer sorts on.
 */
namespace DatabaseHelper.Models
{
    public interface IChangesRevision
    {
        string Revision { get; set; }
        bool IsDeleted { get; set; }
    }
}
