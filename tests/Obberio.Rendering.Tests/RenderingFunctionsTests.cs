using System;
using System.Collections.Generic;
using System.Linq;
using Obberio.Models;
using Obberio.Models.Dynamic;
using Obberio.Rendering.Dynamic;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using Obberio.Rendering.Converters;
using Obberio.Rendering.ModelLinkers;
using Obberio.Rendering.TargetsOperations;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering.Tests;

public class RenderingFunctionsTests
{
    private sealed class ListProvider : IEqualizedListProvider
    {
        public Dictionary<string, EqualizedList> Lists { get; } = new();
        public EqualizedList GetList(string id) => Lists.GetValueOrDefault(id);
        public EqualizedList GetListRemote(string id) => null;
        public void ResetCache() { }
    }

    private sealed class TableOperator : IDynamicOperator
    {
        public List<string> Calls { get; } = new();
        public void ClearTable(string tableId, string reason = null) => Calls.Add($"clear {tableId}");
        public void SetTableFilled(string tableId) => Calls.Add($"filled {tableId}");
        public bool HasTableChanges(string tableId) => false;
        public void AddRow(string tableId, Dictionary<string, string> cells, Dictionary<string, Dictionary<string, string>> cellsTranslations = null) => Calls.Add($"row {tableId} {string.Join(",", cells.Select(c => c.Key + "=" + c.Value))}");
        public void AddRowGroup(string tableId, string rowGroupCaption, IList<Dictionary<string, string>> rows, int depth, Dictionary<string, Dictionary<string, string>> translationsFromList, Dictionary<string, string> translatedCaptions = null) => Calls.Add($"group {tableId}");
        public void Hide(Target target) { }
        public void Unhide(Target target) { }
        public void Validate(string targetId) { }
        public void SetListIdTo(string targetId, string listId) => Calls.Add($"list {targetId} {listId}");
        public string GetListKeyIdOf(string targetId) => "code";
        public void ShowConfirm(string message, Action confirmAction) => confirmAction();
        public void UpgradeFormModelVersion(string formModelVersionToSave) { }
    }

    private static (TableOperator, ILinker) EditTrigger(IDynamic action, string value, ListProvider provider = null, FormModel model = null, IEditorElement trigger = null)
    {
        model ??= new FormModel();
        trigger ??= new Text();
        trigger.OnEditingEnded.Add(action);
        model.VisualElements.Add(new VisualField { Id = "field1", Caption = "field1", EditorElement = trigger });
        var dynamicOperator = new TableOperator();
        var map = new CompositeMap(new TargetsOperationsMap(), new DynamicMap(new DynamicMapActionFactory(dynamicOperator, provider ?? new ListProvider())));
        var linkers = new LinkerFactory().CreateAllLinkers(model);
        linkers.ForEach(map.AddField);
        var linker = linkers.First(l => l.Id == "field1");
        linker.SerializedValue = value;
        linker.OnEditingEnded(false);
        return (dynamicOperator, linker);
    }

    [Fact]
    public void TableIsFilledFromTheEqualizedListNamedByTheValue()
    {
        var list = new EqualizedList { Id = "fruits-red" };
        list.Content.Add(new Dictionary<string, string> { ["name"] = "apple", ["other"] = "x" });
        list.Content.Add(new Dictionary<string, string> { ["name"] = "cherry" });
        var provider = new ListProvider();
        provider.Lists[list.Id] = list;
        var filler = new TableFiller { TableId = "table1", ListIdPrefix = "fruits-" };
        filler.Maps.AddMap("name", "col1");

        var (dynamicOperator, _) = EditTrigger(filler, "red", provider);

        Assert.Equal(new[] { "clear table1", "row table1 col1=apple", "row table1 col1=cherry", "filled table1" }, dynamicOperator.Calls);
    }

    [Fact]
    public void ListIdOfTheTargetFollowsTheValue()
    {
        var (dynamicOperator, _) = EditTrigger(new ListIdChanger { TargetId = "field2", ListPrefix = "cities-" }, "fr");

        Assert.Equal(new[] { "list field2 cities-fr" }, dynamicOperator.Calls);
    }

    [Fact]
    public void AiResponseOfTheTargetIsInvalidatedWhenTheSourceChanges()
    {
        var model = new FormModel();
        model.VisualElements.Add(new VisualField { Id = "field2", Caption = "field2", EditorElement = new Text() });
        var discussion = new AiDiscussion { DisplayQuestion = "Summary?" };
        model.Data.AiDiscussionsByFieldId["field2"] = new List<AiDiscussion> { discussion };

        EditTrigger(new AiResponseInvalidator { TargetId = "field2", DisplayQuestion = "Summary?", Caption = "field1" }, "changed", null, model);

        Assert.Equal(new[] { "field1" }, discussion.InvalidatedTargets);
    }

    [Fact]
    public void ValueOfTheChosenListRowIsSetIntoTheTarget()
    {
        var list = new EqualizedList { Id = "cities" };
        list.Content.Add(new Dictionary<string, string> { ["code"] = "par", ["country"] = "France" });
        list.Content.Add(new Dictionary<string, string> { ["code"] = "mad", ["country"] = "Spain" });
        var provider = new ListProvider();
        provider.Lists[list.Id] = list;
        var model = new FormModel();
        model.VisualElements.Add(new VisualField { Id = "field2", Caption = "field2", EditorElement = new Text() });
        var choice = ConverterManager.Convert(new ListComboModel { ListId = "cities", Key = "mad", Display = "Madrid" });

        EditTrigger(new ValueChangerFromList { ListTargetId = "country", FormTargetId = "field2" }, choice, provider, model, new ListCombo());

        Assert.Equal("Spain", model.Data.Fields["field2"]);
    }

    [Fact]
    public void ComboChoiceSetsTheListOfTheTargetAndClearsItsOldValue()
    {
        var model = new FormModel();
        model.VisualElements.Add(new VisualField { Id = "field2", Caption = "field2", EditorElement = new ListCombo() });
        model.Data.Fields["field2"] = ConverterManager.Convert(new ListComboModel { ListId = "paris", Key = "louvre", Display = "Louvre" });
        var choice = ConverterManager.Convert(new ListComboModel { ListId = "regions", Key = "Ile de France", Display = "Ile de France" });

        var (dynamicOperator, _) = EditTrigger(new ValueChangerFromCombo { FormTargetId = "field2" }, choice, null, model, new ListCombo());

        Assert.Equal(new[] { "list field2 ile_de_france" }, dynamicOperator.Calls);
        Assert.False(model.Data.Fields.ContainsKey("field2"));
    }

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
