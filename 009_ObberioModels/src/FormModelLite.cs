/*
 * A smaller snapshot of a form's list-level fields, built from a full FormModel, plus a comparer
 * that orders these snapshots by form date. FromFormModel copies the tags into a new list but
 * shares the same FormNameTranslations dictionary instance with the source model.
 */
using Obberio.Models.Planification;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Models
{
    public class FormModelLite
    {
        public FormModelLite()
        {
            Tags = new List<string>();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset FormDate { get; set; }
        public List<string> Tags { get; set; }
        public bool FormDateHasTime { get; set; }
        public bool IsArchived { get; set; }
        public DateTimeOffset? DueDate { get; set; }
        public Reminder Reminder { get; set; }
        public Dictionary<string, string> FormNameTranslations { get; set; }

        public string TemplateId { get; set; }

        public DateTimeOffset LastImportedDate { get; set; }

       public static FormModelLite FromFormModel(FormModel formModel)
            =>  new FormModelLite
                {
                    Id = formModel.Id,
                    Name = formModel.Name,
                    FormDate = formModel.FormDate,
                    Tags = formModel.Tags.ToList(),
                    FormDateHasTime = formModel.FormDateHasTime,
                    IsArchived = formModel.IsArchived,
                    DueDate = formModel.DueDate,
                    Reminder = formModel.Reminder,
                    FormNameTranslations = formModel.FormNameTranslations,
                    TemplateId = formModel.TemplateId,
                    LastImportedDate = formModel.LastImportedDate,
                };

        /// <summary>
        /// Compares only the DateTime parts, ignoring offsets, and two null due dates count as
        /// equal; when dates match, tag order matters: [a,b] against [b,a] is different. Name,
        /// archive state and reminder are not compared.
        /// </summary>
        public bool IsDifferentVisually(FormModelLite comparedFormModelLite)
        {
            if (comparedFormModelLite.FormDate.DateTime == FormDate.DateTime && comparedFormModelLite.DueDate?.DateTime == DueDate?.DateTime)
                return !comparedFormModelLite.Tags.SequenceEqual(Tags);
            else
                return true;
        }

        /// <summary>
        /// True when the form date passes IsTodayOrYesterday against either reference date, or a
        /// set due date passes IsTodayOrYesterdayOrTomorrow against either.
        /// </summary>
        public bool HasRelativeDate(DateTime oldDate, DateTime newDate)
        {
            if (FormDate.DateTime.IsTodayOrYesterday(oldDate) || FormDate.DateTime.IsTodayOrYesterday(newDate))
                return true;
            else if (DueDate.HasValue && (DueDate.Value.DateTime.IsTodayOrYesterdayOrTomorrow(oldDate) || DueDate.Value.DateTime.IsTodayOrYesterdayOrTomorrow(newDate)))
                return true;
            else
                return false;
        }

        public bool ShouldSerializeTags() => Tags != null && Tags.Count > 0;
    }

    public class FormModelLiteComparer : IComparer<FormModelLite>
    {
        public static FormModelLiteComparer FutureFirst { get; } = new FormModelLiteComparer(true);
        public static FormModelLiteComparer PastFirst { get; } = new FormModelLiteComparer(false);

        /// <summary>
        /// Stores +1 or -1 to flip the date order.
        /// </summary>
        public FormModelLiteComparer(bool futureFirst) => IsFuture = futureFirst ? 1 : -1;

        private int IsFuture { get; set; }

        public int Compare(FormModelLite x, FormModelLite y)
        {
            // Nulls sort after every non-null item in both directions.
            if (x == null && y == null) return 0;
            if (x == null) return 1;
            if (y == null) return -1;

            // y is compared to x, so with +1 later dates come first: x on 5 May and y on 3 May
            // gives a negative result, putting x first. Ties fall back to Name, then Id.
            var cmp = IsFuture * y.FormDate.DateTime.CompareTo(x.FormDate.DateTime);
            if (cmp == 0)
            {
                cmp = x.Name.CompareTo(y.Name);
                if (cmp == 0)
                {
                    cmp = x.Id.CompareTo(y.Id);
                }
            }
            return cmp;
        }
    }
}
