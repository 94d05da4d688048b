/*
 * Converts a queue of spreadsheet rows into a TemplateModel. The first row gives the form name and
 * the second the tags; the next row may mark the form date as having a time. Each later row
 * becomes a footer or document directive, a data-source list, a label, a header, a field, or a
 * table with preset rows. Every element gets an id from one shared counter and is kept in the
 * Fields, Columns, Tables and Titles lists, so captions written in rules can later be resolved to
 * ids and editors. Rule cells are read by GetValidation, which queues most cross-element wiring on
 * PostOP. GetTemplate runs those queued actions only after every row has been read.
 */
using System.Buffers;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DatabaseHelper.Models;
using Obberio.Models;
using Obberio.Models.Conditions;
using static Obberio.Models.Data;
using Obberio.Models.Document;
using Obberio.Models.Dynamic;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using Obberio.Nest.Properties;
using Obberio.Rendering;
using Obberio.Rendering.Converters;
using Obberio.Rendering.TargetsOperations;
using Peak.Tools;
using Peak.Tools.Attachments;
using UIUtilities.Editors.Models;
using static Peak.Tools.ActionExtensions;

using ChartEditor = Obberio.Models.EditorElements.Chart;

namespace Obberio.Nest;

/// <summary>
/// Holds the parsing state for one sheet. Lines is drained with Dequeue, so only the first
/// GetTemplate call sees any rows, and the element lists keep growing across calls.
/// </summary>
public class Parser
{
    /// <summary>
    /// A missing lexicon becomes an empty Lexicon, so every later TryGetValue simply finds no
    /// translations. Comments may stay null; it is only read through null-conditional calls when AI
    /// prompts are parsed.
    /// </summary>
    public Parser(Queue<RowContentWithIndex> lines, Lexicon? lexicon = null, List<ExcelReader.Comment>? comments = null)
    {
        Lines = lines;
        Library = new Library();

        Lexicon = lexicon ?? new Lexicon();
        Comments = comments;

        Titles  = new List<IVisualElement>();
        Fields  = new List<VisualField>();
        Columns = new List<VisualColumn>();
        Tables  = new List<VisualTable>();
    }

    private string Source { get; set; }
    private Library Library { get; set; }
    /// <summary>
    /// One counter shared by headers, labels, fields, tables and columns, so ids such as "field3"
    /// and "column4" never share a number. CheckForIgnoredRule and ThrowIfColumnsInDifferentTable
    /// recognise ids by their "field" and "column" prefixes.
    /// </summary>
    private int NEXT_ID { get; set; }

    private TemplateModel TemplateModel { get; set; }
    private Queue<RowContentWithIndex> Lines { get; set; }

    /// <summary>
    /// Headers and labels, looked up by id when a hidden modifier or a caption for an ignored rule
    /// is needed, because they carry no editor.
    /// </summary>
    private List<IVisualElement> Titles { get; set; }
    private List<VisualField> Fields { get; set; }
    private List<VisualColumn> Columns { get; set; }
    private List<VisualTable> Tables { get; set; }

    private Lexicon Lexicon { get; set; }
    /// <summary>
    /// Set by GetTable and reset to null at the start of every non-blank row in Parse. Deferred
    /// actions copy it into a local when they are queued, because it has usually changed by the
    /// time they run.
    /// </summary>
    private string? CurrentTableId { get; set; }
    private CultureInfo CurrentCultureInfo { get; set; }
    /// <summary>
    /// The row most recently taken from the queue. Its Index is the spreadsheet row number reported
    /// in ignored rules and exceptions, so it must be updated on every Dequeue.
    /// </summary>
    public RowContentWithIndex CurrentRow { get; private set; }

    /// <summary>
    /// Set by an ignore-NA directive row. Arithmetic editors combine it with their own cell
    /// modifier when their deferred action runs, so a directive that appears further down the sheet
    /// still applies.
    /// </summary>
    public bool IgnoreNA { get; private set; }
    public List<ExcelReader.Comment>? Comments { get; }
    /// <summary>
    /// Lazily captures the text between each pair of braces. For example, "Compare {Weight} to
    /// {Height}" yields "Weight" and "Height", the captions an AI prompt refers to.
    /// </summary>
    private readonly Regex _aiPromptRegex = new("{(.*?)}", RegexOptions.Compiled);

    /// <summary>
    /// The culture is stored before parsing because every NestParsingException thrown while parsing
    /// or while running deferred actions is given CurrentCultureInfo.
    /// </summary>
    public TemplateModel GetTemplate(CultureInfo cultureInfo)
    {
        CurrentCultureInfo = cultureInfo;
        try
        {
            // The order matters: Parse fills the lists and queues actions. Then the actions that
            // take the template run, followed by those that take the parser. Only at that point do
            // all the fields, columns and tables exist for captions to resolve against.
            TemplateModel = Parse(Lines);
            PostOP.Execute(TemplateModel);
            PostOP.Execute(this);
        }
        catch (Exception ex) when (ex is not NestParsingException)
        {
            // Any other exception is rewrapped with its message only, so callers need to catch a
            // single exception type. A NestParsingException passes through unchanged.
            throw new NestParsingException(ex.Message);
        }

        return TemplateModel;
    }

    /// <summary>
    /// Reads the header rows first and then walks the body row by row. A blank row switches on
    /// directive detection for the next row. Each other row is tried, in order, as a data source, a
    /// label, a header, a field and finally as the caption row of a table. Helper readers may
    /// dequeue further rows themselves.
    /// </summary>
    private TemplateModel Parse(Queue<RowContentWithIndex> excelLines)
    {
        // Drops actions queued by an earlier parse so that they cannot run against this new
        // template.
        PostOP.Clear();

        TemplateModel = new TemplateModel();

        // Starts as true so that the first body row may be a directive. It is set to true after
        // each blank row and to false after any other row, so footer, ignore-NA and suggested-tag
        // directives are only recognised right after a blank row or as the first body row.
        var allEmpty = true;
        if (!excelLines.Any())
            return TemplateModel;

        CurrentRow         = excelLines.Dequeue();
        // The name comes from the first cell of the first row and is null when that row has no
        // cells. In that case no translation lookup happens.
        TemplateModel.Name = CurrentRow.Content.FirstOrDefault()?.Value;

        if (!TemplateModel.Name.IsNullOrEmpty())
        {
            Lexicon.Content.TryGetValue(TemplateModel.Name!, out var translations);

            TemplateModel.FormNameTranslations = translations;
        }

        TemplateModel.SupportedLanguages = Lexicon.SupportedLanguages;

        if (!excelLines.Any())
            return TemplateModel;

        CurrentRow = excelLines.Dequeue();
        // Tags come only from the first cell of the second row. Empty tags, such as one written as
        // "[]", are removed after they are added.
        var tags = GetTags(CurrentRow.Content);
        TemplateModel.Tags.AddRange(tags);
        TemplateModel.Tags.RemoveAll(t => t == string.Empty);

        // Returns true when the parsed editor must be replaced by a plain Text editor. A Combo or
        // an OptionButton that still has no choices after all data-source rows are read goes to
        // ThrowMissingDataSourceException. An OptionButton with invalid rendering properties is
        // recorded as an ignored rule and downgraded.
        bool checkForInvalidRendering(IEditorElement editorElement, int matchingExcelRowNumber, string caption)
        {
            var contains = false;
            switch (editorElement)
            {
                case Combo combo when combo.Choices.Count is 0:
                    NestParsingException.ThrowMissingDataSourceException(matchingExcelRowNumber, caption, CurrentCultureInfo);
                    break;
                case OptionButton optionButton:
                {
                    if (optionButton.Choices.Count == 0)
                    {
                        NestParsingException.ThrowMissingDataSourceException(matchingExcelRowNumber, caption, CurrentCultureInfo);
                    }
                    else if (optionButton.HasInvalidRenderingProperties(out var invalidChoice))
                    {
                        TemplateModel.IgnoredRules.Add(new IgnoredRule(caption, matchingExcelRowNumber, rule: null, reason: invalidChoice));
                        contains = true;
                    }

                    break;
                }
            }

            return contains;
        }

        // If the second row held tags, one more row is taken for the hourly check. If it held
        // none, the second row itself is tested. Either way, that row is not parsed again as body
        // content.
        if (tags.Any())
        {
            if (!excelLines.Any())
                return TemplateModel;

            CurrentRow = excelLines.Dequeue();
        }

        if (Is.Hourly(CurrentRow.Content.FirstOrDefault()?.Value))
            TemplateModel.FormDateHasTime = true;

        // Default footer values. Footer directives found later in the body overwrite each part
        // separately.
        TemplateModel.FooterInformations = new FooterInformations
        {
            LeftText   = TemplateModel.Name,
            MiddleText = "Version 1",
            RightText  = DateTime.Now.ToShortDateString()
        };

        while (excelLines.Count > 0)
        {
            CurrentRow = excelLines.Dequeue();

            // A row whose cells are all null or whitespace only re-enables directive detection for
            // the next row.
            if (CurrentRow.Content.All(content => string.IsNullOrWhiteSpace(content?.Value)))
            {
                allEmpty = true;
                continue;
            }

            // Trailing whitespace-only cells are dropped, while inner blanks are kept. For
            // example, cells "Name", "Text", "", " " become two contents, so Length checks in the
            // readers count only meaningful cells.
            var contents = CurrentRow.Content.Reverse().SkipWhile(item => item.Value.All(char.IsWhiteSpace)).Reverse().ToArray();
            var tokens   = contents.Select(t => t.Value).ToArray();

            // Clears the table context, so rules on a field row resolve captions against fields or
            // any column rather than against the previous table first.
            CurrentTableId = null;
            if (allEmpty)
            {
                // The directive checks are tried in a fixed order, and the first one that matches
                // consumes the row. A row that matches none falls through to normal element
                // parsing.
                var leftFooter = GetLeftFooter(tokens);
                if (leftFooter != null)
                {
                    TemplateModel.FooterInformations.LeftText = leftFooter;
                    continue;
                }

                var centerFooter = GetCenterFooter(tokens);
                if (centerFooter != null)
                {
                    TemplateModel.FooterInformations.MiddleText = centerFooter;
                    continue;
                }

                var rightFooter = GetRightFooter(tokens);
                if (rightFooter != null)
                {
                    TemplateModel.FooterInformations.RightText = rightFooter;
                    continue;
                }

                var ignoreNA = GetIgnoreNA(tokens);
                if (ignoreNA != null)
                {
                    IgnoreNA = ignoreNA.Value;
                    continue;
                }

                var suggestedTagsForDocument = GetSuggestedTagsForDocument(tokens);
                if (suggestedTagsForDocument != null)
                {
                    TemplateModel.SuggestedTagsForDocument.AddRange(suggestedTagsForDocument);
                    continue;
                }
            }

            allEmpty = false;

            // A single-cell "#name" or "&name" row that matches a choice editor consumes its
            // following choice rows. If nothing matches, the row continues as ordinary content.
            if (ReadDatasource(excelLines, tokens))
                continue;

            // Label is tried before header, so a row whose second cell is a label keyword is never
            // taken for a header or a field. A row that is none of these is passed to ReadTable as
            // the caption row of a table.
            var label = GetLabel(contents);
            if (label is not null)
            {
                TemplateModel.VisualElements.Add(label);
                continue;
            }

            var header = GetHeader(contents);
            if (header is not null)
            {
                TemplateModel.VisualElements.Add(header);
                continue;
            }

            var field = GetField(contents);
            if (field is not null)
                TemplateModel.VisualElements.Add(field);
            else
                ReadTable(excelLines, tokens);
        }
        // Runs after the loop rather than when each field is created, because data-source rows
        // that fill a Combo or OptionButton may appear below the row that declared it.
        foreach (VisualField field in Fields)
        {
            if (checkForInvalidRendering(field.EditorElement, field.MatchingExcelRowNumber, field.Caption))
                field.EditorElement = new Text();
        }

        foreach (VisualColumn column in Columns)
        {
            if (checkForInvalidRendering(column.EditorElement, column.MatchingExcelRowNumber, column.Caption))
            {
                column.EditorElement = new Text();
            }
        }

        return TemplateModel;
    }

    /// <summary>
    /// A footer directive needs both the directive word and a value in the second cell. A row with
    /// one cell is never a footer.
    /// </summary>
    private string? GetLeftFooter(string[] tokens)
    {
        if (tokens.Length < 2)
            return null;

        return Is.FooterLeft(tokens[0]) ? tokens[1] : null;
    }

    private string? GetCenterFooter(string[] tokens)
    {
        if (tokens.Length < 2)
            return null;

        var directive = tokens[0];
        // Besides the footer-centre directive, "#version" builds the middle text itself. For
        // example, "#version" with "3" gives "Version 3".
        return Is.FooterCenter(directive) ? tokens[1] : directive == "#version" ? $"Version {tokens[1]}" : null;
    }

    private string? GetRightFooter(string[] tokens)
    {
        if (tokens.Length < 2)
            return null;

        var directive = tokens[0];
        // "#modified" with "today" gives "Modified today"; the footer-right directive uses the
        // second cell as it is.
        return Is.FooterRight(directive) ? tokens[1] : directive == "#modified" ? $"Modified {tokens[1]}" : null;
    }

    private bool? GetIgnoreNA(string[] tokens)
    {
        if (tokens.Length < 2)
            return null;

        // The directive cell is split on spaces so that a two-word directive can be recognised. A
        // missing second word is passed as an empty string. The second cell then decides true or
        // false.
        var split = tokens[0].Split(' ');
        return Is.IgnoreNA(split[0], split.Length > 1 ? split[1] : string.Empty, out _) ? Is.IgnoreNaEnabler(tokens[1]) : null;
    }

    private string[]? GetSuggestedTagsForDocument(string[] tokens)
    {
        if (tokens.Length < 2)
            return null;

        var split = tokens[0].Split(' ');
        // The value is split on '[' and each piece is trimmed of spaces and brackets. For example,
        // "[a] [b] [a]" gives "", "a] ", "b] " and "a]", then "a", "b", "a", and after Distinct
        // the tags "a" and "b".
        return Is.SuggestedTagsForDocument(split[0], split.Length > 1 ? split[1] : string.Empty, out _) ?
            tokens[1]
                .Split('[')
                .Select(x => x.Trim(' ', '[', ']'))
                .Where(x => !x.IsNullOrEmpty())
                .Distinct()
                .ToArray() :
            null;
    }

    /// <summary>
    /// Rewrites the captions stored in a condition into element ids in place and returns the same
    /// object. Every referenced column must share a table with the editor's own element. Equals
    /// values are converted to the stored representation of the editor through FormatValue.
    /// </summary>
    public ICondition? ResolveCondition(ICondition? condition, string? currentTableId, int currentRowNumber, IEditorElement? editor = null)
    {
        if (condition is Conditions.Modified)
            return null; // Modified conditions are ignored.

        // The id of the element owning the editor. It is the reference column for every same-table
        // check below, and it is null when the editor belongs to no field or column.
        var id = ResolveID(editor);
        if (condition.ExecuteOn is not null)
        {
            condition.ExecuteOn = ResolveID(condition.ExecuteOn, currentTableId, currentRowNumber);
            ThrowIfColumnsInDifferentTable(id, condition.ExecuteOn);
        }

        switch (condition)
        {
            case Lesser lesser when lesser.ValueFrom is not null:
                lesser.ValueFrom = ResolveID(lesser.ValueFrom, currentTableId, currentRowNumber);
                ThrowIfColumnsInDifferentTable(id, lesser.ValueFrom);
                break;
            case Greater greater when greater.ValueFrom is not null:
                greater.ValueFrom = ResolveID(greater.ValueFrom, currentTableId, currentRowNumber);
                ThrowIfColumnsInDifferentTable(id, greater.ValueFrom);
                break;
            // One raw value can expand into several formatted values; a State text that matches
            // the translations of two keys gives both keys. Duplicates are removed afterwards.
            case Equals equals:
            {
                if (equals.Values is not null)
                {
                    var formattedValues = new List<string>();
                    foreach (var format in
                             from v in @equals.Values
                             select FormatValue(v, editor))
                        formattedValues.AddRange(format);

                    equals.Values = formattedValues.Distinct().ToArray();
                }

                if (equals.ValuesFrom is not null)
                {
                    var ids = new List<string>();
                    foreach (var valuesFrom in equals.ValuesFrom)
                    {
                        // Uses the default that sends an unresolved caption to
                        // ThrowUnresolvedIdException with the row number given by the caller.
                        ids.Add(ResolveID(valuesFrom, currentTableId, currentRowNumber)!);
                    }

                    equals.ValuesFrom = ids.ToArray();
                    ThrowIfColumnsInDifferentTable(id, equals.ValuesFrom);
                }
                break;
            }
            case Between between:
            {
                if (between.MinFrom is not null)
                {
                    between.MinFrom = ResolveID(between.MinFrom, currentTableId, currentRowNumber);
                    ThrowIfColumnsInDifferentTable(id, between.MinFrom);
                }

                if (between.MaxFrom is not null)
                {
                    between.MaxFrom = ResolveID(between.MaxFrom, currentTableId, currentRowNumber);
                    ThrowIfColumnsInDifferentTable(id, between.MaxFrom);
                }

                break;
            }
        }

        return condition;
    }

    /// <summary>
    /// Converts the raw text of a cell into the value form of the given editor. It returns a list
    /// because a State text can match several choice keys. Editor-specific branches that do not
    /// return fall through to the generic checked, unchecked and empty handling at the end.
    /// </summary>
    private IReadOnlyList<string?> FormatValue(string? raw, IEditorElement? editor = null)
    {
        if (raw.IsNullOrEmpty())
            return new List<string?> { raw };

        // A signature never takes a preset value; any non-empty text is replaced by the converted
        // form of a null signature.
        if (editor is SignatureModel)
            return new List<string?> { ConverterManager.Convert<SignatureModel?>(null) };

        switch (editor)
        {
            // For a Combo, NA becomes a model flagged as NA, and an empty marker becomes a model
            // with no choices. Any other text is split into choices by ComboHelper, which also
            // reports whether choices follow an NA.
            case Combo:
            {
                if (Is.NA(raw))
                    return new List<string?> { ConverterManager.Convert<ComboModel?>(new ComboModel(true)) };

                var items = new List<string?>();
                if (Is.Empty(raw))
                {
                    items.Add(ConverterManager.Convert<ComboModel?>(new ComboModel(Array.Empty<string>())));
                    return items;
                }

                ComboHelper.Parse(raw!, editor, out var choices, out var choicesAfterNaExists);
                return new List<string?> { ConverterManager.Convert<ComboModel?>(new ComboModel(choices, choicesAfterNaExists)) };
            }
            // A list combo stores the raw text as both key and display together with the combo's
            // list id, or null for an empty marker.
            case ListCombo list:
            {
                return Is.Empty(raw) ?
                    new List<string?> { null } :
                    new List<string?> { ConverterManager.Convert<ListComboModel?>(new ListComboModel { ListId = list.ListId, Key = raw, Display = raw }) };
            }
            // For a State, a value starting with a double quote is read up to the next double
            // quote; otherwise it is read up to the '+' separator. The text is matched
            // case-insensitively against each choice's display value, and NA matches NA. If
            // nothing matches, the choice translations are searched, and then the check/happy and
            // cross/sad spellings are mapped to the ":)" and ":(" keys when those keys exist.
            case State state:
            {
                if (Is.Empty(raw))
                    break;

                var isFormula = raw!.StartsWith('"'.ToString());
                var separator = isFormula ? '"' : Constants.Separator;
                var invalidValue = string.Join(" ", Conditions.TakeUntil(new[] { raw }, 0, separator, !isFormula));

                var normalizedValue = state.Choices
                    .Where(s => s.Value.Value.ToLowerInvariant() == invalidValue.ToLowerInvariant() || (Is.NA(raw) && Is.NA(s.Value.Value)))
                    .Select(s => s.Value.Key)
                    .FirstOrDefault();
                // A set, so a key found through several translations is returned once.
                var normalizedValues = new HashSet<string?>();

                if (normalizedValue is null)
                {
                    foreach ((string key, Dictionary<string, string> translations) in state.ChoicesTranslations)
                    {
                        if (translations is null)
                            continue;

                        foreach (string _ in translations.Values.Where(translation => translation.ToLowerInvariant() == raw!.ToLowerInvariant()))
                            normalizedValues.Add(key);
                    }
                }
                else
                {
                    normalizedValues.Add(normalizedValue);
                }

                if (normalizedValues.Count == 0)
                {
                    if (state.Choices.Any(s => s.Value.Key == ":)") &&
                        (RendererDisplay.IsCheckState(invalidValue) || RendererDisplay.IsHappyState(invalidValue)))
                    {
                        normalizedValues.Add(":)");
                    }
                    else if (state.Choices.Any(s => s.Value.Key == ":(") &&
                             (RendererDisplay.IsCrossState(invalidValue) || RendererDisplay.IsSadState(invalidValue)))
                    {
                        normalizedValues.Add(":(");
                    }
                }

                if (Is.Empty(raw))
                    normalizedValues.Add(null);

                return normalizedValues.ToList();
            }
            // For Numeric, NA is stored as NaN and numbers are parsed with the invariant culture,
            // so "2.5" works whatever the form culture. Text that does not parse falls through to
            // the generic handling.
            case Numeric:
            {
                if (Is.NA(raw))
                    return new List<string?> { ConverterManager.Convert<float?>(float.NaN) };

                if (Utils.TryParseInvariant(raw, out float number))
                    return new List<string?> { ConverterManager.Convert<float?>(number) };

                break;
            }
        }

        // Generic fallback: checked and unchecked words become booleans, the empty marker becomes
        // null, and anything else is kept verbatim.
        if (Is.Checked(raw))
            return new List<string?> { ConverterManager.Convert<bool>(true) };

        if (Is.Unchecked(raw))
            return new List<string?> { ConverterManager.Convert<bool>(false) };

        if (Is.Empty(raw))
            return new List<string?> { null };

        return new List<string?> { raw };
    }

    /// <summary>
    /// Finds the owner by reference equality, looking in Fields before Columns. It returns null for
    /// a null editor or for one whose column was removed, as happens with autoincrement columns.
    /// </summary>
    public string? ResolveID(IEditorElement? editor)
    {
        var id = Fields.Where(f => f.EditorElement == editor).Select(f => f.Id).FirstOrDefault();
        id ??= Columns.Where(c => c.EditorElement == editor).Select(c => c.Id).FirstOrDefault();

        return id;
    }

    /// <summary>
    /// Does nothing when the editor has no field or column, which is the case for header and label
    /// rules. Repeated tags are appended again rather than merged.
    /// </summary>
    public void AddSuggestedTag(TemplateModel model, IEditorElement editor, string tag)
    {
        var id = ResolveID(editor);
        if (id == null)
            return;

        if (!model.SuggestedTagsByEditor.ContainsKey(id))
            model.SuggestedTagsByEditor[id] = new List<string>();

        model.SuggestedTagsByEditor[id].Add(tag);
    }

    public void ApplySticky(IEditorElement editor)
    {
        var column = Columns.FirstOrDefault(c => c.EditorElement == editor);
        if (column != null)
            column.IsSticky = true;
    }

    /// <summary>
    /// Stickiness only makes sense when some columns are not sticky. If every column of the table
    /// was marked sticky, for example all three of three, every flag is cleared again.
    /// </summary>
    public void ValidateSticky(VisualTable table)
    {
        if (table.Columns.Values.Any(c => !c.IsSticky))
            return;

        foreach (var column in table.Columns.Values)
        {
            column.IsSticky = false;
        }
    }

    /// <summary>
    /// A column is checked first, then a field. Only when the editor belongs to neither is titleId
    /// used to hide a label or a header.
    /// </summary>
    public void ApplyHidden(IEditorElement editor, string? titleId = null)
    {
        var column = Columns.FirstOrDefault(c => c.EditorElement == editor);
        if (column != null)
        {
            column.IsHidden = true;
            return;
        }

        var field = Fields.FirstOrDefault(c => c.EditorElement == editor);
        if (field != null)
        {
            field.IsHidden = true;
            return;
        }

        if (Titles.FirstOrDefault(c => c.Id == titleId) is VisualLabel visualLabel)
        {
            visualLabel.IsHidden = true;
        }
        else if(Titles.FirstOrDefault(c => c.Id == titleId) is VisualHeader visualHeader)
        {
            visualHeader.IsHidden = true;
        }
    }

    /// <summary>
    /// Caption matching is case-insensitive against CaptionNormalized. A column of the current
    /// table wins, then a field, then a column of any table. Despite the return type, the result is
    /// null when no caption matches.
    /// </summary>
    private IVisualElement GetVisualElementFromCaption(string caption, string? currentTableId)
    {
        IVisualElement? result = null;
        if (currentTableId != null)
        {
            result = Columns.FirstOrDefault(c =>
                                                c.TableId == currentTableId && c.CaptionNormalized == caption.ToLowerInvariant());
        }

        result ??= Fields.FirstOrDefault(f => f.CaptionNormalized == caption.ToLowerInvariant());

        return result ?? Columns.FirstOrDefault(c => c.CaptionNormalized == caption.ToLowerInvariant())!;
    }

    /// <summary>
    /// Produces the heading shown for an ignored rule. An editor is resolved to its field or column
    /// caption; a title id is used when there is no editor. The result is empty when both are null
    /// and null when an id matches nothing.
    /// </summary>
    private string GetCaptionFromEditorElement(IEditorElement? editor, string? titleId)
    {
        var cell = string.Empty;
        if (editor is not null)
        {
            var currentId = ResolveID(editor) ?? titleId;
            cell = Fields.FirstOrDefault(f => f.Id == currentId)?.Caption ??
                   Columns.FirstOrDefault(c => c.Id == currentId)?.Caption;
        }
        else if (titleId is not null)
        {
            var visualElement = Titles.FirstOrDefault(t => t.Id == titleId);
            if (visualElement is not null)
            {
                switch (visualElement)
                {
                    case VisualHeader header:
                        cell = header.Caption;
                        break;
                    case VisualLabel visualLabel:
                        cell = visualLabel.Caption;
                        break;
                }
            }
        }

        return cell;
    }

    /// <summary>
    /// Returns the id of the element matching a caption, or null. If shouldThrowIfNotFound is left
    /// true, an unmatched caption goes to ThrowUnresolvedIdException for the given row.
    /// </summary>
    public string? ResolveID(string caption, string? currentTableId, int currentRowNumber, bool shouldThrowIfNotFound = true)
    {
        string? result = null;
        switch (GetVisualElementFromCaption(caption, currentTableId))
        {
            case VisualField field:
                result = field.Id;
                break;
            case VisualColumn column:
                result = column.Id;
                break;
        }

        if (result is null && shouldThrowIfNotFound)
            NestParsingException.ThrowUnresolvedIdException(currentRowNumber, caption, CurrentCultureInfo);

        return result;
    }

    /// <summary>
    /// Works like the caption-based ResolveID but returns the editor. Deferred actions pass false
    /// and record an ignored rule themselves instead.
    /// </summary>
    public IEditorElement? ResolveEditor(string? caption, string? currentTableId, int currentRowNumber, bool shouldThrowIfNotFound = true)
    {
        IEditorElement? result = null;
        switch (GetVisualElementFromCaption(caption!, currentTableId))
        {
            case VisualField field:
                result = field.EditorElement;
                break;
            case VisualColumn column:
                result = column.EditorElement;
                break;
        }

        if (result is null && shouldThrowIfNotFound)
            Obberio.Nest.NestParsingException.ThrowUnresolvedIdException(currentRowNumber, caption, CurrentCultureInfo);

        return result;
    }

    /// <summary>
    /// Maps field captions to ids and "TableId_Caption" keys to column ids, for example
    /// "Table5_Weight" to "column7". A later entry with the same key overwrites an earlier one. The
    /// map is built fresh for each formula handed to Arithmetics.ReplaceIDs.
    /// </summary>
    public Dictionary<string, string> GetIDsPerCaption()
    {
        var pairsIDCaption = new Dictionary<string, string>();
        foreach (var f in Fields)
        {
            pairsIDCaption[f.Caption] = f.Id;
        }

        foreach (var c in Columns)
        {
            pairsIDCaption[$"{c.TableId}_{c.Caption}"] = c.Id;
        }

        return pairsIDCaption;
    }

    /// <summary>
    /// A row is a header when every cell after the first is blank, or when it has more than two
    /// cells and the second is blank, so the third can carry rules. For example, "Section A" alone
    /// or "Section A", "", "hidden" both qualify.
    /// </summary>
    private VisualHeader? GetHeader(RowContentWithIndex.CellContent[] tokens)
    {
        if (!tokens.Skip(1).All(c => string.IsNullOrWhiteSpace(c.Value)) &&
            !(tokens.Length > 2 &&
              string.IsNullOrWhiteSpace(tokens[1].Value))) return null;

        var caption = tokens.First().Value;
        Lexicon.Content.TryGetValue(caption, out var translations);

        var visualHeader = new VisualHeader
        {
            Caption = caption, Id = "header" + NEXT_ID++, TranslatedCaptions = translations
        };

        // The header joins Titles before its rules are checked, so queued actions can still find
        // it by id even if null is returned below.
        Titles.Add(visualHeader);

        // When a third cell exists but yields no rule, null is returned and Parse tries the row as
        // a field and then as a table.
        return tokens.Length >= 3 && !GetValidation(null, tokens[2], ExcelReader.GenerateExcelColumnName(1, CurrentRow.Index), visualHeader.Id)
            ? null
            : visualHeader;
    }

    /// <summary>
    /// A label needs a label keyword in the second cell; the first cell is its caption. As with
    /// headers, a third cell that yields no rule turns the row away.
    /// </summary>
    private VisualLabel? GetLabel(RowContentWithIndex.CellContent[] tokens)
    {
        if (tokens.Length < 2)
            return null;

        if (!Is.Label(tokens[1].Value))
            return null;

        var caption = tokens[0].Value;
        Lexicon.Content.TryGetValue(caption, out var translations);

        var visualLabel = new VisualLabel { Id = "label" + NEXT_ID++, Caption = caption, TranslatedCaptions = translations };
        Titles.Add(visualLabel);

        return tokens.Length >= 3 && !GetValidation(null, tokens[2], ExcelReader.GenerateExcelColumnName(1, CurrentRow.Index), visualLabel.Id)
            ? null
            : visualLabel;
    }

    /// <summary>
    /// Accepts only a row with exactly one cell starting with '#' or '&amp;'. The rest of that cell
    /// is matched against the captions or copied-target captions of Combo and OptionButton fields,
    /// and against column captions. Returns false, without reading any further row, when no such
    /// editor exists.
    /// </summary>
    private bool ReadDatasource(Queue<RowContentWithIndex> excelLines, string[] tokens)
    {
        if (!tokens.First()
                   .StartsWith("#") &&
            !tokens.First()
                   .StartsWith("&") ||
            tokens.Length > 1) return false;

        // Drops the one-character prefix and trims, so "#Colour" and "& Colour" both name
        // "Colour".
        var keyword = tokens.First()[1..].Trim();
        IChoiceElement customElement = null!;

        // The choice rows are dequeued only once, on the first match. Every other matching field
        // or column receives the same list.
        bool shouldDequeue = true;
        List<string> choices = null!;
        foreach (var field in Fields.Where(@field =>
                                               @field.Caption.Trim() == keyword || @field.EditorElement.CopiedTargetCaption?.Trim() == keyword))
        {
            switch (field.EditorElement)
            {
                case Combo combo:
                    customElement = combo;
                    AddChoices();

                    break;
                case OptionButton optionButton:
                    customElement = optionButton;
                    AddChoices();

                    break;
            }
        }

        foreach (var column in Columns.Where(column => column.Caption == keyword))
            switch (column.EditorElement)
            {
                case Combo combo:
                    customElement = combo;
                    AddChoices();

                    break;
                case OptionButton optionButton:
                    customElement = optionButton;
                    AddChoices();

                    break;
            }

        void AddChoices()
        {
            if (shouldDequeue)
            {
                choices = GetChoicesForCombo(excelLines).ToList();
                shouldDequeue = false;
            }

            AddChoicesToCustomElement(choices, customElement);
        }

        // The last matching editor is kept, but only its null-ness matters: it tells Parse that
        // the row was consumed.
        return customElement is not null;
    }

    /// <summary>
    /// Dequeues rows and yields the trimmed first cell of each. Iteration stops after the first row
    /// whose first cell is blank, which is itself consumed, or when the queue runs out. For
    /// example, the rows "Red", "Green", "" give Red and Green.
    /// </summary>
    private IEnumerable<string> GetChoicesForCombo(Queue<RowContentWithIndex> excelLines)
    {
        bool nextLineContainsSomething;
        do
        {
            CurrentRow = excelLines.Dequeue();

            var firstItem = CurrentRow.Content.FirstOrDefault()?.Value;
            var firstItemEmpty = string.IsNullOrWhiteSpace(firstItem);

            nextLineContainsSomething = excelLines.Count > 0 && !firstItemEmpty;

            if (!firstItemEmpty)
                yield return firstItem!.Trim();
        } while (nextLineContainsSomething);
    }

    /// <summary>
    /// An NA entry turns on ShowNA for a Combo instead of adding a choice; for an OptionButton it
    /// is stored as the retrocompatible NA display value. Entries matching an existing choice
    /// case-insensitively are skipped, and each new choice uses its text as both key and value.
    /// </summary>
    private void AddChoicesToCustomElement(List<string> choices, IChoiceElement customElement)
    {
        foreach (var choice in choices)
        {
            var choiceValueToAdd = choice;
            if (Is.NA(choiceValueToAdd))
            {
                switch (customElement)
                {
                    case Combo combo:
                        combo.ShowNA = true;

                        continue;
                    case OptionButton:
                        choiceValueToAdd = NAHelper.Constants.RetrocompatibleDisplayableNAValue;

                        break;
                }
            }

            if (customElement.Choices.Contains(v => v.Value.Value.ToLowerInvariant() == choiceValueToAdd.ToLowerInvariant()))
                continue;

            customElement.Choices.Add(choiceValueToAdd, choiceValueToAdd);

            Lexicon.Content.TryGetValue(choiceValueToAdd, out Dictionary<string, string>? translations);
            if (translations != null)
            {
                customElement.ChoicesTranslations.TryAdd(choiceValueToAdd, translations);
            }
        }
    }

    /// <summary>
    /// Collects the text inside top-level brackets of the first cell, keeping nested brackets. For
    /// example, "[Safety] [Daily [AM]]" gives "Safety" and "Daily [AM]". Text outside brackets is
    /// ignored, a stray ']' at depth zero clears the buffer, and an unclosed bracket's text is
    /// dropped.
    /// </summary>
    public IEnumerable<string> GetTags(IReadOnlyCollection<RowContentWithIndex.CellContent> lines)
    {
        var value = lines.FirstOrDefault()?.Value;
        if (string.IsNullOrWhiteSpace(value))
            return Enumerable.Empty<string>();

        var splits = new List<string>();
        var stack = 0;
        var buffer = new StringBuilder(256);

        foreach (var c in value)
        {
            if (c == '[')
            {
                stack++;
                if (stack == 1)
                    continue; // omit first '['
            }

            if (c == ']')
            {
                stack--;

                if (stack == 0)
                {
                    splits.Add(buffer.ToString().Trim());
                    buffer.Clear();

                    continue; // omit last ']'
                }

                if (stack < 0)
                {
                    stack = 0;
                    buffer.Clear();

                    continue;
                }
            }

            if (stack > 0)
                buffer.Append(c);
        }


        return splits.Distinct();
    }

    /// <summary>
    /// A row is a field only if its second cell is an editor keyword. A third cell must yield at
    /// least one rule, and an Autoincrement must have one. ColumnReference 2 is the position of the
    /// editor cell, which the AI prompt swap compares with target columns.
    /// </summary>
    public VisualField? GetField(RowContentWithIndex.CellContent[] tokens)
    {
        if (tokens.Length < 2)
        {
            return null;
        }

        var caption = tokens[0].Value;
        var editor  = GetEditor(tokens[1].Value);

        if (editor is null)
        {
            return null;
        }

        if (tokens.Length >= 3 && !GetValidation(editor, tokens[2], ExcelReader.GenerateExcelColumnName(3, CurrentRow.Index)))
        {
            return null;
        }

        if (editor is Autoincrement && tokens.Length < 3)
            return null;

        Lexicon.Content.TryGetValue(caption, out Dictionary<string, string>? translations);

        var visualField = new VisualField
        {
            Id = "field" + NEXT_ID++, Caption = caption, EditorElement = editor, TranslatedCaptions = translations, MatchingExcelRowNumber = CurrentRow.Index, ColumnReference = 2
        };

        Fields.Add(visualField);

        return visualField;
    }

    /// <summary>
    /// Callers treat a null result as "not an editor keyword", which is how fields and tables are
    /// told apart from other rows.
    /// </summary>
    public IEditorElement? GetEditor(string keyword)
    {
        return Library[keyword].Execute();
    }

    /// <summary>
    /// Pairs each column editor with the rule cell in the same position. Blank cells are skipped,
    /// and the shorter of the two lists sets how many are checked. Returns true when any column
    /// yields a rule.
    /// </summary>
    private bool GetColumnValidations(List<IEditorElement> editors, IReadOnlyList<RowContentWithIndex.CellContent> tokens)
    {
        var hasAtLeastOneRule = false;
        for (var index = 0; index < editors.Count && index < tokens.Count; index++)
        {
            var current = editors[index];
            var next    = tokens[index];
            if (string.IsNullOrWhiteSpace(next.Value))
                continue;

            var columnName = ExcelReader.GenerateExcelColumnName(index + 1, CurrentRow.Index);
            if (GetValidation(current, next, columnName))
            {
                hasAtLeastOneRule = true;
            }
        }

        return hasAtLeastOneRule;
    }

    /// <summary>
    /// Parses a rule cell in fixed stages. Each stage consumes the words it understands from
    /// leftover, in this order: modifiers, validity formula, arithmetic formula, autofill, list
    /// update, autoincrement key, AI prompt, chart formula, Set/Hidden/Copy conditions, must-be and
    /// red-when rules, conditional requirement, and metadata. Words still left after any rule
    /// matched are recorded as ignored. The result tells whether anything was recognised. The
    /// editor is null for headers and labels, and then titleId identifies the element.
    /// </summary>
    private bool GetValidation(IEditorElement? editor, RowContentWithIndex.CellContent content, string columnName, string? titleId = null)
    {
        // A cell formula is preferred over its displayed value so that rules written as
        // spreadsheet formulas are read as typed.
        var text      = content.Formula.IsNullOrEmpty() ? content.Value : content.Formula;
        var currentExcelLine = CurrentRow.Index;
        var hasAtLeastOneRule = false;
        var parse = Modifiers.Parse(text);
        var modifiers = parse.Value;
        var leftover = parse.Leftover;

        hasAtLeastOneRule |= modifiers.HasModifiers;

        if (editor is not null)
        {
            // ReadOnly can only be switched on here, never off. Required is always overwritten
            // from the optional modifier, even when no modifier was written.
            editor.ReadOnly                |= modifiers.ReadOnly;
            editor.Requirement.Required = !modifiers.Optional;
        }

        // Queued for every cell. With a null editor, ResolveID finds nothing, so AddSuggestedTag
        // does nothing.
        PostOP.Add(template =>
        {
            foreach (var tag in modifiers.Tags)
            {
                AddSuggestedTag(template, editor!, tag);
            }
        });
        if (modifiers.Sticky)
            PostOP.Add(p => p.ApplySticky(editor!));
        if (modifiers.Hidden)
            PostOP.Add(p => p.ApplyHidden(editor!, titleId));

        // A validity formula must start with '('. Its captions are replaced with ids only after
        // parsing, when every element exists. Every field or column id that appears in the formula
        // is then flagged for external validation.
        if (editor is IValidityEditor validityEditor &&
            leftover.FirstOrDefault() is { } leftoverFormula && leftoverFormula.StartsWith('('))
        {
            hasAtLeastOneRule = true;
            IResult<string> formulaResult = Arithmetics.Parse(leftover.ToArray());
            var formula = formulaResult.Value;
            var currentTableId = CurrentTableId;
            PostOP.Add(p =>
            {
                var pairsIDCaption = p.GetIDsPerCaption();
                validityEditor.Validation = Arithmetics.ReplaceIDs(formula, pairsIDCaption, currentTableId);

                var heading = GetCaptionFromEditorElement(editor, titleId);
                p.CheckForIgnoredRule(validityEditor.Validation, heading, currentExcelLine);
                p.ThrowIfColumnsInDifferentTable(p.ResolveID(editor)!, validityEditor.Validation);

                var validationSplit = validityEditor.Validation.Split(' ');
                for (var fieldIndex = 0; fieldIndex < validationSplit.Length; ++fieldIndex)
                {
                    var target     = validationSplit[fieldIndex];
                    var depedentEditorFromFields = p.Fields.Where(f => f.Id == target).Select(f => f.EditorElement).FirstOrDefault();
                    var dependentEditorFromColumns = p.Columns.Where(c => c.Id == target).Select(c => c.EditorElement).FirstOrDefault();
                    var dependentEditor = depedentEditorFromFields ?? dependentEditorFromColumns;

                    if (dependentEditor != null)
                    {
                        dependentEditor.ExternalValidation = true;
                    }
                }
            });
            leftover = formulaResult.Leftover;
        }

        // An arithmetic formula starts with '(' or with a round-down or round-up word. It is
        // parsed only if the validity stage did not already consume the words.
        if (editor is IArithmeticEditor arithmeticEditor &&
            leftover.FirstOrDefault() is { } left &&
            (left.StartsWith('(') || Is.StartingWithRoundDownOrRoundUp(left)))
        {
            hasAtLeastOneRule = true;
            IResult<string> formulaResult = Arithmetics.Parse(leftover.ToArray());
            var formula = formulaResult.Value;
            var currentTableId = CurrentTableId;
            PostOP.Add(p =>
            {
                var pairsIDCaption = p.GetIDsPerCaption();
                arithmeticEditor.Arithmetic = Arithmetics.ReplaceIDs(formula, pairsIDCaption, currentTableId);
                arithmeticEditor.IgnoreNA = IgnoreNA || modifiers.IgnoreNA;

                var heading = GetCaptionFromEditorElement(editor, titleId);
                p.CheckForIgnoredRule(arithmeticEditor.Arithmetic, heading, currentExcelLine);
                p.ThrowIfColumnsInDifferentTable(p.ResolveID(editor)!, arithmeticEditor.Arithmetic);
            });
            leftover = formulaResult.Leftover;
        }

        // An autofill list id must end with "_", because it is used as a prefix. Each table gets a
        // TableFiller that maps its column captions to ids and is attached to this editor. A
        // missing underscore goes to ThrowMissingTrailingUnderscoreException. When no table
        // exists, an ignored rule is recorded instead.
        var autofill = Autofill.Parse(leftover.ToArray());
        if (autofill is not null)
        {
            var listID = autofill.Value;
            leftover = autofill.Leftover;
            hasAtLeastOneRule = true;
            if (listID.EndsWith("_"))
            {
                var oldRule = text;
                PostOP.Add(p =>
                {
                    var tables = p.Tables;
                    if (tables is null || tables.Count == 0)
                    {
                        var heading = GetCaptionFromEditorElement(editor, titleId);
                        TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, oldRule, Resources.AutofillMissingTable));
                    }

                    foreach (var t in tables)
                    {
                        TableFiller feature = new TableFiller();
                        feature.TableId = t.Id;
                        feature.ListIdPrefix = listID;
                        foreach (var vc in t.Columns.Values)
                        {
                            feature.Maps.AddMap(vc.Caption, vc.Id);
                        }

                        editor!.OnEditingEnded.Add(feature);
                    }
                });
            }
            else
            {
                var fieldName = CurrentRow.Content.First().Value;
                NestParsingException.ThrowMissingTrailingUnderscoreException(CurrentRow.Index, fieldName, CurrentCultureInfo);
            }
        }

        // For a list combo, an update rule sets the list id at once. The wiring waits until every
        // element exists, because it looks up other captions. Otherwise, a copy rule marks the
        // list as updated by copy, and any other text is recorded as ignored.
        if (editor is ListCombo list)
        {
            var listIdUpdate = ListIdUpdate.Parse(leftover.ToArray());
            if (listIdUpdate?.Value.ListId is { } listId)
            {
                var target = listIdUpdate.Value.Target;
                list.ListId = listId;

                PostOP.Add(p =>
                {
                    string keyField = "";
                    string keyFieldID = "";

                    var f = p.Fields.FirstOrDefault(f => f.EditorElement == editor) ??
                                  p.Columns.FirstOrDefault(f => f.EditorElement == editor)
                                      as VisualElement;

                    if (f is not null)
                    {
                        keyField = f.Caption;
                        keyFieldID = f.Id;
                    }

                    // Nothing is wired when the list combo belongs to no field or column. Key and
                    // display ids are then both set to the element's own caption.
                    if (keyFieldID.IsNullOrEmpty())
                        return;

                    list.ListKeyId = keyField;
                    list.ListDisplayId = keyField;

                    // Inside a table, every other column of that table gets a ValueChangerFromList
                    // keyed by its caption. Outside a table, every other field does.
                    var table = p.Tables.FirstOrDefault(t => t.Columns.Values.Any(c => c.EditorElement == list));
                    if (table is not null)
                    {
                        foreach (var column in table.Columns.Values)
                        {
                            if (column.EditorElement != list)
                            {
                                // Updates value of columns
                                ValueChangerFromList valueChangerFromList = new ValueChangerFromList();
                                valueChangerFromList.FormTargetId = column.Id;
                                valueChangerFromList.ListTargetId = column.Caption;
                                list.OnEditingEnded.Add(valueChangerFromList);
                            }
                        }
                    }
                    else
                    {
                        foreach (var fields in p.Fields.Where(f => f.EditorElement != list))
                        {
                            // Updates value of fields
                            ValueChangerFromList valueChangerFromList = new ValueChangerFromList();
                            valueChangerFromList.FormTargetId = fields.Id;
                            valueChangerFromList.ListTargetId = fields.Caption;
                            list.OnEditingEnded.Add(valueChangerFromList);
                        }
                    }

                    ValueChangerFromCombo valueChangedFromCombo = new ValueChangerFromCombo();

                    bool isRowDependent = false;
                    // If a field or column is captioned like the list id, editing it updates the
                    // element captioned like the list key, which is the list combo itself. The
                    // list is row-dependent when that source is a column.
                    IEditorElement fromEditor = p.Fields.Where(f => f.Caption == list.ListId)
                                                   .Select(f => f.EditorElement)
                                                   .FirstOrDefault();
                    if (fromEditor is null)
                    {
                        fromEditor = p.Columns.Where(f => f.Caption == list.ListId)
                                     .Select(f => f.EditorElement)
                                     .FirstOrDefault();

                        isRowDependent = fromEditor is not null;
                    }

                    if (fromEditor is not null)
                    {
                        var fromEditorId = p.Fields.Where(f => f.Caption == list.ListKeyId)
                                               .Select(f => new {f.Caption, f.Id})
                                               .FirstOrDefault() ??
                                           p.Columns.Where(c => c.Caption == list.ListKeyId).Select(f => new {f.Caption, f.Id}).FirstOrDefault();
                        if (fromEditorId is not null)
                        {
                            list.IsRowDependent = isRowDependent;
                            valueChangedFromCombo.FormTargetId = fromEditorId.Id;
                            fromEditor.OnEditingEnded.Add(valueChangedFromCombo);
                        }
                    }


                    // When the rule named a target caption, editing that target changes this
                    // list's id through a ListIdChanger carrying the list prefix.
                    if (!target.IsNullOrEmpty())
                    {
                        IEditorElement targetEditor = p.Fields.Where(f => f.Caption == target).Select(f => f.EditorElement).FirstOrDefault();
                        if (targetEditor == null)
                        {
                            targetEditor = p.Columns.Where(c => c.Caption == target)
                                .Select(c => c.EditorElement)
                                .FirstOrDefault();
                        }

                        if (targetEditor != null)
                        {
                            ListIdChanger listIdChanger = new ListIdChanger();
                            listIdChanger.TargetId = keyFieldID;
                            listIdChanger.ListPrefix = listId;
                            targetEditor.OnEditingEnded.Add(listIdChanger);
                        }
                    }
                });
            }
            else if (leftover.Any() && Is.Copy(leftover.FirstOrDefault()))
            {
                list.IsUpdatedByCopy = true;
            }
            else
            {
                var oldRule = text;
                PostOP.Add(p =>
                {
                    var heading = p.GetCaptionFromEditorElement(editor, titleId);
                    TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, leftover.Take(2).Join(" "), oldRule));
                });
            }

            if (listIdUpdate is not null)
            {
                leftover = listIdUpdate.Leftover;
                hasAtLeastOneRule = true;
            }
        }

        // The autoincrement key name is collected on the template, and its column entry is removed
        // from Columns so that captions no longer resolve to it. A field entry is left in place.
        var autoincrement = editor as Autoincrement;
        if (autoincrement is not null)
        {
            var ruleAutoincrement = AutoincrementIdUpdate.Parse(leftover.ToArray());
            if (ruleAutoincrement is not null)
            {
                autoincrement.AutoincrementKeyName = ruleAutoincrement.Value;
                leftover = ruleAutoincrement.Leftover;
                hasAtLeastOneRule = true;
            }

            PostOP.Add(template => template.AutoincrementKeyNames.Add(autoincrement.AutoincrementKeyName));
            PostOP.Add(parser =>
            {
                var current = parser.ResolveID(editor);
                Columns.RemoveAll(c => c.Id == current);
            });
        }

        // Only Text editors, which allow one prompt, and photo Image editors, which allow ten,
        // accept AI prompts. The prompt can come from the rule words or from the spreadsheet
        // comment attached to this cell's column name.
        var aiPrompt = editor switch
        {
            Text => AiPrompt.Parse(
                leftover.ToArray(),
                Comments?.FirstOrDefault(c => c.Cell == columnName)?.Text,
                Constants.MaxNumberOfPromptsTextEditor),
            Image image => image.MediaType switch
            {
                MediaType.PhotoOrPhotoOnly =>
                    AiPrompt.Parse(
                        leftover.ToArray(),
                        Comments?.FirstOrDefault(c => c.Cell == columnName)?.Text,
                        Constants.MaxNumberOfPromptsImageEditor),
                _ => null
            },
            _ => null
        };

        // Other editors still try to parse a prompt so that it can be consumed and reported as
        // unsupported instead of breaking later stages.
        if (editor is not Text && editor is not Image { MediaType: MediaType.PhotoOrPhotoOnly })
        {
            IResult<AiPrompt?> tmpAiPrompt = AiPrompt.Parse(
                leftover.ToArray(),
                Comments?.FirstOrDefault(c => c.Cell == columnName)?.Text,
                Constants.MaxNumberOfPromptsImageEditor);
            if (tmpAiPrompt is not null)
            {
                var aiPromptRule = leftover;
                PostOP.Add(parser =>
                {
                    var heading = parser.GetCaptionFromEditorElement(editor, titleId);
                    var message = Resources.AiNotSupportedByEditor;
                    TemplateModel.IgnoredRules.Add(
                        new IgnoredRule(
                            heading,
                            currentExcelLine,
                            string.Join(" ", aiPromptRule.Take(aiPromptRule.Count() - tmpAiPrompt.Leftover.Count())),
                            message));
                });
                leftover = tmpAiPrompt.Leftover;

                hasAtLeastOneRule = true;
            }
        }

        if (aiPrompt is not null)
        {
            var aiPromptRule = leftover;
            // Invalid prompts are reported but still applied below. The message stays null when
            // the prompt starts with a delimiter but has no instructions.
            if (aiPrompt.Value.HasTooManyInstructions || !aiPrompt.Value.HasInstructions)
            {
                PostOP.Add(p =>
                {
                    var heading = p.GetCaptionFromEditorElement(editor, titleId);
                    string? message = null;
                    if (!aiPrompt.Value.StartsWithAnInstructionsDelimiter)
                    {
                        message = Resources.AiPromptStartsWithInstructions;
                    }
                    else if (aiPrompt.Value.HasTooManyInstructions)
                    {
                        var maxNumberOfPrompts = editor is Image ? Constants.MaxNumberOfPromptsImageEditor : Constants.MaxNumberOfPromptsTextEditor;
                        message = string.Format(Resources.AiPromptMoreThanTheAllowedQuestions, maxNumberOfPrompts);
                    }

                    TemplateModel.IgnoredRules.Add(
                        new IgnoredRule(
                            heading,
                            currentExcelLine,
                            string.Join(" ", aiPromptRule.Take(aiPromptRule.Count() - aiPrompt.Leftover.Count())),
                            message));
                });
            }

            static void SwapSourceAndTargetIfPromptBelongsToPreceedingColumn(ref Obberio.Models.VisualElement? source, ref Obberio.Models.VisualElement? target)
            {
                if (target is not VisualColumn or VisualField)
                {
                    return;
                }

                // Swaps the source and the target when the target sits one column to the left of
                // the source on the same spreadsheet row, for example a target ColumnReference of
                // 2 and a source of 3.
                var targetColumnReference = target.ColumnReference;
                if (source?.ColumnReference != targetColumnReference &&
                    targetColumnReference + 1 == source?.ColumnReference && source!.MatchingExcelRowNumber == target.MatchingExcelRowNumber)
                {
                    (source, target) = (target, source);
                }
            }

            editor.PromptAndDisplayQuestions = aiPrompt.Value.AiPrompts;
            if (editor.PromptAndDisplayQuestions is not null)
            {
                // Each caption in braces inside a prompt is resolved to an editor. An unresolved
                // caption is recorded as "{caption}". A resolved one gets an AiResponseInvalidator
                // on its OnEditingEnded, carrying its own id as SourceId and the prompting
                // element's id, after any swap, as TargetId.
                PostOP.Add(parser =>
                {
                    var heading = parser.GetCaptionFromEditorElement(editor, titleId);

                    Obberio.Models.VisualElement? concreteSource = parser.Fields.FirstOrDefault(f => f.EditorElement == editor) as Obberio.Models.VisualElement ??
                                                                   parser.Columns.FirstOrDefault(c => c.EditorElement == editor);

                    foreach (var displayQuestion in editor.PromptAndDisplayQuestions)
                    {
                        var targets = parser._aiPromptRegex.Matches(displayQuestion.Prompt).Cast<Match>().Select(match => match.Groups[1].Value).Distinct();

                        foreach (var target in targets)
                        {
                            var evaluatedTargetEditor = parser.ResolveEditor(target, parser.CurrentTableId, parser.CurrentRow.Index, false);
                            if (evaluatedTargetEditor is null)
                            {
                                parser.TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, $"{{{target}}}", Resources.TargetNotFound));
                            }
                            else
                            {
                                var concreteTarget = parser.Fields.FirstOrDefault(f => f.EditorElement == evaluatedTargetEditor) as Obberio.Models.VisualElement ??
                                                     parser.Columns.FirstOrDefault(c => c.EditorElement == evaluatedTargetEditor);

                                var swappedSource = concreteSource;
                                SwapSourceAndTargetIfPromptBelongsToPreceedingColumn(ref swappedSource, ref concreteTarget);

                                AiResponseInvalidator aiResponseInvalidator = new()
                                {
                                    SourceId = parser.ResolveID(evaluatedTargetEditor)!,
                                    TargetId = swappedSource?.Id ?? target,
                                    DisplayQuestion = displayQuestion.DisplayQuestion,
                                    Caption = concreteTarget?.Caption ?? target
                                };

                                evaluatedTargetEditor.OnEditingEnded.Add(aiResponseInvalidator);
                            }
                        }
                    }
                });
            }

            // Any editor reaching this point, even with an invalid prompt, makes the template show
            // the AI warning.
            TemplateModel.IncludeAiWarning = true;
            leftover = aiPrompt.Leftover;

            hasAtLeastOneRule = true;
        }

        // A chart formula is resolved to ids later and split into X, Y, Min, Max and target-line
        // parameters. If HasChartErrors reports a problem, the whole formula is recorded as
        // ignored and no parameter is set.
        if (editor is ChartEditor chart &&
            leftover.FirstOrDefault() is { } formulaLeftOver && formulaLeftOver.StartsWith('('))
        {
            IResult<string> formulaResult = Arithmetics.Parse(leftover.ToArray());
            var formula = formulaResult.Value;
            var currentTableId = CurrentTableId;
            leftover = formulaResult.Leftover;
            hasAtLeastOneRule = true;

            PostOP.Add(p =>
            {
                var pairsIDCaption = p.GetIDsPerCaption();
                var validation = Arithmetics.ReplaceIDs(formula, pairsIDCaption, currentTableId);

                var heading = GetCaptionFromEditorElement(editor, titleId);
                var configurations = Chart.ParseChart(validation);
                if (HasChartErrors(configurations.Value, chart.ChartType, out var errorMessage))
                {
                    TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, rule: formula, reason: errorMessage));
                }
                else
                {
                    chart.ChartXParameter = configurations.Value.X;
                    chart.ChartYParameter = configurations.Value.Y;
                    chart.ChartMinParameter = configurations.Value.Min;
                    chart.ChartMaxParameter = configurations.Value.Max;
                    chart.ChartTargetParameter = configurations.Value.TargetLine;

                    p.CheckForIgnoredRule(validation, heading, currentExcelLine);
                    p.ThrowIfColumnsInDifferentTable(p.ResolveID(editor)!, validation);
                }
            });
        }

        // Each pass consumes a Set, Hidden or Copy clause followed by a condition. Set is tried
        // first; if a clause parses but no condition follows it, the next kind is tried. The loop
        // stops when none fits or after 1000 passes.
        IResult<Set>? result = null;
        IResult<Hidden>? resultHidden = null;
        IResult<Copy>? resultCopy = null;
        IResult<ICondition>? parsedCondition = null;
        const int runawayPrevention = 1000;
        var runaway = 0;
        var oldLeftover = leftover.ToList();
        var currentParsedWords = new List<string>();
        while ((result = Set.Parse(leftover.ToArray())) is not null &&
                  (parsedCondition = Conditions.Parse(result.Leftover.ToArray())) is not null ||
              (resultHidden = Hidden.Parse(leftover.ToArray())) is not null &&
              (parsedCondition = Conditions.Parse(resultHidden.Leftover.ToArray())) is not null ||
              (resultCopy = Copy.Parse(leftover.ToArray())) is not null &&
              (parsedCondition = Conditions.Parse(resultCopy.Leftover.ToArray())) is not null)
        {
            if (runaway > runawayPrevention)
                break;

            runaway++;
            hasAtLeastOneRule = true;
            leftover = parsedCondition!.Leftover;
            // These are the words consumed by this pass, quoted in ignored rules. For example, ten
            // words before and four after give the first six.
            currentParsedWords = oldLeftover.Take(oldLeftover.Count - leftover.Count()).ToList();
            // A fresh local for each pass, so every queued action quotes its own clause rather
            // than the last one.
            List<string> currentWordsForPostOP = currentParsedWords;
            oldLeftover = leftover.ToList();

            var remoteCondition = parsedCondition.Value;
            if (remoteCondition is null)
            {
                PostOP.Add(p =>
                {
                    var heading = p.GetCaptionFromEditorElement(editor, titleId);
                    TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, currentWordsForPostOP.Join(" ")));
                });
            }
            else
            {
                var currentTableId = CurrentTableId;
                var currentRowNumber = CurrentRow.Index;
                if (result is not null)
                {
                    // A Set clause puts a ValueChanger on the trigger editor. When the condition
                    // holds, this element receives the value formatted for its own editor. For
                    // date, time and Julian-date editors, a Now value is computed at run time
                    // instead.
                    var set = result.Value;
                    if (set.SetTriggerTarget is null)
                    {
                        PostOP.Add(p =>
                        {
                            var heading = p.GetCaptionFromEditorElement(editor, titleId);
                            TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, currentWordsForPostOP.Join(" ")));
                        });
                    }
                    else
                    {
                        PostOP.Add(parser =>
                        {
                            var from = parser.ResolveID(editor);
                            if (from is null) return;

                            var target = parser.ResolveEditor(set.SetTriggerTarget, currentTableId, currentRowNumber, false);
                            if (target is null)
                            {
                                var heading = parser.GetCaptionFromEditorElement(editor, titleId);
                                TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, currentWordsForPostOP.Join(" ")));
                            }
                            else
                            {
                                // The trigger and the changed element must be in the same table;
                                // the condition's captions are resolved relative to the trigger.
                                parser.ThrowIfColumnsInDifferentTable(from, parser.ResolveID(target)!);
                                remoteCondition = parser.ResolveCondition(remoteCondition, currentTableId, currentRowNumber, target);

                                ValueChanger feature = new ValueChanger();
                                feature.Condition = remoteCondition;
                                feature.Output = parser.FormatValue(set.Value, editor).FirstOrDefault();
                                feature.TargetId = from;

                                if (editor is Date or DateAndTime or Time or JulianDate && Is.Now(set.Value))
                                {
                                    feature.OutputFunction = OutputFunction.Now;
                                }

                                target.OnEditingEnded.Add(feature);
                            }
                        });
                    }
                }
                else if (resultCopy is not null)
                {
                    var copy = resultCopy.Value;
                    // The copied caption is stored at once, so a later "#caption" data-source row
                    // can also fill this editor by that name.
                    editor?.CopiedTargetCaption = copy.CopiedTarget;

                    if (copy.CopiedTarget == null || copy.CopyTriggerTarget == null)
                    {
                        PostOP.Add(p =>
                        {
                            var heading = p.GetCaptionFromEditorElement(editor, titleId);
                            TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, currentWordsForPostOP.Join(" ")));
                        });
                    }
                    else
                    {
                        PostOP.Add(parser =>
                        {
                            var copyDestinationId = parser.ResolveID(editor);
                            if (copyDestinationId is null) return;

                            var target = parser.ResolveEditor(copy.CopyTriggerTarget, currentTableId, currentRowNumber, false);
                            if (target is null)
                            {
                                var heading = parser.GetCaptionFromEditorElement(editor, titleId);
                                TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, currentWordsForPostOP.Join(" ")));
                                return;
                            }

                            parser.ThrowIfColumnsInDifferentTable(copyDestinationId, parser.ResolveID(target)!);
                            remoteCondition = parser.ResolveCondition(remoteCondition, currentTableId, currentRowNumber, target);

                            var copiedTarget = parser.ResolveEditor(copy.CopiedTarget, currentTableId, currentRowNumber, false);
                            if (copiedTarget is null)
                            {
                                var heading = parser.GetCaptionFromEditorElement(editor, titleId);
                                TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, currentWordsForPostOP.Join(" ")));
                                return;
                            }

                            var copiedTargetType = copiedTarget.GetType();
                            var destinationType = editor.GetType();
                            // A Text destination accepts any source. Any other destination must
                            // have exactly the same editor type as the copied element, or
                            // ThrowCopyWithIncompatibleTypesException is called.
                            if (destinationType != typeof(Text) && copiedTargetType != destinationType)
                            {
                                var destinationCaption = string.Empty;
                                var sourceVisualElement = parser.Fields.FirstOrDefault(f => f.EditorElement == editor) as VisualElement ??
                                                          parser.Columns.FirstOrDefault(c => c.EditorElement == editor);
                                if (sourceVisualElement is not null)
                                    destinationCaption = sourceVisualElement.Caption;

                                NestParsingException.ThrowCopyWithIncompatibleTypesException(
                                    currentRowNumber,
                                    copy.CopiedTarget,
                                    destinationCaption,
                                    parser.CurrentCultureInfo);
                            }

                            ValueCopier feature = new();
                            feature.CopiedTargetId = parser.ResolveID(copiedTarget)!;
                            feature.CopyDestinationId = copyDestinationId;
                            feature.Condition = remoteCondition;
                            target.OnEditingEnded.Add(feature);
                        });
                    }
                }
                else if (resultHidden is not null)
                {
                    var hidden = resultHidden.Value;
                    if (hidden.Target is null)
                    {
                        PostOP.Add(p =>
                        {
                            var heading = p.GetCaptionFromEditorElement(editor, titleId);
                            TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, currentWordsForPostOP.Join(" ")));
                        });
                    }
                    else
                    {
                        PostOP.Add(parser =>
                        {
                            var target = ResolveEditor(hidden.Target, currentTableId, currentRowNumber, false);
                            if (target is null)
                            {
                                var heading = parser.GetCaptionFromEditorElement(editor, titleId);
                                TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, currentWordsForPostOP.Join(" ")));
                                return;
                            }

                            var feature = new HiddenChanger();
                            // Unhiding an element that also carries the hidden modifier uses a
                            // dedicated function. For headers and labels, which have no editor,
                            // the title id is the target.
                            feature.HideFunction = hidden.Hide ? HideFunction.Hide : HideFunction.Unhide;
                            if (modifiers.Hidden && hidden.Unhide)
                                feature.HideFunction = HideFunction.UnhideWithHiddenModifier;
                            feature.Condition = ResolveCondition(remoteCondition, currentTableId, currentRowNumber, target);
                            feature.TargetId = editor is null ? titleId : parser.ResolveID(editor)!;
                            target.OnEditingEnded.Add(feature);
                        });
                    }
                }
            }

            // Cleared before the next pass makes its own parse attempts.
            result = null;
            resultHidden = null;
            resultCopy = null;
        }

        // Only validation words remain here. "red when" adds a negated condition and "must be"
        // adds a plain one, repeated while such pairs follow. At least two words and an editor are
        // needed.
        var keywords = leftover.ToArray();
        if (keywords.Length >= 2 && editor is not null)
        {
            while (keywords.Length != 0)
            {
                var keyword = keywords[0].ToLowerInvariant();
                var keyword1 = keywords.Length > 1 ? keywords[1].ToLowerInvariant() : string.Empty;

                var index = -1;
                var negate = false;
                if (Is.Red(keyword) && Is.When(keyword1))
                {
                    index = 2;
                    negate = true;
                }
                else if (Is.Must(keyword) && Is.Be(keyword1))
                {
                    index = 2;
                }

                if (index == -1)
                    break;

                var conditionResult = Conditions.Parse(keywords.Skip(index).ToArray());
                if (conditionResult is not null)
                {
                    hasAtLeastOneRule = true;
                    var condition = negate ? Logic.Not(conditionResult.Value) : conditionResult.Value;
                    // A condition that does not resolve is reported with the consumed words and
                    // stops rule parsing for the cell.
                    if (condition is null)
                    {
                        keywords = conditionResult.Leftover.ToArray();
                        var currentParsedWordsForPostOP = oldLeftover.Take(oldLeftover.Count - keywords.Count()).ToList();
                        PostOP.Add(p =>
                        {
                            var heading = p.GetCaptionFromEditorElement(editor, titleId);
                            TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, currentParsedWordsForPostOP.Join(" ")));
                        });

                        break;
                    }

                    keywords = conditionResult.Leftover.ToArray();
                    var currentTableId = CurrentTableId;
                    var currentRowNumber = CurrentRow.Index;
                    // The condition is added now, but its captions are replaced by ids only when
                    // the deferred ResolveCondition runs, once the referenced elements exist.
                    PostOP.Add(p => p.ResolveCondition(condition, currentTableId, currentRowNumber, editor));
                    editor.ValidationRules.Add(condition);
                }
                else
                {
                    break;
                }
            }

            oldLeftover = keywords.ToList();
            // A trailing "if <target> <condition>" makes the requirement conditional. Once
            // resolved, ExecuteOn is set to the target's id, and the target must be in the same
            // table as this element.
            if (keywords.Length != 0 && Is.If(keywords[0]))
            {
                var resultTarget = Target.Parse(keywords.Skip(1).ToArray());
                if (resultTarget?.Value != null)
                {
                    var target = resultTarget.Value.Caption;
                    var resultCondition = Conditions.Parse(resultTarget.Leftover.ToArray());
                    keywords = resultCondition.Leftover.ToArray();
                    var remoteCondition = resultCondition.Value;

                    if (remoteCondition is null)
                    {
                        PostOP.Add(p =>
                        {
                            var heading = p.GetCaptionFromEditorElement(editor, titleId);
                            TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, oldLeftover.Join(" ")));
                        });
                    }
                    else
                    {
                        editor.Requirement.Conditional = remoteCondition;

                        var currentTableId = CurrentTableId;
                        var currentRowNumber = CurrentRow.Index;

                        PostOP.Add(p =>
                        {
                            var current = p.ResolveID(editor);
                            if (current is null)
                                return;

                            var requirementTarget = p.ResolveEditor(target, currentTableId, currentRowNumber, false);
                            if (requirementTarget is null)
                            {
                                var heading = GetCaptionFromEditorElement(editor, titleId);
                                TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, oldLeftover.Join(" ")));
                                return;
                            }

                            var requirementTargetId = p.ResolveID(requirementTarget);

                            p.ThrowIfColumnsInDifferentTable(current, requirementTargetId!);
                            remoteCondition = p.ResolveCondition(remoteCondition, currentTableId, currentRowNumber, requirementTarget);

                            editor.Requirement.Conditional.ExecuteOn = requirementTargetId;
                        });
                    }
                }
                else
                {
                    PostOP.Add(p =>
                    {
                        var heading = p.GetCaptionFromEditorElement(editor, titleId);
                        TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, oldLeftover.Join(" ")));
                    });
                }
            }
        }

        // Metadata is consumed last and is also accepted for headers and labels, where nothing is
        // stored because there is no editor.
        if (keywords.Length != 0 && Is.Metadata(keywords[0]))
        {
            var metadataResult = Metadata.Parse(keywords);
            keywords     = metadataResult.Leftover.ToArray();
            var metadata = metadataResult.Value;
            editor?.Metadata  = metadata.Data;
            hasAtLeastOneRule = true;
        }

        // Leftover words are reported only when some other rule matched; a cell with no recognised
        // rule returns false and records nothing.
        if (hasAtLeastOneRule && keywords.Length != 0)
        {
            if (keywords.All(w => w.Any()))
            {
                PostOP.Add(p =>
                {
                    var heading = p.GetCaptionFromEditorElement(editor, titleId);
                    TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentExcelLine, keywords.Join(" ")));
                });
            }
        }


        return hasAtLeastOneRule;
    }

    /// <summary>
    /// Runs on a formula whose captions have already been replaced by ids. Any token that is not an
    /// id, operator, chart parameter or number is a caption that failed to resolve. Consecutive
    /// unresolved tokens are grouped until a recognised token ends the group. For example, "column4
    /// Total Weight 2 Foo" reports "Total Weight" and "Foo".
    /// </summary>
    private void CheckForIgnoredRule(string rule, string? currentCaption, int excelRow)
    {
        var extractCaptionsAndConstantsBetweenColumns = new List<List<string>>();
        var currentCaptions = new List<string>();
        var isInConstants = false;
        foreach (var ruleToken in rule.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (ruleToken.StartsWith("column") && int.TryParse(ruleToken["column".Length..], out _) ||
                ruleToken.StartsWith("field") && int.TryParse(ruleToken["field".Length..], out _) ||
                ArithmeticResolver.IsOperatorOrParentheses(ruleToken) ||
                Chart.IsChartParameterOrSeparator(ruleToken) ||
                double.TryParse(ruleToken, NumberStyles.Any, CultureInfo.InvariantCulture, out _)
               )
            {
                if (currentCaptions.Any())
                {
                    isInConstants = true;
                }

                continue;
            }

            if (currentCaptions.Any() & isInConstants)
            {
                isInConstants = false;
                extractCaptionsAndConstantsBetweenColumns.Add(new List<string>(currentCaptions));
                currentCaptions.Clear();
            }

            currentCaptions.Add(ruleToken);
        }

        if (currentCaptions.Any())
            extractCaptionsAndConstantsBetweenColumns.Add(currentCaptions);

        foreach (var captionNotMatched in extractCaptionsAndConstantsBetweenColumns)
        {
            TemplateModel.IgnoredRules.Add(new IgnoredRule(currentCaption, excelRow, string.Join(" ", captionNotMatched), Resources.TargetNotFound));
        }
    }
    
    /// <summary>
    /// Only words containing "column" are checked, so field ids and constants in a formula never
    /// cause an inter-table error.
    /// </summary>
    private void ThrowIfColumnsInDifferentTable(string currentColumnId, string columnIdsToValidateAsFormula)
    {
        ThrowIfColumnsInDifferentTable(currentColumnId, columnIdsToValidateAsFormula.Split(' ').Where(w => w.Contains("column")));
    }

    /// <summary>
    /// Applies only when the current element is a column in a table. Every listed id that is not a
    /// column of that same table is collected, and the captions of such columns go to
    /// ThrowInterTableException with the source column's row and caption.
    /// </summary>
    private void ThrowIfColumnsInDifferentTable(string currentColumnId, IEnumerable<string> columnIdsToValidate)
    {
        if (!currentColumnId.Contains("column"))
            return;

        var table = Tables.FirstOrDefault(t => t.Columns.Any(c => c.Value.Id == currentColumnId));
        if (table is null)
            return;

        List<string> columnIdsToValidateList = new() {currentColumnId};
        columnIdsToValidateList.AddRange(columnIdsToValidate);

        var otherTableColumnIds = columnIdsToValidateList
            .Distinct()
            .Where(targetCol => !table.Columns.Select(c => c.Value.Id).Contains(targetCol))
            .ToList();

        if (!otherTableColumnIds.Any())
            return;

        var otherTableCaptions = Columns.Where(c => otherTableColumnIds.Contains(c.Id)).Select(c => c.Caption);
        var sourceColumn = table.Columns.Values.First(col => col.Id == currentColumnId);
        NestParsingException.ThrowInterTableException(
            sourceColumn.MatchingExcelRowNumber,
            sourceColumn.Caption,
            otherTableCaptions,
            CurrentCultureInfo);
    }

    /// <summary>
    /// Fills errorMessage with the message for a duplicated parameter, and then with the message
    /// for a missing required one. The second check overrides the first, so a line chart missing Y
    /// reports the X-and-Y message even if X was duplicated. A chart type other than pie, bar or
    /// line throws ArgumentOutOfRangeException.
    /// </summary>
    private bool HasChartErrors(Chart chart, ChartType chartType, out string errorMessage)
    {
        errorMessage = string.Empty;
        if (!string.IsNullOrEmpty(chart.ErroneousParameter))
        {
            switch (chart.ErroneousParameter)
            {
                case "X":
                    errorMessage = Resources.ChartDoubleXParam;
                    break;
                case "Y":
                    errorMessage = Resources.ChartDoubleYParam;
                    break;
                case "Min":
                    errorMessage = Resources.ChartDoubleMinParam;
                    break;
                case "Max":
                    errorMessage = Resources.ChartDoubleMaxParam;
                    break;
                case "TargetLine":
                    errorMessage = Resources.ChartDoubleTargetParam;
                    break;
                default:
                    errorMessage = Resources.ChartUnknownParam;
                    break;
            }
        }

        switch (chartType)
        {
            case ChartType.PieChart:
            case ChartType.BarChart:
                if (chart.X.IsNullOrEmpty())
                {
                    errorMessage = Resources.ChartNeedsAnXParam;
                }

                break;
            case ChartType.LineChart:
                if (chart.X.IsNullOrEmpty() || chart.Y.IsNullOrEmpty())
                {
                    errorMessage = Resources.ChartNeedsAnXAndYParams;
                }

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return !string.IsNullOrEmpty(errorMessage);
    }

    /// <summary>
    /// Called with the caption row already dequeued; the next row must list one editor keyword per
    /// caption. Blank cells are skipped, and autoincrement and chart editors are dropped. If any
    /// keyword is not an editor, or the counts differ, the method returns with the editor row
    /// consumed and no table added.
    /// </summary>
    public void ReadTable(Queue<RowContentWithIndex> excelLines, string[] captions)
    {
        if (excelLines.Count == 0)
        {
            return;
        }

        CurrentRow = excelLines.Dequeue();
        if (CurrentRow.Content == null)
        {
            return;
        }

        var editors = CurrentRow.Content.Select(c => c.Value)
                                    .Where(t => !t.IsNullOrEmpty())
                                    .Select(GetEditor)
                                    .ToList();

        editors.RemoveAll(e => e is Autoincrement || e is ChartEditor);

        if (editors.Any(t => t == null))
            return;

        if (editors.Count != captions.Length)
            return;

        var table = GetTable(captions, editors);

        table.CanAddDeleteRow = true;

        if (table is not null)
        {
            TemplateModel.VisualElements.Add(table);
            Tables.Add(table);
        }

        if (excelLines.Count == 0)
            return;

        // This row is either a rule row or the first preset row. A blank row ends the table at
        // once.
        CurrentRow = excelLines.Dequeue();
        if (CurrentRow.Content.All(value => string.IsNullOrWhiteSpace(value.Value)))
            return;

        // If the row yields at least one column rule, it is consumed as the rule row. Otherwise
        // the same row is read below as the first data row.
        if (GetColumnValidations(editors, CurrentRow.Content))
        {
            PostOP.Add(p => p.ValidateSticky(table));
            if (excelLines.Count == 0)
                return;

            CurrentRow = excelLines.Dequeue();
        }

        // Decided by the first data row. If it starts with the merged-row marker, the table is
        // grouped; if not, later marker rows are skipped.
        bool? isMergedTable = null;
        RowGroup? rowGroup = null;

        while (!CurrentRow.Content.All(content => string.IsNullOrWhiteSpace(content.Value)))
        {
            // A table with preset rows cannot have rows added or deleted.
            table.CanAddDeleteRow = false;

            if (!TemplateModel.Data.Tables.ContainsKey(table.Id))
            {
                TemplateModel.Data.Tables.Add(table.Id, new Models.Data.Table());
            }

            var tokens = CurrentRow.Content.Select(c => c.Value).ToList();
            Row row    = new Row {Id = Guid.NewGuid()};
            // The caption follows the marker, so "#MERGEDEXCELROW Morning" starts a group named
            // "Morning". Rows below join that group until the next marker.
            if (tokens.FirstOrDefault("").StartsWith("#MERGEDEXCELROW "))
            {
                isMergedTable ??= true;
                if (!isMergedTable.Value)
                {
                    if (excelLines.Count == 0)
                        return;
                    CurrentRow = excelLines.Dequeue();
                    continue;
                }

                rowGroup = new RowGroup
                {
                    Caption    = tokens.First().Remove(0, "#MERGEDEXCELROW ".Length)
                };
                Lexicon.Content.TryGetValue(rowGroup.Caption, out Dictionary<string, string>? translations);
                rowGroup.TranslatedCaptions = translations;

                TemplateModel.Data.Tables[table.Id].Add(rowGroup);

                if (excelLines.Count == 0)
                    return;

                CurrentRow = excelLines.Dequeue();
            }
            else
            {
                isMergedTable ??= false;
                // Cells map to columns by position; cells beyond the last column are ignored, and
                // blank cells leave the column unset.
                for (var i = 0; i < tokens.Count; ++i)
                {
                    if (i + 1 > table.Columns.Count)
                        break;

                    if (!string.IsNullOrWhiteSpace(tokens[i]))
                    {
                        var id     = table.Columns[i].Id;
                        var editor = table.Columns[i].EditorElement;
                        var value  = tokens[i];

                        // Multi-photo cells keep only image names and report the rest; a cell with
                        // no valid image is skipped. Single-media cells keep only the first name
                        // and report the extra ones. A name of the wrong media type is reported
                        // and the cell is skipped.
                        if (editor is Image image)
                        {
                            var currentRowIndex = CurrentRow.Index;
                            if (image.MediaType is MediaType.MultiPhoto or MediaType.MultiPhotoOnly)
                            {
                                var invalidFilesNames = new List<string>();

                                var mediaNames = new List<string>();
                                foreach (var media in AttachmentValueHelper.SplitValues(value))
                                {
                                    if (media.IsImage())
                                    {
                                        mediaNames.Add(media);
                                    }
                                    else
                                    {
                                        invalidFilesNames.Add(media);
                                    }
                                }

                                if (invalidFilesNames.Any())
                                {
                                    PostOP.Add(
                                        p =>
                                        {
                                            var heading = p.GetCaptionFromEditorElement(editor, null);
                                            this.TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentRowIndex, string.Format(Resources.InvalidFileNames, string.Join(", ", invalidFilesNames))));
                                        });
                                }

                                if (mediaNames.Count == 0)
                                {
                                    continue;
                                }

                                value = AttachmentValueHelper.JoinValues(mediaNames);
                            }
                            else
                            {
                                var values = AttachmentValueHelper.SplitValues(value).ToArray();
                                if (values.Length > 1)
                                {
                                    value = values.First();
                                    string? ignoredRuleMessage = value.IsImage() ? Resources.UseMultiPhotoInstead : Resources.MultiVideoNotSupported;

                                    PostOP.Add(
                                        p =>
                                        {
                                            var heading = p.GetCaptionFromEditorElement(editor, null);
                                            this.TemplateModel.IgnoredRules.Add(new IgnoredRule(heading, currentRowIndex, ignoredRuleMessage));
                                        });
                                }

                                var shouldThrowUnexpectedMediaException = false;
                                switch (image.MediaType)
                                {
                                    case MediaType.PhotoOrPhotoOnly:
                                        shouldThrowUnexpectedMediaException = !value.IsImage();
                                        break;
                                    case MediaType.VideoOnly:
                                    case MediaType.Video:
                                        shouldThrowUnexpectedMediaException = !value.IsVideo();
                                        break;
                                    default:
                                        shouldThrowUnexpectedMediaException = !value.IsImage() && !value.IsVideo();
                                        break;
                                }

                                if (shouldThrowUnexpectedMediaException)
                                {
                                    PostOP.Add(
                                        p =>
                                        {
                                            var heading = p.GetCaptionFromEditorElement(editor, null);
                                            this.TemplateModel.IgnoredRules.Add(new IgnoredRule(
                                                heading,
                                                currentRowIndex,
                                                string.Format(Resources.InvalidFileNames, value)));
                                        });
                                    continue;
                                }
                            }

                            // Default media values are also indexed by table, row and column id so
                            // they can be found per cell.
                            this.TemplateModel.DefaultImageOrVideoValuesByTarget.Add(new Obberio.Models.Target(table.Id, row.Id, id), value);
                        }

                        // The raw text is stored now and replaced by its formatted value later,
                        // once data-source rows have filled Combo choices.
                        PostOP.Add(p => row[id] = p.FormatValue(value, editor).FirstOrDefault());

                        row.Cells.Add(id, value);
                        Lexicon.Content.TryGetValue(value!, out Dictionary<string, string>? translations);
                        // Translations are kept only for read-only cells.
                        if (translations != null && editor is not null && editor.ReadOnly)
                        {
                            row.CellsTranslations.Add(id, translations);
                        }
                    }
                }

                if (rowGroup is not null)
                    rowGroup.Add(row);
                else
                    TemplateModel.Data.Tables[table.Id].Add(row);

                if (excelLines.Count == 0)
                    return;

                CurrentRow = excelLines.Dequeue();
            }
        }
    }

    /// <summary>
    /// Creates the table and one column per caption, and makes this table the current table for
    /// captions in the rules that follow.
    /// </summary>
    public VisualTable GetTable(string[] captions, List<IEditorElement> editors)
    {
        var table = new VisualTable
        {
            Id       = "Table" + NEXT_ID++,
            CanAddDeleteRow = true
        };

        CurrentTableId = table.Id;
        for (var index = 0; index < captions.Length; index++)
        {
            var caption = captions[index];
            Lexicon.Content.TryGetValue(caption, out var translations);
            // CurrentRow is the editor row here, so the caption row is one above it.
            // ColumnReference counts from 1 across the table.
            var matchingExcelRowNumber = CurrentRow.Index - 1;
            var column = new VisualColumn()
            {
                Id                    = "column" + NEXT_ID++,
                Caption               = caption,
                EditorElement         = editors[index],
                TranslatedCaptions    = translations,
                TableId               = CurrentTableId,
                MatchingExcelRowNumber = matchingExcelRowNumber,
                ColumnReference       = index + 1
            };

            Columns.Add(column);
            table.Columns.Add(column);
        }

        return table;
    }

    /// <summary>
    /// Text editors allow one AI prompt and photo editors ten. '+' separates words in a State value
    /// that is not quoted.
    /// </summary>
    private static class Constants
    {
        public const int MaxNumberOfPromptsImageEditor = 10;
        public const int MaxNumberOfPromptsTextEditor = 1;
        public const char Separator = '+';
    }
}
