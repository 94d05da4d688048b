/*
 * Holds one row's cells, each with a value string and a formula string, along with an integer
 * index for the row.
 */
using System.Collections.Generic;

namespace Obberio.Nest;

public class RowContentWithIndex
{
    public class CellContent
    {
        public string Value
        {
            get;
            set;
        }

        public string Formula
        {
            get;
            set;
        }
    }

    public IReadOnlyList<CellContent> Content
    {
        get;
        set;
    }

    public int Index
    {
        get;
        set;
    }
}
