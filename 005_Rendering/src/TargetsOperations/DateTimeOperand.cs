/*
 * Wraps either a date value or a time span as an operand, with date arithmetic that returns new
 * operands and leaves this one unchanged. Adding years, months, days, hours, minutes or seconds
 * goes through one shared helper that truncates the number to whole units. Subtracting two date
 * operands goes through a second helper that returns a span operand. Null and NA inputs are
 * carried forward: null stays null, and NA stays NA unless the NA side asked for it to be ignored.
 * Which of Value or TimeSpan is meaningful depends on the constructor used, and IsNullOrNa reads
 * whichever one is set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Obberio.Models.EditorElements;
using Obberio.Rendering.Properties;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering.TargetsOperations
{
    public class DateTimeOperand : IOperand
    {
        public DateTimeOperand(DateTimeNA dateTime)
        {
            Value = dateTime;
        }

        /// <summary>
        /// When an operand made this way is passed as the argument to Subtract, hours and minutes
        /// are zeroed on both sides, because WithTime is false.
        /// </summary>
        public DateTimeOperand(DateTimeNA dateTime, Type editorType) : this(dateTime, editorType, false)
        {
        }

        /// <summary>
        /// IgnoreNA is set after the three-argument constructor runs; it lets Subtract return a
        /// zero span instead of NA when only this operand is NA.
        /// </summary>
        public DateTimeOperand(DateTimeNA dateTime, Type editorType, bool withTime, bool ignoreNA) : this(dateTime, editorType, withTime)
        {
            IgnoreNA = ignoreNA;
        }

        public DateTimeOperand(DateTimeNA dateTime, Type editorType, bool withTime)
        {
            Value = dateTime;
            EditorType = editorType;
            WithTime = withTime;
        }

        /// <summary>
        /// Span operands leave Value null, so IsNullOrNa consults TimeSpan instead; this is the
        /// shape Subtract returns.
        /// </summary>
        public DateTimeOperand(TimeSpanNA timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public DateTimeNA Value { get; set; }
        public Type EditorType { get; set; }
        public TimeSpanNA TimeSpan { get; set; }

        public bool WithTime { get; set; }
        public bool IgnoreNA { get; set; }

        /// <summary>
        /// A set TimeSpan takes priority, so an operand holding a span reports only that span's NA
        /// state, whatever Value holds.
        /// </summary>
        public bool IsNullOrNa => TimeSpan != null ? TimeSpan.IsNA : Value == null || Value.IsNA;

        /// <summary>
        /// Add years to the DateTimeOperand
        /// </summary>
        public DateTimeOperand AddYears(FloatOperand operand)
        {
            return Add(operand, (date, value) => date.AddYears(value));
        }

        /// <summary>
        /// Add months to the DateTimeOperand
        /// </summary>
        public DateTimeOperand AddMonths(FloatOperand operand)
        {
            return Add(operand, (date, value) => date.AddMonths(value));
        }

        /// <summary>
        /// Add days to the DateTimeOperand
        /// </summary>
        public DateTimeOperand AddDays(FloatOperand operand)
        {
            return Add(operand, (date, value) => date.AddDays(value));
        }

        /// <summary>
        /// Add hours to the DateTimeOperand
        /// </summary>
        public DateTimeOperand AddHours(FloatOperand operand)
        {
            return Add(operand, (date, value) => date.AddHours(value));
        }

        /// <summary>
        /// Add minutes to the DateTimeOperand
        /// </summary>
        public DateTimeOperand AddMinutes(FloatOperand operand)
        {
            return Add(operand, (date, value) => date.AddMinutes(value));
        }

        /// <summary>
        /// Add seconds to the DateTimeOperand
        /// </summary>
        public DateTimeOperand AddSeconds(FloatOperand operand)
        {
            return Add(operand, (date, value) => date.AddSeconds(value));
        }

        /// <summary>
        /// Main action to add an offset to the DateTimeOperand
        /// </summary>
        private DateTimeOperand Add(FloatOperand f, Func<DateTimeOffset, int, DateTimeOffset> action)
        {
            // A null date or a missing number gives an operand whose date is null, which is
            // distinct from the NA result below.
            if (Value == null || !f.Value.HasValue)
            {
                return new DateTimeOperand((DateTimeNA)null);
            }

            // The float is cast to int, which truncates toward zero: adding 2.7 days adds 2, and
            // -1.5 months subtracts 1. A NaN number gives NA.
            return Value.IsNA || f.IsNullOrNa ? new DateTimeOperand(new DateTimeNA(true)) : new DateTimeOperand(new DateTimeNA(action(Value.Date, (int)f.Value.Value)));
        }

        /// <summary>
        /// Subtract two DateTimeOperands
        /// </summary>
        public DateTimeOperand Subtract(DateTimeOperand operand)
        {
            // Only the argument's WithTime decides whether hours and minutes count; this operand's
            // own WithTime is not consulted.
            return Subtract(operand, (date, value) =>
            {
                // Seconds are dropped, so 10:05:59 and 10:05:00 count as equal.
                DateTimeOffset newDate = new DateTimeOffset(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, date.Offset);
                DateTimeOffset newValue = new DateTimeOffset(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, value.Offset);

                if (!operand.WithTime)
                {
                    newDate = newDate.AddHours(-newDate.Hour).AddMinutes(-newDate.Minute);
                    newValue = newValue.AddHours(-newValue.Hour).AddMinutes(-newValue.Minute);
                }

                // Adding each value's offset shifts its instant so that its UTC reading equals its
                // local clock reading, which makes the difference one between wall-clock times:
                // 10:00+02:00 minus 09:00+00:00 gives one hour, not minus one hour.
                return newDate.Add(newDate.Offset).Subtract(newValue.Add(newValue.Offset));
            });
        }

        /// <summary>
        /// Main action to  subtract two DateTimeOperands
        /// </summary>
        private DateTimeOperand Subtract(DateTimeOperand f, Func<DateTimeOffset, DateTimeOffset, TimeSpan> action)
        {
            // Operands from different editor types give a null span. Two operands built without an
            // editor type both hold null, so they pass this check.
            if (Value == null || f.Value == null || EditorType != f.EditorType)
            {
                return new DateTimeOperand((TimeSpanNA)null);
            }

            if (Value.IsNA || f.Value.IsNA)
            {
                // A zero span is returned only when exactly one side is NA and that same side has
                // IgnoreNA set. Both sides NA, or NA on a side without the flag, gives an NA span.
                return IgnoreNA && Value.IsNA && !f.Value.IsNA || f.IgnoreNA && f.Value.IsNA && !Value.IsNA ?
                    new DateTimeOperand(new TimeSpanNA(System.TimeSpan.Zero)) :
                    new DateTimeOperand(new TimeSpanNA(true));
            }

            // For time-only editors both dates are moved to one fixed day, keeping hour, minute,
            // second and offset, so only the time of day counts; the lambda then drops the
            // seconds.
            if (EditorType == typeof(Time))
            {
                return new DateTimeOperand(new TimeSpanNA(action(
                    new DateTimeOffset(2000, 1, 1, Value.Date.Hour, Value.Date.Minute, Value.Date.Second, Value.Date.Offset),
                    new DateTimeOffset(2000, 1, 1, f.Value.Date.Hour, f.Value.Date.Minute, f.Value.Date.Second, f.Value.Date.Offset))));
            }

            return new DateTimeOperand(new TimeSpanNA(action(Value.Date, f.Value.Date)));
        }
    }
}
