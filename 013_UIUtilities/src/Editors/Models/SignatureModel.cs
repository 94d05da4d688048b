/*
 * Describes a drawn signature: stroke lines, canvas size, color and a linked user id, written to
 * JSON in a fixed order with custom converters for the size and the lines. Equality and hashing
 * use only the color and the lines, through SignatureEqualityComparer. TimeSpanNA wraps a duration
 * with an NA flag and explicit conversions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Peak.Tools;
using Peak.Tools.Serialization;

namespace UIUtilities.Editors.Models
{
    public class SignatureModel : IEquatable<SignatureModel>
    {
        public SignatureModel()
        {
            // Color starts as a new SerializableColor rather than null.
            Color = new();
        }

        [Newtonsoft.Json.JsonProperty(Order = 1)]
        public string UserLinkId { get; set; }

        [Newtonsoft.Json.JsonProperty(Order = 2)]
        public SerializableColor Color { get; set; }

        [Newtonsoft.Json.JsonProperty(Order = 3)]
        [Newtonsoft.Json.JsonConverter(typeof(SizeFJsonConverter))]
        public SizeF Size { get; set; }

        [Newtonsoft.Json.JsonProperty(Order = 4)]
        [Newtonsoft.Json.JsonConverter(typeof(LinesJsonConverter))]
        public List<List<PointF>> Lines { get; set; }

        public override bool Equals(object obj)
        {
            return obj is SignatureModel model && Equals(model);
        }

        /// <summary>
        /// UserLinkId and Size are not compared, so signatures with the same strokes and color are
        /// equal whatever their user or size.
        /// </summary>
        public bool Equals(SignatureModel other)
        {
            if (other == null)
                return false;

            if (!Color.SafeEquals(other.Color))
                return false;

            return SignatureEqualityComparer.Instance.Equals(Lines, other.Lines);
        }

        public override int GetHashCode()
        {
            // Color may be set to null later, so it only adds to the hash when present; like
            // Equals, the hash ignores UserLinkId and Size.
            long total = SignatureEqualityComparer.Instance.GetHashCode(Lines);
            if (Color != null)
                total += Color.GetHashCode();
            return (int)(total % int.MaxValue);
        }
    }

    public class TimeSpanNA : IEquatable<TimeSpanNA>
    {
        public TimeSpanNA(bool isNa)
        {
            IsNA = isNa;
        }

        public TimeSpanNA(TimeSpan span)
        {
            Span = span;
        }

        public bool IsNA { get; private set; }

        public TimeSpan Span { get; private set; }

        public static explicit operator TimeSpan(TimeSpanNA value)
        {
            // Casting an NA value throws InvalidCastException; the NA constructor leaves Span at
            // TimeSpan.Zero.
            if (value.IsNA)
                throw new InvalidCastException();
            return value.Span;
        }

        public static explicit operator TimeSpanNA(TimeSpan value)
        {
            return new TimeSpanNA(value);
        }

        public override bool Equals(object obj)
        {
            return obj is TimeSpanNA && Equals((TimeSpanNA)obj);
        }

        public override int GetHashCode()
        {
            var total = (long)IsNA.GetHashCode() + (long)Span.GetHashCode();
            return (int)(total % int.MaxValue);
        }

        public bool Equals(TimeSpanNA other)
        {
            return other != null && IsNA == other.IsNA && Span.Equals(other.Span);
        }
    }
}
