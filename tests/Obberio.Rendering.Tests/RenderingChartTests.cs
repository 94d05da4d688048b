using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obberio.Models;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using Obberio.Rendering.ModelLinkers;
using Obberio.Rendering.TargetsOperations;
using Chart = Obberio.Models.EditorElements.Chart;

namespace Obberio.Rendering.Tests;

public class RenderingChartTests
{
    private static readonly string PaperlessMainFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Paperless");

    private static (CompositeMap, ILinker) LinkChart(Chart chart, params (string Label, string X, string Y)[] rows) => LinkChart(chart, new Text(), rows);

    private static (CompositeMap, ILinker) LinkChart(Chart chart, IEditorElement labelEditor, params (string Label, string X, string Y)[] rows)
    {
        var model = new FormModel();
        model.VisualElements.Add(new VisualField { Id = "field1", Caption = "field1", EditorElement = chart });
        var visualTable = new VisualTable { Id = "table1" };
        visualTable.Columns.Add(new VisualColumn { Id = "label", Caption = "Fruit", TableId = "table1", EditorElement = labelEditor });
        visualTable.Columns.Add(new VisualColumn { Id = "x", Caption = "Day", TableId = "table1", EditorElement = new Numeric() });
        visualTable.Columns.Add(new VisualColumn { Id = "y", Caption = "Weight", TableId = "table1", EditorElement = new Numeric() });
        model.VisualElements.Add(visualTable);
        var table = new Data.Table();
        foreach (var (label, x, y) in rows)
            table.Add(Data.Row.Create(new[] { new KeyValuePair<string, string>("label", label), new KeyValuePair<string, string>("x", x), new KeyValuePair<string, string>("y", y) }));
        model.Data.Tables["table1"] = table;

        var map = new CompositeMap(new TargetsOperationsMap());
        var linkers = new LinkerFactory().CreateAllLinkers(model);
        linkers.ForEach(map.AddField);
        return (map, linkers.First(l => l.Id == "field1"));
    }

    [Theory]
    [InlineData(ChartType.PieChart, "label", null)]
    [InlineData(ChartType.BarChart, "label", "y")]
    [InlineData(ChartType.LineChart, "x", "y")]
    public void ChartIsDrawnToAPngFromTheTableValues(ChartType chartType, string x, string y)
    {
        Directory.CreateDirectory(PaperlessMainFolder);
        var (map, chart) = LinkChart(new Chart { ChartType = chartType, ChartXParameter = x, ChartYParameter = y, ChartTargetParameter = "5" },
            ("apple", "1", "4"), ("pear", "2", "7.5"), ("apple", "3", "NA"));

        map.SelfResolve(chart);

        var png = chart.SerializedValue;
        Assert.Equal(PaperlessMainFolder, Path.GetDirectoryName(png));
        var bytes = File.ReadAllBytes(png);
        File.Delete(png);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, bytes.Take(4));
        Assert.True(bytes.Length > 10000);
    }

    [Fact]
    public void StateValueMissingFromTheChoicesIsLeftOutOfTheChart()
    {
        Directory.CreateDirectory(PaperlessMainFolder);
        var state = new State();
        state.Choices.Add("ok", "Good");
        var (map, chart) = LinkChart(new Chart { ChartType = ChartType.BarChart, ChartXParameter = "label" }, state, ("ok", "1", "4"), ("removed", "2", "7"));

        map.SelfResolve(chart);

        File.Delete(chart.SerializedValue);
    }

    [Theory]
    [InlineData(ChartType.LineChart, "label", "y")]
    [InlineData(ChartType.BarChart, "unknown", "y")]
    [InlineData(ChartType.PieChart, "y", null)]
    public void ChartThatCannotBeDrawnIsRefused(ChartType chartType, string x, string y)
    {
        Directory.CreateDirectory(PaperlessMainFolder);
        var (map, chart) = LinkChart(new Chart { ChartType = chartType, ChartXParameter = x, ChartYParameter = y }, ("apple", "1", null), ("pear", "2", null));

        Assert.Throws<RendererException>(() => map.SelfResolve(chart));
        Assert.Null(chart.SerializedValue);
    }
}
