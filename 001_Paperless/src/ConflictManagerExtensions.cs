/*
 * Supplies the change-date lookups and form-to-link conversion used when resolving conflicts:
 * missing dates fall back to the earliest or latest possible value, and a form model becomes a
 * link and change pair flagged as created by an importation conflict.
 */
using Obberio.Models.Link;
using System;
using System.Collections.Generic;

namespace Obberio
{
    public static class ConflictManagerExtensions
    {
        public static DateTimeOffset GetChange<T>(this IDictionary<T, DateTimeOffset> changes, T key)
        {
            if (changes.TryGetValue(key, out var result))
            {
                return result;
            }

            // A key with no recorded change gets the earliest possible date, so it compares older
            // than any real change.
            return DateTimeOffset.MinValue;
        }

        public static DateTimeOffset GetChange(this DateTimeOffset? date)
        {
            // A null date becomes the latest possible date, so it compares newer than any real
            // date.
            return date ?? DateTimeOffset.MaxValue;
        }

        public static (FormLink Link, FormLinkChange Change) ToConflictLink(this Models.FormModel form)
        {
            return (new FormLink
            {
                CreatedByImportationConflict = true,
                Id = form.Id,
                Name = form.Name
            },
            new FormLinkChange
            {
                FormLinkLastChanged = form.LastImportedDate,
                Id = form.Id
            });
        }
    }
}
