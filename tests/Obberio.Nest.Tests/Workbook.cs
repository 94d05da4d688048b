using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Obberio.Nest.Tests;

/// <summary>
/// Writes small .xlsx templates: cells with shared strings, numbers or formulas, merged ranges, comments and a lexicon sheet.
/// </summary>
internal sealed class Workbook
{
    private readonly List<(string Reference, object Value)> _cells = new();
    private readonly List<string> _merges = new();
    private readonly List<(string Reference, string Text)> _comments = new();
    private readonly List<string[]> _lexicon = new();

    public Workbook Text(string reference, string value) { _cells.Add((reference, value)); return this; }
    public Workbook Number(string reference, double value) { _cells.Add((reference, value)); return this; }
    public Workbook Formula(string reference, string formula) { _cells.Add((reference, new CellFormula(formula))); return this; }
    public Workbook Merge(string range) { _merges.Add(range); return this; }
    public Workbook Comment(string reference, string text) { _comments.Add((reference, text)); return this; }
    public Workbook LexiconRow(params string[] values) { _lexicon.Add(values); return this; }

    public byte[] ToBytes()
    {
        using var stream = new MemoryStream();
        using (var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
        {
            var workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook(new Sheets());
            var strings = new List<string>();

            AddSheet(workbookPart, "Form", _cells, strings, _merges, _comments);
            if (_lexicon.Count > 0)
            {
                var lexiconCells = _lexicon.SelectMany((row, r) => row.Select((value, c) => ($"{(char)('A' + c)}{r + 1}", (object)value))).ToList();
                AddSheet(workbookPart, "Lexicon", lexiconCells, strings, new List<string>(), new List<(string, string)>());
            }

            var sharedStrings = workbookPart.AddNewPart<SharedStringTablePart>();
            sharedStrings.SharedStringTable = new SharedStringTable(strings.Select(s => new SharedStringItem(new DocumentFormat.OpenXml.Spreadsheet.Text(s))));
        }

        return stream.ToArray();
    }

    private static void AddSheet(WorkbookPart workbookPart, string name, List<(string Reference, object Value)> cells, List<string> strings,
        List<string> merges, List<(string Reference, string Text)> comments)
    {
        var sheetPart = workbookPart.AddNewPart<WorksheetPart>();
        var sheetData = new SheetData();
        foreach (var rowGroup in cells.GroupBy(c => uint.Parse(new string(c.Reference.Where(char.IsDigit).ToArray()))).OrderBy(g => g.Key))
        {
            var row = new Row { RowIndex = rowGroup.Key };
            foreach (var (reference, value) in rowGroup.OrderBy(c => c.Reference.Length).ThenBy(c => c.Reference))
            {
                var cell = new Cell { CellReference = reference };
                switch (value)
                {
                    case string text:
                        strings.Add(text);
                        cell.DataType = CellValues.SharedString;
                        cell.CellValue = new CellValue(strings.Count - 1);
                        break;
                    case double number:
                        cell.CellValue = new CellValue(number);
                        break;
                    case CellFormula formula:
                        cell.CellFormula = formula;
                        break;
                }
                row.Append(cell);
            }
            sheetData.Append(row);
        }

        sheetPart.Worksheet = new Worksheet(sheetData);
        if (merges.Count > 0)
            sheetPart.Worksheet.Append(new MergeCells(merges.Select(m => new MergeCell { Reference = m })));

        if (comments.Count > 0)
        {
            var commentsPart = sheetPart.AddNewPart<WorksheetCommentsPart>();
            commentsPart.Comments = new Comments(new Authors(new Author("tests")),
                new CommentList(comments.Select(c => new Comment(new CommentText(new Run(new DocumentFormat.OpenXml.Spreadsheet.Text(c.Text)))) { Reference = c.Reference, AuthorId = 0 })));
        }

        var sheets = workbookPart.Workbook.Sheets!;
        sheets.Append(new Sheet { Id = workbookPart.GetIdOfPart(sheetPart), SheetId = (uint)sheets.Count() + 1, Name = name });
    }
}
