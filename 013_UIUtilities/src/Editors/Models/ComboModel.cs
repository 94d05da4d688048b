/*
 * Value types for editor contents that can be marked not applicable. ComboModel holds selected
 * keys plus optional custom text, and it enumerates as its keys, or as nothing when NA. DateTimeNA
 * wraps a date with an NA flag and explicit conversions, and ListComboModel pairs a list id with a
 * key and display text. Each type defines equality over its data and a hash that sums member
 * hashes in a long, then reduces the sum modulo int.MaxValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Peak.Tools;

namespace UIUtilities.Editors.Models
{
    public class ComboModel : IEnumerable<string>, IEquatable<ComboModel>
    {
        /// <summary>
        /// The NA model has no values and no custom input, so any two NA models are equal.
        /// </summary>
        public ComboModel(bool isNa) : this(null, null)
        {
            IsNa = isNa;
        }

        public ComboModel(string customInput) : this(null, customInput){}

        public ComboModel(IEnumerable<string> values) : this(values, null){}

        public ComboModel(IEnumerable<string> values, string customInput)
        {
            // A null list becomes empty, so enumeration, hashing and comparison never see a null
            // Values.
            Values = values ?? Enumerable.Empty<string>();
            CustomInput = customInput;
        }

        public bool IsNa { get; private set; }
        public string CustomInput { get; private set; }
        public IEnumerable<string> Values { get; private set; }

        IEnumerator<string> IEnumerable<string>.GetEnumerator()
        {
            return IsNa ? Enumerable.Empty<string>().GetEnumerator() : Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return IsNa ? Enumerable.Empty<string>().GetEnumerator() : Values.GetEnumerator();
        }

        public override bool Equals(object obj)
        {
            return obj is ComboModel model && Equals(model);
        }

        public override int GetHashCode()
        {
            // Summing item hashes makes the hash independent of key order; the sum is kept in a
            // long and reduced modulo int.MaxValue before the cast.
            var total = (long)IsNa.GetHashCode() + Values.Sum(v => (long)(v?.GetHashCode() ?? 0));
            if (CustomInput != null) total += CustomInput.GetHashCode();
            return (int)(total % int.MaxValue);
        }

        public bool Equals(ComboModel other)
        {
            // The NA flag and the custom text must match exactly before the value lists are
            // compared with ScrambledEquals.
            if (other == null || IsNa != other.IsNa || CustomInput != other.CustomInput)
                return false;
            return this.ScrambledEquals(other);
        }
    }

    public class DateTimeNA : IEquatable<DateTimeNA>
    {
        public DateTimeNA(bool isNa)
        {
            IsNA = isNa;
        }

        public DateTimeNA(DateTimeOffset date)
        {
            Date = date;
        }

        public bool IsNA { get; private set; }

        public DateTimeOffset Date { get; private set; }

        /// <summary>
        /// Casting an NA instance throws InvalidCastException, so check IsNA first; the NA
        /// constructor leaves Date at its default.
        /// </summary>
        public static explicit operator DateTimeOffset(DateTimeNA value)
        {
            if (value.IsNA)
                throw new InvalidCastException();
            return value.Date;
        }

        public static explicit operator DateTimeNA(DateTimeOffset value)
        {
            return new DateTimeNA(value);
        }

        public override bool Equals(object obj)
        {
            return obj is DateTimeNA && Equals((DateTimeNA)obj);
        }

        public override int GetHashCode()
        {
            var total = (long)IsNA.GetHashCode() + (long)Date.GetHashCode();
            return (int)(total % int.MaxValue);
        }

        public bool Equals(DateTimeNA other)
        {
            return other != null && IsNA == other.IsNA && Date.Equals(other.Date);
        }
    }

    public class ListComboModel : IEquatable<ListComboModel>
    {
        /// <summary>
        /// Json.NET writes these properties in the Order given: ListId, Key, then Display.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(Order = 1)]
        public string ListId { get; set; }

        [Newtonsoft.Json.JsonProperty(Order = 2)]
        public string Key { get; set; }

        [Newtonsoft.Json.JsonProperty(Order = 3)]
        public string Display { get; set; }

        public override bool Equals(object obj)
        {
            return obj is ListComboModel model && Equals(model);
        }

        public bool Equals(ListComboModel other)
        {
            return other != null &&
                   ListId == other.ListId &&
                   Key == other.Key &&
                   Display == other.Display;
        }

        public override int GetHashCode()
        {
            var total = 0L;
            // Null members add nothing, so a model with all three members null hashes to 0.
            if (ListId != null)
                total += ListId.GetHashCode();
            if (Key != null)
                total += Key.GetHashCode();
            if (Display != null)
                total += Display.GetHashCode();
            return (int)(total % int.MaxValue);
        }
    }
}
