using System;
using System.Collections.Generic;
using System.Linq;
using Obberio.Models;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using Obberio.Rendering.ModelLinkers;
using Obberio.Rendering.TargetsOperations;

namespace Obberio.Rendering.Tests;

public class RenderingFunctionsTests
{
    private static List<ILinker> LinkTable(FormModel model, params string[] cells)
    {
        var visualTable = new VisualTable { Id = "table1" };
        visualTable.Columns.Add(new VisualColumn { Id = "col1", Caption = "col1", TableId = "table1", EditorElement = new Numeric() });
        model.VisualElements.Add(visualTable);
        var table = new Data.Table();
        foreach (var cell in cells)
            table.Add(Data.Row.Create(new[] { new KeyValuePair<string, string>("col1", cell) }));
        model.Data.Tables["table1"] = table;

        var map = new CompositeMap(new TargetsOperationsMap());
        var linkers = new LinkerFactory().CreateAllLinkers(model);
        linkers.ForEach(map.AddField);
        return linkers;
    }

    [Theory]
    [InlineData("sum", "somme", "suma", "soma", "20")]
    [InlineData("avg", "moy", "media", "media", "5")]
    [InlineData("count", "compte", "cuenta", "counta", "4")]
    [InlineData("min", "min", "min", "min", "2")]
    [InlineData("max", "max", "max", "max", "10")]
    [InlineData("med", "med", "med", "med", "4")]
    [InlineData("range", "gamme", "rango", "faixa", "8")]
    [InlineData("sd", "et", "de", "dp", "3")]
    [InlineData("mode", "mode", "moda", "moda", "4")]
    public void AggregateFunctionOverAColumnInEveryLanguage(string en, string fr, string es, string pt, string expected)
    {
        foreach (var keyword in new[] { en, fr, es, pt })
        {
            var model = new FormModel();
            IEditorElement target = en == "mode" ? new Result { Arithmetic = $"( {keyword} col1 )" } : new Numeric { Arithmetic = $"( {keyword} col1 )" };
            model.VisualElements.Add(new VisualField { Id = "field1", Caption = "field1", EditorElement = target });
            var linkers = LinkTable(model, "2", "4", "4", "9");
            var last = linkers.Last();
            last.SerializedValue = "10";
            last.OnEditingEnded(false);

            Assert.Equal((keyword, expected), (keyword, linkers.First(l => l.Id == "field1").SerializedValue));
        }
    }
}
