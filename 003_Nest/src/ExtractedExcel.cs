/*
 * Carries extracted spreadsheet data both as one TSV string and as a queue of indexed rows.
 */
using System.Collections.Generic;

namespace Obberio.Nest
{
    public 
    class ExtractedExcel
    {
        public string TSV { get; set; }
        public Queue<RowContentWithIndex> Lines { get; set; }

        public ExtractedExcel(string tsv, Queue<RowContentWithIndex> excelLines)
        { 
            TSV = tsv;
            Lines = excelLines;
        }
    }
}
