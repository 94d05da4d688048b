/*
 * Holds a list of rows, each mapping column ids to IModelLinker instances. Callers add, index,
 * remove and clear rows, and fetch one linker by row index and column id.
 */
using System.Collections.Generic;

namespace UIUtilities.ModelLinkers
{
    public class ModelLinkerContainer
    {
        public ModelLinkerContainer()
        {
            Rows = new List<Row>();
        }

        private List<Row> Rows { get; set; }

        public Row this[int index]
        {
            // Throws ArgumentOutOfRangeException for an index outside 0..Count-1.
            get => Rows[index];
        }

        public Row AddModelLinkerRow()
        {
            var rowData = new Row();
            Rows.Add(rowData);
            return rowData;
        }

        public IModelLinker GetModelLinker(int rowIndex, string columnId)
        {
            return Rows[rowIndex].GetModelLinker(columnId);
        }

        public void RemoveModelLinkerRow(int rowIndex)
        {
            Rows.RemoveAt(rowIndex);
        }

        public void RemoveLastModelLinkerRow()
        {
            // On an empty container Count - 1 is -1, so RemoveAt throws
            // ArgumentOutOfRangeException.
            RemoveModelLinkerRow(Rows.Count - 1);
        }

        public void ClearAll()
        {
            Rows.Clear();
        }

        public class Row
        {
            public Row()
            {
                ModelLinkers = new Dictionary<string, IModelLinker>();
            }

            private Dictionary<string, IModelLinker> ModelLinkers { get; set; }

            public void AddModelLinker(string columnId, IModelLinker modelLinker)
            {
                // Dictionary.Add throws ArgumentException if columnId is already present in this
                // row.
                ModelLinkers.Add(columnId, modelLinker);
            }

            public IModelLinker GetModelLinker(string columnId)
            {
                // A missing column yields null instead of throwing, unlike an out-of-range row
                // index.
                if (ModelLinkers.ContainsKey(columnId))
                {
                    return ModelLinkers[columnId];
                }

                return null;
            }

            public IReadOnlyCollection<IModelLinker> GetModelLinkers()
            {
                // Values is a live view of the dictionary, so linkers added later also show up in
                // a collection obtained earlier.
                return ModelLinkers.Values;
            }
        }
    }
}
