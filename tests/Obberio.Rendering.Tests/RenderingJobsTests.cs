using System;
using System.Collections.Generic;
using System.Linq;
using Obberio.Models;
using Obberio.Models.Dynamic;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using Obberio.Rendering;
using Obberio.Rendering.Converters;
using Obberio.Rendering.Dynamic;
using Obberio.Rendering.ModelLinkers;
using Obberio.Rendering.TargetsOperations;
using UIUtilities.Editors.Models;
using ConditionEquals = Obberio.Models.Conditions.Equals;

namespace Obberio.Rendering.Tests;

public class RenderingJobsTests
{
    private sealed class RecordingOperator : IDynamicOperator
    {
        public List<string> Calls { get; } = new();
        public void ClearTable(string tableId, string reason = null) => Calls.Add($"clear {tableId}");
        public void SetTableFilled(string tableId) => Calls.Add($"filled {tableId}");
        public bool HasTableChanges(string tableId) => false;
        public void AddRow(string tableId, Dictionary<string, string> cells, Dictionary<string, Dictionary<string, string>> cellsTranslations = null) => Calls.Add($"row {tableId}");
        public void AddRowGroup(string tableId, string rowGroupCaption, IList<Dictionary<string, string>> rows, int depth, Dictionary<string, Dictionary<string, string>> translationsFromList, Dictionary<string, string> translatedCaptions = null) => Calls.Add($"group {tableId}");
        public void Hide(Target target) => Calls.Add($"hide {target.Id}");
        public void Unhide(Target target) => Calls.Add($"unhide {target.Id}");
        public void Validate(string targetId) => Calls.Add($"validate {targetId}");
        public void SetListIdTo(string targetId, string listId) => Calls.Add($"list {targetId} {listId}");
        public string GetListKeyIdOf(string targetId) => null;
        public void ShowConfirm(string message, Action confirmAction) => confirmAction();
        public void UpgradeFormModelVersion(string formModelVersionToSave) { }
    }

    private sealed class Form
    {
        public FormModel Model { get; } = new();
        public RecordingOperator Operator { get; } = new();
        public Dictionary<string, ILinker> Linkers { get; } = new();

        public Form Field(string id, IEditorElement editor, string value = null)
        {
            Model.VisualElements.Add(new VisualField { Id = id, Caption = id, EditorElement = editor });
            if (value != null)
                Model.Data.Fields[id] = value;
            return this;
        }

        public Form Link()
        {
            var map = new CompositeMap(new TargetsOperationsMap(), new ValidationMap(), new DynamicMap(new DynamicMapActionFactory(Operator, null)));
            foreach (var linker in new LinkerFactory().CreateAllLinkers(Model))
            {
                Linkers[linker.Id] = linker;
                map.AddField(linker);
            }
            return this;
        }

        public string this[string id] => Linkers[id].SerializedValue;

        public void Edit(string id, string value)
        {
            Linkers[id].SerializedValue = value;
            Linkers[id].OnEditingEnded(false);
        }
    }

    [Fact]
    public void ConvertersTurnTypedValuesIntoStoredStringsAndBack()
    {
        Assert.True(ConverterManager.Convert<bool>(ConverterManager.Convert(true)));
        Assert.Equal(2.5f, ConverterManager.Convert<float?>(ConverterManager.Convert<float?>(2.5f)));
        Assert.True(float.IsNaN(ConverterManager.Convert<float?>("N/A").Value));
        Assert.Null(ConverterManager.Convert<float?>("1e9"));
        Assert.Equal("text", ConverterManager.Convert<string>(ConverterManager.Convert("text")));

        var date = new DateTimeNA(new DateTimeOffset(2024, 3, 1, 10, 30, 0, TimeSpan.Zero));
        Assert.Equal(date, ConverterManager.Convert<DateTimeNA>(ConverterManager.Convert(date)));
        Assert.True(ConverterManager.Convert<DateTimeNA>("NA").IsNA);

        var span = new TimeSpanNA(TimeSpan.FromHours(5));
        Assert.Equal(span, ConverterManager.Convert<TimeSpanNA>(ConverterManager.Convert(span)));

        var combo = new ComboModel(new[] { "A", "B" });
        Assert.Equal(combo, ConverterManager.Convert<ComboModel>(ConverterManager.Convert(combo)));

        var listChoice = new ListComboModel { ListId = "cities", Key = "par", Display = "Paris" };
        Assert.Equal(listChoice, ConverterManager.Convert<ListComboModel>(ConverterManager.Convert(listChoice)));
        Assert.Equal(12.5m, ConverterManager.Convert<decimal?>(ConverterManager.Convert<decimal?>(12.5m)));
        var signature = new SignatureModel { UserLinkId = "user1" };
        Assert.Equal(signature, ConverterManager.Convert<SignatureModel>(ConverterManager.Convert(signature)));

        Assert.Throws<ConverterNotFoundException>(() => ConverterManager.Convert<int>("1"));
    }

    [Fact]
    public void LinkerFactoryCreatesATypedLinkerForEveryField()
    {
        var form = new Form()
            .Field("field1", new Numeric(), "4")
            .Field("field2", new Check(), "true")
            .Field("field3", new Text(), "hello")
            .Field("field4", new Date())
            .Link();

        Assert.Equal(4, form.Linkers.Count);
        Assert.IsType<FieldLinker<float?>>(form.Linkers["field1"]);
        Assert.IsType<FieldLinker<bool>>(form.Linkers["field2"]);
        Assert.IsType<FieldLinker<string>>(form.Linkers["field3"]);
        Assert.IsType<FieldLinker<DateTimeNA>>(form.Linkers["field4"]);
        Assert.Equal(4f, ((Linker<float?>)form.Linkers["field1"]).Value);
    }

    [Fact]
    public void BadStoredDataGivesNoValueInsteadOfAnError()
    {
        var form = new Form().Field("field1", new Numeric(), "not a number").Link();

        Assert.Null(((Linker<float?>)form.Linkers["field1"]).Value);
    }

    [Theory]
    [InlineData("( field1 + field2 * 2 )", "3", "4", "11")]
    [InlineData("( ( field1 + field2 ) * 2 )", "3", "4", "14")]
    [InlineData("( field1 - field2 / 2 )", "3", "4", "1")]
    [InlineData("( field1 ^ field2 )", "2", "3", "8")]
    [InlineData("( roundup ( field1 / field2 ) )", "3", "4", "1")]
    [InlineData("( rounddown2 ( field1 / field2 ) )", "2", "3", "0.66")]
    [InlineData("( field1 / field2 )", "3", "0", "NaN")]
    [InlineData("( field1 + field2 )", "3", "NA", "NaN")]
    [InlineData("( field1 ^ field2 / field1 ^ field2 )", "10", "30", "1")]
    [InlineData("( rounddown2 ( field1 ^ field2 ) / field1 ^ field2 )", "10", "28", "1")]
    public void ArithmeticFormulaIsEvaluatedIntoItsTarget(string formula, string a, string b, string expected)
    {
        var form = new Form()
            .Field("field1", new Numeric(), a)
            .Field("field2", new Numeric())
            .Field("field3", new Numeric { Arithmetic = formula })
            .Link();

        form.Edit("field2", b);

        Assert.Equal(expected, form["field3"]);
    }

    [Theory]
    [InlineData("( field1 +d field2 )", "10", "2024-03-11")]
    [InlineData("( field1 -M field2 )", "2", "2024-01-01")]
    [InlineData("( field1 +y field2 * 2 )", "1", "2026-03-01")]
    public void DurationIsAddedToADate(string formula, string amount, string expected)
    {
        var start = ConverterManager.Convert(new DateTimeNA(new DateTimeOffset(2024, 3, 1, 0, 0, 0, TimeSpan.Zero)));
        var form = new Form()
            .Field("field1", new Date(), start)
            .Field("field2", new Numeric())
            .Field("field3", new Date { Arithmetic = formula })
            .Link();

        form.Edit("field2", amount);

        Assert.Equal(DateTimeOffset.Parse(expected + "T00:00:00Z"), ConverterManager.Convert<DateTimeNA>(form["field3"]).Date);
    }

    [Fact]
    public void DifferenceOfTwoDatesIsADuration()
    {
        var start = ConverterManager.Convert(new DateTimeNA(new DateTimeOffset(2024, 3, 1, 0, 0, 0, TimeSpan.Zero)));
        var form = new Form()
            .Field("field1", new Date(), start)
            .Field("field2", new Date())
            .Field("field3", new TimeDifference { Arithmetic = "( field2 - field1 )" })
            .Link();

        form.Edit("field2", ConverterManager.Convert(new DateTimeNA(new DateTimeOffset(2024, 3, 11, 0, 0, 0, TimeSpan.Zero))));

        Assert.Equal(TimeSpan.FromDays(10), ConverterManager.Convert<TimeSpanNA>(form["field3"]).Span);
    }

    [Fact]
    public void StateValueMissingFromTheChoicesCountsAsEmpty()
    {
        var state = new State();
        state.Choices.Add("ok", "Good");
        var form = new Form().Field("field1", state).Field("field2", new Numeric { Arithmetic = "( count field1 )" }).Link();

        form.Edit("field1", "removed");

        Assert.Equal("0", form["field2"]);
    }

    [Theory]
    [InlineData("3", "S")]
    [InlineData("NA", "NA")]
    [InlineData(null, "U")]
    public void ValidityStateFollowsTheFieldsItWatches(string value, string expectedState)
    {
        var numeric = new Numeric();
        numeric.Requirement.Required = true;
        var validity = new Validity { Validation = "( field1 )" };
        validity.Choices.Add("S", "S");
        validity.Choices.Add("U", "U");
        validity.Choices.Add("NA", "NA");
        var form = new Form().Field("field1", numeric).Field("field2", validity).Link();

        form.Edit("field1", "7");
        form.Edit("field1", value);

        Assert.Equal(expectedState, form["field2"]);
    }

    [Fact]
    public void ValidityWatchingAStateValueMissingFromTheChoicesIsNotApplicable()
    {
        var state = new State();
        state.Choices.Add("ok", "Good");
        var validity = new Validity { Validation = "( field1 )" };
        validity.Choices.Add("S", "S");
        validity.Choices.Add("U", "U");
        validity.Choices.Add("NA", "NA");
        var form = new Form().Field("field1", state).Field("field2", validity).Link();

        form.Edit("field1", "removed");

        Assert.Equal("NA", form["field2"]);
    }

    [Fact]
    public void SetValueWhenEditingEndsAndConditionHolds()
    {
        var trigger = new Text();
        trigger.OnEditingEnded.Add(new ValueChanger { TargetId = "field2", Output = "done", Condition = new ConditionEquals { Values = new[] { "yes" } } });
        var form = new Form().Field("field1", trigger).Field("field2", new Text()).Link();

        form.Edit("field1", "no");
        Assert.Null(form["field2"]);

        form.Edit("field1", "yes");
        Assert.Equal("done", form["field2"]);
    }

    [Fact]
    public void CopyValueWhenEditingEnds()
    {
        var trigger = new Numeric();
        trigger.OnEditingEnded.Add(new ValueCopier { CopiedTargetId = "field1", CopyDestinationId = "field2" });
        var form = new Form().Field("field1", trigger).Field("field2", new Text()).Link();

        form.Edit("field1", "42");

        Assert.Equal("42", form["field2"]);
    }

    [Theory]
    [InlineData(HideFunction.Hide, "yes", "hide field2")]
    [InlineData(HideFunction.Hide, "no", null)]
    [InlineData(HideFunction.Unhide, "yes", "unhide field2")]
    [InlineData(HideFunction.UnhideWithHiddenModifier, "yes", "unhide field2")]
    [InlineData(HideFunction.UnhideWithHiddenModifier, "no", "hide field2")]
    public void HideAndUnhideFollowTheCondition(HideFunction function, string value, string expectedCall)
    {
        var trigger = new Text();
        trigger.OnEditingEnded.Add(new HiddenChanger { TargetId = "field2", HideFunction = function, Condition = new ConditionEquals { Values = new[] { "yes" } } });
        var form = new Form().Field("field1", trigger).Field("field2", new Text()).Link();

        form.Edit("field1", value);

        Assert.Equal(expectedCall, form.Operator.Calls.FirstOrDefault(c => c.StartsWith("hide") || c.StartsWith("unhide")));
    }

    [Fact]
    public void DependentFieldIsRevalidatedWhenItsConditionFieldChanges()
    {
        var dependent = new Text();
        dependent.Requirement.Required = true;
        dependent.Requirement.Conditional = new ConditionEquals { Values = new[] { "yes" }, ExecuteOn = "field1" };
        var form = new Form().Field("field1", new Text()).Field("field2", dependent).Link();

        form.Edit("field1", "yes");
        Assert.False(form.Linkers["field2"].IsValid);

        form.Edit("field1", "no");
        Assert.True(form.Linkers["field2"].IsValid);
    }

    [Theory]
    [InlineData("NA", "Not applicable")]
    [InlineData("12.5", "12.5")]
    public void DisplayTextOfANumericValue(string value, string expected)
    {
        Assert.Equal(expected, RendererDisplay.GetDisplayValueAsString(new Numeric(), value, "en", null));
    }

    [Theory]
    [InlineData("en", "Apple")]
    [InlineData("fr", "Pomme")]
    [InlineData("es", "Manzana")]
    [InlineData("pt", "Maçã")]
    public void DisplayTextOfAComboChoiceInEveryLanguage(string language, string expected)
    {
        var combo = new Combo();
        combo.Choices.Add("k1", "Apple");
        combo.ChoicesTranslations["k1"] = new Dictionary<string, string> { ["fr"] = "Pomme", ["es"] = "Manzana", ["pt"] = "Maçã" };

        Assert.Equal(expected, RendererDisplay.GetDisplayValueAsString(combo, ConverterManager.Convert(new ComboModel(new[] { "k1" })), language, null));
    }
}
