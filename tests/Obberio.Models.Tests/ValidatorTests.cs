using Obberio.Models;
using Obberio.Models.Conditions;
using Obberio.Models.Document;
using Obberio.Models.EditorElements;
using Obberio.Models.Link;
using Obberio.Models.VisualElements;
using EqualsCondition = Obberio.Models.Conditions.Equals;

namespace Obberio.Models.Tests
{
    public class ValidatorTests
    {
        private static FormModel Form(params VisualField[] fields)
        {
            var form = new FormModel();
            foreach (var field in fields)
            {
                form.VisualElements.Add(field);
            }
            return form;
        }

        private static VisualField Field(string id, IEditorElement editor = null)
            => new VisualField { Id = id, Caption = id, EditorElement = editor ?? new Text() };

        [Fact]
        public void IsValid_Form_RequiresAnswers()
        {
            var form = Form(Field("f1"), Field("f2"));
            form.Data.Fields["f1"] = "a";

            Assert.False(Validator.Instance.IsValid(form));

            form.Data.Fields["f2"] = "b";
            Assert.True(Validator.Instance.IsValid(form));
        }

        [Fact]
        public void IsValid_Field_ConditionalRequirementAndRules()
        {
            var editor = new Numeric();
            editor.Requirement.Conditional = new EqualsCondition { ExecuteOn = "kind", Values = new[] { "pump" } };
            editor.ValidationRules.Add(new Greater { Value = 0, OrEqual = false });
            editor.ValidationRules.Add(new Lesser { Value = 10, OrEqual = true });
            var form = Form(Field("kind"), Field("n", editor));
            var target = new Target("n");

            form.Data.Fields["kind"] = "valve";
            Assert.True(Validator.Instance.IsValid(form, target, editor, false));

            form.Data.Fields["kind"] = "pump";
            Assert.False(Validator.Instance.IsValid(form, target, editor, false));
            Assert.True(Validator.Instance.IsValid(form, target, editor, true));

            form.Data.Fields["n"] = "11";
            Assert.False(Validator.Instance.IsValid(form, target, editor, false));
            form.Data.Fields["n"] = "10";
            Assert.True(Validator.Instance.IsValid(form, target, editor, false));
        }

        [Fact]
        public void IsValid_SkipsHiddenLinkedChartAndNoProduction()
        {
            var hidden = Field("hidden");
            hidden.IsHidden = true;
            var form = Form(hidden, Field("linked"), Field("chart", new Chart()));
            var link = new FormLink { Id = "other" };
            link.Targets.Add(new Target("linked"));
            form.FormLinks.Add(link);

            Assert.True(Validator.Instance.IsValid(form));

            link.IsSoftDeleted = true;
            Assert.False(Validator.Instance.IsValid(form));

            form.NoProductions.Add(new NoProduction { Id = Guid.NewGuid() });
            Assert.True(Validator.Instance.IsValid(form));
        }

        [Fact]
        public void IsValid_TableCellsReadOwnRowThenFields()
        {
            var table = new VisualTable { Id = "t" };
            var rule = new Text();
            rule.ValidationRules.Add(new EqualsCondition { ValuesFrom = new[] { "expected" } });
            table.Columns.Add(new VisualColumn { Id = "c1", Caption = "c1", EditorElement = rule });
            table.Columns.Add(new VisualColumn { Id = "c2", Caption = "c2", EditorElement = new Text { Requirement = { Required = false } } });
            var form = new FormModel();
            form.VisualElements.Add(table);
            form.Data.Fields["expected"] = "ok";
            var dataTable = new Data.Table();
            var row = Data.Row.Create(new Dictionary<string, string> { ["c1"] = "ok" });
            dataTable.Add(row);
            form.Data.Tables["t"] = dataTable;

            Assert.True(Validator.Instance.IsValid(form));

            row.Cells["expected"] = "other";
            Assert.False(Validator.Instance.IsValid(form));
        }
    }
}
