/*
 * Unpacks an .xlsx workbook, which is a zip archive, into a working folder under Paths.Nest. It
 * reads the shared string table, the first comments part, the main worksheet and an optional
 * lexicon sheet, then deletes that folder. The constructor does all of this. Shared strings must
 * be loaded first, because cells typed "s" hold an index into Values. Worksheet cells end up in
 * Content, keyed by row and then by cell reference, and each formula has its referenced cell
 * values substituted into its text. ExtractExcelLines later walks Content in row order to build a
 * text dump and a queue of rows.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Obberio.Models.Document;
using Obberio.Nest.Properties;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;

namespace Obberio.Nest;

public class ExcelReader
{
    #region Private Properties
    private string Filepath { get; set; }
    /// <summary>
    /// The working root is derived from the file path. Read deletes this whole folder at the end,
    /// so anything else stored under it is removed too.
    /// </summary>
    private string ExcelFileNameAsFolder => Path.Combine(Paths.Nest, CloudPath.GetDirectoryName(Filepath));
    private string UnzipFolder => Path.Combine(ExcelFileNameAsFolder, "unzip");
    private string XLFolder => Path.Combine(UnzipFolder, "xl");
    private string SheetsFolder => Path.Combine(XLFolder, "worksheets");
    /// <summary>
    /// Shared strings in document order. The list position is the number stored in the v element of
    /// any cell whose t attribute is "s".
    /// </summary>
    private List<string> Values { get; set; }
    private CultureInfo CurrentCultureInfo { get; }
    #endregion
    /// <summary>
    /// The outer key is the row's r attribute, such as "3". The inner key is the cell reference,
    /// such as "B3". Each cell keeps its resolved value and any rewritten formula.
    /// </summary>
    public Dictionary<string, Dictionary<string, RowContentWithIndex.CellContent>> Content { get; private set; }
    /// <summary>
    /// Populated only from mergeCell ref ranges of the main worksheet.
    /// </summary>
    public List<CellRange> MergedCells { get; private set; }
    public List<Comment> Comments { get; }
    public Lexicon Lexicon { get; }

    private class Constants
    {
        /// <summary>
        /// Underscores in formula text become spaces before references are substituted.
        /// </summary>
        public const char ExcelFormulaCharSpacer = '_';
    }

    /// <summary>
    /// Creates every collection so that Read, invoked from the public constructor after this one
    /// chains in, can fill them.
    /// </summary>
    private ExcelReader()
    {
        Values = new List<string>();
        Content = new Dictionary<string, Dictionary<string, RowContentWithIndex.CellContent>>();
        MergedCells = new List<CellRange>();
        Comments = new List<Comment>();
        Lexicon = new Lexicon();
    }

    public ExcelReader(string filepath, CultureInfo cultureInfo) : this()
    {
        Filepath = filepath;
        CurrentCultureInfo = cultureInfo;

        // Any failure during reading is rethrown as NestParsingException carrying the original
        // message, unless it already is one. Callers therefore only need to catch that type.
        try
        {
            Read();
        }
        catch (Exception e) when (e is not NestParsingException)
        {
            throw new NestParsingException(e.Message);
        }
    }

    private void Read()
    {
        // A leftover extraction from an earlier run is removed first, because ExtractToDirectory
        // throws when a target file already exists.
        if (Directory.Exists(UnzipFolder))
        {
            Directory.Delete(UnzipFolder, true);
        }

        ZipFile.ExtractToDirectory(Filepath, UnzipFolder);

        // A workbook without xl/sharedStrings.xml fails here. The table must be read before the
        // worksheet and the lexicon, since both resolve indices into Values.
        XDocument sharedStrings = XDocument.Load(Path.Combine(XLFolder, "sharedStrings.xml"));
        ReadValues(sharedStrings);
        ReadComments();

        // Prefers worksheets/sheet.xml and falls back to sheet1.xml when it is absent.
        string worksheetName = "sheet.xml";
        if (!File.Exists(Path.Combine(SheetsFolder, worksheetName)))
        {
            worksheetName = "sheet1.xml";
        }

        XDocument worksheet = XDocument.Load(Path.Combine(SheetsFolder, worksheetName));
        ReadWorksheet(worksheet);
        // Runs after ReadValues, because the lexicon's getCellValue indexes Values.
        ReadLexicon();

        // Reached only when every earlier step succeeded. A failed read leaves the extraction
        // behind until the next Read clears the unzip folder.
        Directory.Delete(ExcelFileNameAsFolder, true);
    }

    private void ReadComments()
    {
        // Only comments1.xml is read. When it is absent, Comments stays empty.
        string file = Path.Combine(XLFolder, "comments1.xml");
        if (!File.Exists(file))
        {
            return;
        }

        XDocument commentsDocs = XDocument.Load(file);
        IEnumerable<XElement> commentList = commentsDocs.Root!.Elements().Where(e => e.Name.LocalName == "commentList")
                                                        .Elements();

        // Each commentList child contributes one Comment: its ref attribute paired with the text
        // gathered by findText. Entries whose gathered text is empty are dropped.
        foreach (XElement element in commentList)
        {
            string text = findText(element);
            if (!text.IsNullOrEmpty())
            {
                Comments.Add(new Comment {
                    Cell = element.Attribute(XName.Get("ref"))!.Value, Text = text
                });
            }
        }

        // Walks child elements depth-first. Whenever a child is named t, the text node of the
        // current element's first t child is appended, and then the walk descends into that child.
        string findText(XElement element)
        {
            StringBuilder? stringBuilder = new(256);
            IEnumerable<XElement> elements = element.Elements();
            foreach (XElement child in elements)
            {
                if (child.Name.LocalName == "t")
                {
                    stringBuilder.Append(((element.Elements().FirstOrDefault(e => e.Name.LocalName == "t")
                               ?.FirstNode as XText)?.Value));
                }

                stringBuilder.Append(findText(child));
            }

            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Finds the first workbook sheet whose name Lexicon.IsLexiconSheet accepts. That sheet's
    /// 1-based position selects the part file: the third sheet maps to sheet3.xml.
    /// </summary>
    private void ReadLexicon()
    {
        XDocument workbook = XDocument.Load(Path.Combine(XLFolder, "workbook.xml"));
        IEnumerable<XElement> sheets = workbook.Root!.Elements()
                                               .Where(e => e.Name.LocalName == "sheets")
                                               .Elements();

        int index = 0, columnToLoadAsLexicon = 0;
        foreach (XElement sheet in sheets)
        {
            index++;
            if (IsExcelSheetWithLexiconValid(sheet))
            {
                columnToLoadAsLexicon = index;

                break;
            }
        }

        // No matching sheet leaves Lexicon untouched.
        if (columnToLoadAsLexicon == 0)
        {
            return;
        }

        XElement? sheetData = XDocument.Load(Path.Combine(SheetsFolder, $"sheet{columnToLoadAsLexicon}.xml"))
                                      .Root!.Elements()
                                      .FirstOrDefault(e => e.Name.LocalName == "sheetData");

        if (sheetData == null)
        {
            throw new Exception("Could not find sheetData");
        }

        IEnumerable<XElement> rows = sheetData.Elements().Where(e => e.Name.LocalName == "row");
        // The first row is the header holding one language name per column. A sheet with no rows
        // leaves Lexicon untouched.
        XElement? row = rows.FirstOrDefault();
        if (row == null)
        {
            return;
        }

        // The header cells, passed through PeakDistinctBy keyed on each cell's raw text.
        IEnumerable<XElement> laguageCells = row.Elements().Where(e => e.Name.LocalName == "c")
                                              .PeakDistinctBy(e => e.Value);

        // Returns an empty string when the cell has no v element. A shared-string cell resolves
        // through Values and collapses to "default" when Lexicon.IsDefaultKeyword accepts the
        // text. Any other cell returns the raw v text.
        string getCellValue(XElement cell)
        {
            string? id = cell.Elements().FirstOrDefault(e => e.Name.LocalName == "v")?.Value;
            if (id.IsNullOrEmpty())
            {
                return string.Empty;
            }

            XAttribute? attribute = cell.Attributes().FirstOrDefault(on => on.Name.LocalName == "t");

            if (attribute != null && attribute.Value == "s")
            {
                if (Lexicon.IsDefaultKeyword(Values[int.Parse(id)]))
                {
                    return "default";
                }

                return Values[int.Parse(id)];
            }

            return id;
        }

        Dictionary<string, string> excelColumnsWithLanguage = new();

        Lexicon.SetSupportedLanguages(laguageCells.Select(getCellValue).ToArray());

        // Fewer than two header values is reported through ThrowLexiconException with
        // LexiconNoValidLanguage.
        if (Lexicon.SupportedLanguages == null || Lexicon.SupportedLanguages.Length <= 1)
        {
            NestParsingException.ThrowLexiconException(Resources.LexiconNoValidLanguage, CurrentCultureInfo);
        }

        // Maps each header cell's column letters to its lowercased language, with digits stripped
        // from the reference. A cell "B1" reading "FR" gives excelColumnsWithLanguage["B"] = "fr".
        // The reference is taken from the cell's first attribute.
        foreach (XElement cell in laguageCells)
        {
            excelColumnsWithLanguage[Regex.Replace(cell.FirstAttribute!.Value, "[0-9]", string.Empty)]
                = getCellValue(cell).ToLower();
        }

        // Every row after the header is one entry. Column A is the key, which is also stored under
        // "default", and the other columns fill in translations for their header language.
        foreach (XElement lexiconRow in rows.Skip(1))
        {
            IEnumerable<XElement> cells = lexiconRow.Elements().Where(e => e.Name.LocalName == "c");

            string? pivotColumn = null;
            foreach (XElement cell in cells)
            {
                string cellValue = getCellValue(cell);
                // Empty cells are skipped. A row whose column A is empty therefore keeps
                // pivotColumn null, and its translations are ignored.
                if (cellValue.IsNullOrEmpty())
                {
                    continue;
                }

                string alphaCharsInReference = Regex.Replace(cell.FirstAttribute!.Value, "[0-9]", string.Empty);

                if (alphaCharsInReference == "A")
                {
                    pivotColumn = cellValue;

                    // A key that repeats an earlier row is reported through ThrowLexiconException
                    // with LexiconDoubleTranslation.
                    if (Lexicon.Content.TryGetValue(pivotColumn, out _))
                    {
                        NestParsingException.ThrowLexiconException(
                            string.Format(Resources.LexiconDoubleTranslation, pivotColumn), CurrentCultureInfo);
                    }

                    Lexicon.Content[pivotColumn] = new Dictionary<string, string>();
                    Lexicon.Content[pivotColumn]["default"] = cellValue;
                }
                else
                {
                    // A translation is kept only when the row already has a key, its column has a
                    // header language, and that language is in SupportedLanguages.
                    if (pivotColumn != null && excelColumnsWithLanguage.TryGetValue(alphaCharsInReference,
                                                out string? language) &&
                        Lexicon.SupportedLanguages.Contains(language))
                    {
                        Lexicon.Content[pivotColumn][language] = cellValue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Accepts only a sheet element that has a name attribute approved by Lexicon.IsLexiconSheet.
    /// </summary>
    private static bool IsExcelSheetWithLexiconValid(XElement sheet)
    {
        if (sheet.Name.LocalName != "sheet")
        {
            return false;
        }

        XAttribute? sheetName = sheet.Attributes().FirstOrDefault(a => a.Name.LocalName == "name");
        if (sheetName == null)
        {
            return false;
        }

        return Lexicon.IsLexiconSheet(sheetName.Value);
    }

    /// <summary>
    /// Each si entry becomes one string made of all its descendant t texts joined in order.
    /// Rich-text runs "Hel" and "lo" give "Hello". Values is appended to, never cleared.
    /// </summary>
    private void ReadValues(XDocument sharedStrings)
    {
        IEnumerable<XElement> sis = sharedStrings.Root!.Elements().Where(e => e.Name.LocalName == "si");
        foreach (XElement si in sis)
        {
            IEnumerable<XElement> children = si.Descendants().Where(e => e.Name.LocalName == "t");
            string value = "";
            foreach (XElement t in children)
            {
                value += t.Value;
            }

            Values.Add(value);
        }
    }

    private void ReadWorksheet(XDocument worksheet)
    {
        XElement? sheetData = worksheet.Root!.Elements().FirstOrDefault(e => e.Name.LocalName == "sheetData");
        if (sheetData == null)
        {
            throw new Exception("Could not find sheetData");
        }

        // Materialised because ReplaceExcelReferencesWithValues scans all rows again for every
        // formula cell.
        IReadOnlyCollection<XElement> rows = sheetData.Elements().Where(e => e.Name.LocalName == "row").ToList();
        foreach (XElement row in rows)
        {
            // First throws on a row or cell without an r attribute, which aborts the whole read.
            string rowID = row.Attributes().First(a => a.Name.LocalName == "r").Value;

            IEnumerable<XElement> cells = row.Elements().Where(e => e.Name.LocalName == "c");
            foreach (XElement cell in cells)
            {
                string cellPosition = cell.Attributes().First(a => a.Name.LocalName == "r").Value;

                XElement? value = cell.Elements().FirstOrDefault(e => e.Name.LocalName == "v");
                XElement? formula = cell.Elements().FirstOrDefault(e => e.Name.LocalName == "f");
                if (formula != null)
                {
                    // Formula cells store the raw v text without a shared-string lookup, together
                    // with the rewritten formula text.
                    Map(rowID, cellPosition, value?.Value,
                        ReplaceExcelReferencesWithValues(cellPosition, formula.Value.Replace(Constants.ExcelFormulaCharSpacer, ' '), rows));

                    continue;
                }

                if (value == null)
                {
                    Map(rowID, cellPosition, string.Empty);
                }
                else
                {
                    XAttribute? typeAttr = cell.Attributes().FirstOrDefault(a => a.Name.LocalName == "t");

                    // Type "s" means the v text is an index into Values. Other types keep v as
                    // written.
                    if (typeAttr != null && typeAttr.Value == "s")
                    {
                        int rowIndex = int.Parse(value.Value);
                        string val = Values[rowIndex];
                        Map(rowID, cellPosition, val);
                    }
                    else
                    {
                        Map(rowID, cellPosition, value.Value);
                    }
                }
            }
        }

        XElement? mergeCells = worksheet.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "mergeCells");

        if (mergeCells != null)
        {
            foreach (XElement? merge in mergeCells.Elements().Where(e => e.Name.LocalName == "mergeCell"))
            {
                XAttribute? range = merge.Attributes().FirstOrDefault(a => a.Name.LocalName == "ref");

                if (range != null)
                {
                    // A ref such as "A1:C1" becomes CellRange.From("A1", "C1"). A ref without ':'
                    // would make splitted[1] throw, which surfaces as NestParsingException.
                    string[] splitted = range.Value.Split(':');
                    string start = splitted[0];
                    string end = splitted[1];
                    MergedCells.Add(CellRange.From(start, end));
                }
            }
        }
    }

    /// <summary>
    /// Splits the formula on every character other than A–Z, digits, '_' and ':', and tries each
    /// token as a cell reference, longest first. With A1..A3 holding 4, 5 and 6, "SUM(A1:A3)"
    /// yields tokens "A1:A3" and "SUM". The range becomes "4 5 6", giving "SUM(4 5 6)". "SUM"
    /// matches no cell and is left alone.
    /// </summary>
    string ReplaceExcelReferencesWithValues(string cellPosition, string formula, IReadOnlyCollection<XElement> rows)
    {
        // Longest-first order makes "A10" get substituted before "A1", whose text it contains.
        IEnumerable<string>? references = Regex.Split(formula, @"[^A-Z0-9_:]+")
                                               .Where(r => !r.IsNullOrEmpty())
                                               .OrderByDescending(r => r.Length);

        foreach (string reference in references)
        {
            List<XElement>? referencedCells = null;

            if (reference.Contains(":"))
            {
                string[] splitReference =
                    reference.Split(':').Where(r => !r.IsNullOrEmpty()).ToArray();
                // Tokens such as "A1:" or "A1:B2:C3" do not split into exactly two parts and are
                // left unchanged.
                if (splitReference.Length != 2)
                {
                    continue;
                }

                // Splits "B12" into "B" and "12" by breaking between letters and digits.
                const string alphanumericRegexPattern = "[^A-Z0-9]+|(?<=[A-Z])(?=[0-9])|(?<=[0-9])(?=[A-Z])";

                string[] startingRefAlphaAndNumeric = Regex.Split(splitReference[0], alphanumericRegexPattern);
                string[] endingRefAlphaAndNumeric = Regex.Split(splitReference[1], alphanumericRegexPattern);
                bool singleColumnRange = startingRefAlphaAndNumeric[0] == endingRefAlphaAndNumeric[0];

                // Same-row range: every cell on that row whose column lies between the two ends by
                // ordinal string comparison. "A2:C2" selects A2, B2 and C2.
                if (startingRefAlphaAndNumeric[1] == endingRefAlphaAndNumeric[1])
                {
                    referencedCells = rows.SelectMany(r => r.Elements().Where(e => e.Name.LocalName == "c")).Where(c =>
                        {
                            string[] coords = Regex.Split(
                                c.Attributes().First(a => a.Name.LocalName == "r").Value,
                                alphanumericRegexPattern);

                            return coords[1] == startingRefAlphaAndNumeric[1] &&
                                   string.CompareOrdinal(coords[0], startingRefAlphaAndNumeric[0]) >= 0 &&
                                   !(string.CompareOrdinal(coords[0], endingRefAlphaAndNumeric[0]) > 0);
                        })
                        .ToList();
                }
                else if (singleColumnRange)
                {
                    referencedCells = rows.SelectMany(r => r.Elements().Where(e => e.Name.LocalName == "c")).Where(c =>
                        {
                            string[] coords = Regex.Split(
                                c.Attributes().First(a => a.Name.LocalName == "r").Value,
                                alphanumericRegexPattern);

                            return coords[0] == startingRefAlphaAndNumeric[0] &&
                                   int.Parse(coords[1]) >= int.Parse(startingRefAlphaAndNumeric[1]) &&
                                   !(int.Parse(coords[1]) > int.Parse(endingRefAlphaAndNumeric[1]));
                        })
                        .ToList();
                }
            }
            else
            {
                // A plain token must equal a cell's r attribute exactly.
                referencedCells = rows.SelectMany(r => r.Elements().Where(e => e.Name.LocalName == "c")).Where(c =>
                                       c.Attributes().First(a => a.Name.LocalName == "r").Value ==
                                       reference)
                                   .ToList();
            }

            if (referencedCells is not null && referencedCells.Any())
            {
                StringBuilder newReferences = new(256);
                foreach (XElement referencedCell in referencedCells)
                {
                    XElement? cell = referencedCell.Elements().FirstOrDefault(e => e.Name.LocalName == "f");

                    // A referenced cell that itself has a formula aborts the read with
                    // ChainedFormulasNotSupportedExceptionMessage, formatted with the formula's
                    // cell and the token.
                    if (cell is not null)
                    {
                        throw new Exception(
                            string.Format(Resources.ResourceManager.GetString("ChainedFormulasNotSupportedExceptionMessage", CurrentCultureInfo)!, cellPosition,
                                reference));
                    }

                    XElement? value = referencedCell.Elements().FirstOrDefault(e => e.Name.LocalName == "v");

                    if (value is not null)
                    {
                        XAttribute? typeAttr = referencedCell.Attributes().FirstOrDefault(a => a.Name.LocalName == "t");
                        string val = typeAttr != null && typeAttr.Value == "s" ? Values[int.Parse(value.Value)] : value.Value;

                        newReferences.Append($"{val}");

                        // Values are joined with single spaces and nothing after the last cell.
                        // Referenced cells without a v element contribute nothing.
                        if (referencedCells.Count != 1 && referencedCells.IndexOf(referencedCell) !=
                            referencedCells.Count - 1)
                        {
                            newReferences.Append(' ');
                        }
                    }
                }

                // Replaces every occurrence of the token text anywhere in the formula.
                formula = formula.Replace(reference, newReferences.ToString());
            }
        }

        return formula;
    }

    /// <summary>
    /// Creates the row dictionary on first use. A second write to the same cell overwrites the
    /// first.
    /// </summary>
    private void Map(string rowID, string cellPosition, string value, string formula)
    {
        if (!Content.ContainsKey(rowID))
        {
            Content[rowID] = new Dictionary<string, RowContentWithIndex.CellContent>();
        }

        Content[rowID][cellPosition] = new RowContentWithIndex.CellContent {
            Value = value, Formula = formula
        };
    }

    private void Map(string rowID, string cellPosition, string value) => Map(rowID, cellPosition, value, string.Empty);

    /// <summary>
    /// Walks row numbers from 1 up until every Content row has been visited, stopping after row
    /// 2000. With rows "1" and "3" present, row 2 becomes an empty line and an entry holding one
    /// empty cell, and the loop ends after row 3.
    /// </summary>
    public ExtractedExcel ExtractExcelLines()
    {
        IEnumerable<CellRange>? singleLineMergedCells =
            MergedCells.Where(r => r.TopLeft.RowID == r.BottomRight.RowID);

        Queue<RowContentWithIndex> rows = new();

        using StringWriter writer = new();

        int rowCountLeft = Content.Count();
        const int maxRowID = 2000;
        int rowID = 0;

        while (rowCountLeft > 0)
        {
            if (++rowID > maxRowID)
            {
                break;
            }

            if (!Content.ContainsKey($"{rowID}"))
            {
                writer.WriteLine();
                rows.Enqueue(new RowContentWithIndex {
                    Content = new List<RowContentWithIndex.CellContent> {
                        new() { Value = string.Empty }
                    }, Index = rowID
                });
            }
            else
            {
                rowCountLeft--;

                // A row that starts a merged range confined to one row is flattened to
                // "#MERGEDEXCELROW " plus its cell values concatenated in the dictionary's
                // insertion order.
                if (singleLineMergedCells.FirstOrDefault(r => r.TopLeft.RowID == rowID) != null)
                {
                    string mergedRow = "#MERGEDEXCELROW " + string.Join(string.Empty,
                        Content[$"{rowID}"].Select(c => c.Value.Value)
                    );

                    writer.WriteLine(mergedRow);
                    rows.Enqueue(new RowContentWithIndex {
                        Content = new List<RowContentWithIndex.CellContent> {
                            new() { Value = mergedRow }
                        }, Index = rowID
                    });
                }
                else
                {
                    List<RowContentWithIndex.CellContent>? result = new();
                    // The widest column anywhere in the sheet, so every other row is padded to
                    // that width. If the widest cell is C5, each row yields three cells.
                    int maxColumnIndex = Content.Values.SelectMany(v => v.Keys).Max(GetExcelColumnIndex);
                    for (int cellIndex = 1; cellIndex <= maxColumnIndex; cellIndex++)
                    {
                        Dictionary<string, RowContentWithIndex.CellContent>? cells = Content[$"{rowID}"];

                        string cellName = GenerateExcelColumnName(cellIndex, rowID);
                        
                        result.Add(cells.ContainsKey(cellName)
                            ? cells[cellName]
                            : new RowContentWithIndex.CellContent { Value = string.Empty, });

                        var cellContent = result.Last();
                        
                        // Each cell gets its own line in the text, showing its formula when it has
                        // one and its value otherwise.
                        writer.WriteLine(!(cellContent.Formula.IsNullOrEmpty())
                            ? cellContent.Formula
                            : cellContent.Value);
                    }

                    rows.Enqueue(new RowContentWithIndex { Content = result, Index = rowID });
                }
            }
        }

        return new(writer.ToString(), rows);
    }

    /// <summary>
    /// Turns a 1-based column index into at most two letters followed by the row. Index 28 gives
    /// ceil(28/26)-1 = 1, which is 'A', and remainder 2, which is 'B', so (28, 5) becomes "AB5".
    /// Index 26 gives remainder 0, which counts as 26 ('Z') with no leading letter.
    /// </summary>
    public static string GenerateExcelColumnName(int index, int rowId)
    {
        StringBuilder? dividend = new();
        int calc = index;

        double modulo = Math.Ceiling((double) index / 26) - 1;
        if (modulo > 0)
        {
            dividend.Append((char) ((int) modulo + 64));
        }

        int remainder = calc % 26;
        if (remainder == 0)
        {
            remainder = 26;
        }

        dividend.Append((char) (remainder + 64));
        dividend.Append(rowId);

        return dividend.ToString();
    }

    /// <summary>
    /// Reads the leading capital letters as base 26. "AB12" gives 1*26+2 = 28, and reading stops at
    /// the first character outside A–Z.
    /// </summary>
    private static int GetExcelColumnIndex(string cellPosition)
    {
        int index = 0;
        foreach (char c in cellPosition)
        {
            if (c < 'A' || c > 'Z')
            {
                break;
            }

            index = index * 26 + (c - 'A' + 1);
        }

        return index;
    }

    /// <summary>
    /// Expose the private readers to derived classes and to the same assembly.
    /// </summary>
    protected internal void ReadValuesWrapper(XDocument sharedStrings)
        => ReadValues(sharedStrings);

    /// <summary>
    /// Passes an empty cell position, so a chained-formula error raised through this call names no
    /// cell.
    /// </summary>
    protected internal string ReplaceExcelReferencesWithValuesWrapper(string formula, IReadOnlyCollection<XElement> rows)
        => ReplaceExcelReferencesWithValues(string.Empty, formula, rows);
    

    /// <summary>
    /// A cell reference from the comment's ref attribute and the text gathered from it.
    /// </summary>
    public class Comment
    {
        public string Cell { get; set; }
        public string Text { get; set; }
    }
}
