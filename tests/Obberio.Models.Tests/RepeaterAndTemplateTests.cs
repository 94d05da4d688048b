using Obberio.Models.Planification;
using Obberio.Models.VisualElements;

namespace Obberio.Models.Tests
{
    public class RepeaterAndTemplateTests
    {
        private static TemplateModel Template()
        {
            var template = new TemplateModel { TemplateId = "tpl", Name = "Inspection" };
            template.VisualElements.Add(new VisualField { Id = "f1", Caption = "Notes", EditorElement = new EditorElements.Text() });
            template.Data.Fields["f1"] = "default";
            template.Tags.Add("site");
            return template;
        }

        [Fact]
        public void CreateForm_DeepCopiesTemplateWithNewIdentity()
        {
            var template = Template();

            var form = template.CreateFormWithActionDetail(new User { LinkId = "u1", FullName = "Ann Lee" }, "dev", "Tablet", true);

            Assert.NotNull(form.Id);
            Assert.Equal("tpl", form.TemplateId);
            Assert.Equal("default", form.Data.Fields["f1"]);
            Assert.IsType<VisualField>(form.VisualElements.Values.Single());
            var action = Assert.Single(form.ActionDetails);
            Assert.Equal("u1", action.UserLinkId);

            form.Data.Fields["f1"] = "changed";
            Assert.Equal("default", template.Data.Fields["f1"]);
            Assert.NotEqual(form.Id, template.CreateForm().Id);
        }

        [Fact]
        public void CreateStandalone_CopiesFormUnderNewId()
        {
            var form = Template().CreateForm();

            var standalone = form.CreateStandalone();

            Assert.NotEqual(form.Id, standalone.Id);
            Assert.Equal(form.Data.Fields["f1"], standalone.Data.Fields["f1"]);
            standalone.Tags.Add("copy");
            Assert.DoesNotContain("copy", form.Tags);
        }

        [Fact]
        public void GenerateNextForm_SkipsMissedOccurrencesAndRenumbers()
        {
            var due = DateTimeOffset.UtcNow.AddDays(-15).AddHours(1);
            var form = Template().CreateForm();
            form.Id = "1-abc";
            form.Repeat = new Weekly();
            form.DueDate = due;
            form.Reminder = new Reminder(1, TimeUnit.Day);
            form.Tags.Add("extra");

            var next = Repeater.GenerateNextForm(Template(), form, TimeZoneInfo.Utc, out var skipped, out var skippedDates);

            Assert.Equal(2, skipped);
            Assert.Equal(new[] { due.AddDays(7), due.AddDays(14) }, skippedDates);
            Assert.Equal("4-abc", next.Id);
            Assert.Equal(due.AddDays(21), next.DueDate);
            Assert.Contains("extra", next.Tags);
            Assert.IsType<Weekly>(next.Repeat);
            Assert.Equal(TimeUnit.Day, next.Reminder.Unit);
        }

        [Fact]
        public void GenerateNextForm_ScheduleFormsNeedTheirSchedule()
        {
            var start = DateTimeOffset.UtcNow.AddDays(-1).AddHours(-1);
            var schedule = new TaskSchedule { Id = "sched", Enabled = true, Repeat = new Daily(), StartDate = start, DueDateType = DueDateType.EndOfDay };
            var form = Template().CreateForm();
            form.Id = "1-1-sched";
            form.Repeat = new Daily();
            form.StartDueDate = start;
            form.DueDate = start.AddHours(4);

            Assert.Throws<InvalidOperationException>(() => Repeater.GenerateNextForm(Template(), form, TimeZoneInfo.Utc));
            Assert.Null(Repeater.GenerateNextForm(Template(), Template().CreateForm(), TimeZoneInfo.Utc));

            var next = Repeater.GenerateNextForm(Template(), form, TimeZoneInfo.Utc, id => id == "sched" ? schedule : null);

            Assert.Equal("3-1-sched", next.Id);
            Assert.Equal(start.AddDays(2), next.StartDueDate);
            Assert.Equal(new DateTimeOffset(start.AddDays(2).Date.AddDays(1), TimeSpan.Zero), next.DueDate);
        }
    }
}
