/*
 * Holds rows in a sequenced list and accepts them through Add or Insert at an index key.
 */
namespace Obberio.Models
{
    public interface IRowContainer
    {
        bool HasRowGroup { get; }
        SequencedList<IRow> SequencedRows { get; }

        void Add(IRow row);

        void Insert(int indexKey, IRow row);
    }
}
