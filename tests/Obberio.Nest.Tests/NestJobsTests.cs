using System.Globalization;
using System.IO.Compression;
using Obberio.Models;
using Obberio.Models.Dynamic;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using Obberio.Rendering;
using Obberio.Rendering.ModelLinkers;
using Obberio.Rendering.TargetsOperations;
using ChartEditor = Obberio.Models.EditorElements.Chart;
using ResultEditor = Obberio.Models.EditorElements.Result;

namespace Obberio.Nest.Tests;

public class NestJobsTests
{
    static NestJobsTests()
    {
        Paths.Nest = Path.Combine(Path.GetTempPath(), "obberio-nest-tests-" + Guid.NewGuid().ToString("N"));
    }

    private static Queue<RowContentWithIndex> Rows(params string[][] rows)
    {
        return new Queue<RowContentWithIndex>(rows.Select((row, index) => new RowContentWithIndex
        {
            Index = index + 1,
            Content = row.Select(value => new RowContentWithIndex.CellContent { Value = value }).ToList()
        }));
    }

    private static TemplateModel Compile(params string[][] fieldRows)
    {
        var rows = new[] { new[] { "Inspection" }, new[] { "[audit]" }, new[] { "" } }.Concat(fieldRows).ToArray();
        return new Parser(Rows(rows)).GetTemplate(CultureInfo.InvariantCulture);
    }

    private static VisualField Field(TemplateModel template, string caption)
    {
        return template.VisualElements.Values.OfType<VisualField>().Single(f => f.Caption == caption);
    }

    [Fact]
    public void UploadedTemplateIsSavedAndReadIntoRowsLexiconAndComments()
    {
        var bytes = new Workbook()
            .Text("A1", "Inspection")
            .Text("A3", "Section one").Merge("A3:C3")
            .Text("A4", "Weight").Text("B4", "num").Number("D4", 12)
            .Text("A5", "Total").Text("B5", "num").Formula("C5", "_(_A4_+_D4_)")
            .Comment("C5", "How heavy is it?")
            .LexiconRow("default", "fr")
            .LexiconRow("Weight", "Poids")
            .ToBytes();

        var path = NestHelper.SaveFile("db1", bytes);
        Assert.StartsWith(Paths.Nest, path);
        Assert.Equal(bytes, File.ReadAllBytes(path));

        var reader = new ExcelReader(path, CultureInfo.InvariantCulture);
        var extracted = reader.ExtractExcelLines();
        var rows = extracted.Lines.ToList();

        Assert.Equal("Inspection", rows[0].Content[0].Value);
        Assert.Equal("#MERGEDEXCELROW Section one", rows[2].Content[0].Value);
        Assert.Equal(" ( Weight + 12 )", rows[4].Content[2].Formula);
        Assert.Contains(" ( Weight + 12 )", extracted.TSV);
        Assert.Equal("Poids", reader.Lexicon.Content["Weight"]["fr"]);
        Assert.Equal(new[] { "default", "fr" }, reader.Lexicon.SupportedLanguages);
        Assert.Equal("How heavy is it?", Assert.Single(reader.Comments, c => c.Cell == "C5").Text);
        Assert.False(Directory.Exists(Path.GetDirectoryName(path)));
    }

    [Fact]
    public void CellsAfterAGapInTheColumnsAreRead()
    {
        var bytes = new Workbook()
            .Text("A1", "Inspection")
            .Text("A2", "Weight").Text("C2", "optional")
            .ToBytes();

        var path = NestHelper.SaveFile("db1", bytes);
        var rows = new ExcelReader(path, CultureInfo.InvariantCulture).ExtractExcelLines().Lines.ToList();

        Assert.Equal("optional", rows[1].Content[2].Value);
    }

    [Fact]
    public void TemplateCompilesIntoFieldsEditorsAndFormulasWithIds()
    {
        var template = Compile(
            new[] { "Weight", "num" },
            new[] { "Tare", "numérique" },
            new[] { "Total", "num", "readonly ( Weight * 2 + Tare ) [tag1]" },
            new[] { "Comment", "text", "optional" },
            new[] { "Signed by", "signature" });

        var weight = Field(template, "Weight");
        var tare = Field(template, "Tare");
        var total = Assert.IsType<Numeric>(Field(template, "Total").EditorElement);
        Assert.IsType<Numeric>(weight.EditorElement);
        Assert.IsType<Text>(Field(template, "Comment").EditorElement);
        Assert.Equal(SignatureType.CurrentUser, Assert.IsType<Signature>(Field(template, "Signed by").EditorElement).Type);
        Assert.True(total.ReadOnly);
        Assert.Equal($"( {weight.Id} * 2 + {tare.Id} )", string.Join(" ", total.Arithmetic.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
        Assert.Contains("audit", template.Tags);
    }

    [Fact]
    public void SetCopyAndHideRulesBecomeDynamicActionsOnTheirTrigger()
    {
        var template = Compile(
            new[] { "Status", "text" },
            new[] { "Source", "text" },
            new[] { "Result", "text", "set done when Status is closed" },
            new[] { "Copy", "text", "copy Source when Status is closed hide when Status is open" });

        var status = Field(template, "Status").EditorElement;
        var changer = Assert.Single(status.OnEditingEnded.Values.OfType<ValueChanger>());
        Assert.Equal(Field(template, "Result").Id, changer.TargetId);
        Assert.Equal("done", changer.Output);

        var copier = Assert.Single(status.OnEditingEnded.Values.OfType<ValueCopier>());
        Assert.Equal(Field(template, "Source").Id, copier.CopiedTargetId);
        Assert.Equal(Field(template, "Copy").Id, copier.CopyDestinationId);

        var hider = Assert.Single(status.OnEditingEnded.Values.OfType<HiddenChanger>());
        Assert.Equal(HideFunction.Hide, hider.HideFunction);
    }

    [Fact]
    public void CopyFromAnUnknownCaptionIsReportedAsAnIgnoredRule()
    {
        var template = Compile(
            new[] { "Status", "text" },
            new[] { "Copy", "text", "copy Nowhere when Status is closed" });

        Assert.Contains(template.IgnoredRules, r => r.Caption == "Copy");
    }

    [Fact]
    public void ComboNamingAMissingListIsReportedWithItsLine()
    {
        var error = Assert.Throws<NestParsingException>(() => Compile(new[] { "Weight", "num" }, new[] { "Colour", "combo" }));

        Assert.StartsWith("Error on line 5: ", error.ExceptionDetailsMessage);
        Assert.Contains("'Colour'", error.ExceptionDetailsMessage);
    }

    [Theory]
    [InlineData("piechart", ChartType.PieChart)]
    [InlineData("linechart", ChartType.LineChart)]
    [InlineData("barchart", ChartType.BarChart)]
    public void ChartRulesCompileForEveryChartType(string keyword, ChartType chartType)
    {
        var template = Compile(
            new[] { "Item", "text" },
            new[] { "Amount", "num" },
            new[] { "Chart", keyword, "( x: Item y: Amount )" });

        Assert.Equal(chartType, Assert.IsType<ChartEditor>(Field(template, "Chart").EditorElement).ChartType);
    }

    [Theory]
    [InlineData("num", typeof(Numeric))]
    [InlineData("numérique", typeof(Numeric))]
    [InlineData("date", typeof(Date))]
    [InlineData("validate", typeof(Validity))]
    [InlineData("valider", typeof(Validity))]
    [InlineData("multiphoto", typeof(Image))]
    [InlineData("result", typeof(ResultEditor))]
    public void KeywordCatalogueGivesEditors(string keyword, Type editorType)
    {
        Assert.IsType(editorType, new Library()[keyword]());
    }

    [Fact]
    public void CompiledFormulaIsEvaluatedWhenTheFormIsFilled()
    {
        var template = Compile(
            new[] { "Weight", "num" },
            new[] { "Tare", "num" },
            new[] { "Total", "num", "( Weight * 2 + Tare )" });
        var form = template.CreateForm();

        var map = new CompositeMap(new TargetsOperationsMap());
        var linkers = new LinkerFactory().CreateAllLinkers(form);
        linkers.ForEach(map.AddField);
        var byCaption = linkers.ToDictionary(l => form.VisualElements.Values.OfType<VisualField>().Single(f => f.Id == l.Id).Caption);

        byCaption["Weight"].SerializedValue = "10";
        byCaption["Weight"].OnEditingEnded();
        byCaption["Tare"].SerializedValue = "3";
        byCaption["Tare"].OnEditingEnded();

        Assert.Equal("23", byCaption["Total"].SerializedValue);
    }
}
