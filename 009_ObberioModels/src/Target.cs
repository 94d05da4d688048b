using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class Target
    {
        private static class Constants
        {
            public const char EscapeChar = '#';
            public const char SplitChar = ';';
        }

        public Target() { }
        public Target(string tableId, Guid rowId) : this(tableId, rowId, null) { }
        public Target(string id) : this() => Id = id;
        public Target(string tableId, Guid rowId, string columnId) : this(columnId)
        {
            TableId = tableId;
            RowId = rowId;
        }

        [JsonProperty(Order = 1)]
        public string Id { get; set; }

        [JsonProperty(Order = 2)]
        public string TableId { get; set; }

        [JsonProperty(Order = 3)]
        public Guid RowId { get; set; }

        [JsonIgnore]
        public bool IsField => !IsInTable && Id != null;

        [JsonIgnore]
        public bool IsRow => IsInTable && Id == null;

        [JsonIgnore]
        public bool IsCell => IsInTable && Id != null;

        [JsonIgnore]
        public bool IsTable => Id == null && RowId == Guid.Empty && TableId != null;

        [JsonIgnore]
        public bool IsInTable => RowId != Guid.Empty && TableId != null;

        /// <summary>
        /// Converts <see cref="Target"/> to a <see cref="string"/> value.
        /// </summary>
        /// <param name="target"><see cref="Target"/></param>
        /// <returns><see cref="string"/></returns>
        public static string Convert(Target target)
        {
            if (target.IsTable)
            {
                return Escape(target.TableId);
            }
            else if (target.IsRow)
            {
                return $"{Escape(target.TableId)}{Constants.SplitChar}{target.RowId}";
            }
            else if (target.IsInTable)
            {
                return $"{Escape(target.TableId)}{Constants.SplitChar}{target.RowId}{Constants.SplitChar}{Escape(target.Id)}";
            }

            return Escape(target.Id);
        }

        /// <summary>
        /// Converts <see cref="string"/> to a <see cref="Target"/> value.
        /// </summary>
        /// <param name="value">String value to convert to <see cref="Target"/></param>
        /// <returns><see cref="Target"/></returns>
        public static Target Convert(string value)
        {
            var values = new List<string>();
            int lastSplit = 0;
            for (int i = 0; i < value.Length; ++i)
            {
                if (value[i] == Constants.EscapeChar)
                {
                    i++; // skip one char
                }
                else if (value[i] == Constants.SplitChar)
                {
                    values.Add(value.Substring(lastSplit, i - lastSplit));
                    lastSplit = i + 1;
                }
            }
            values.Add(value.Substring(lastSplit, value.Length - lastSplit));

            if (values.Count == 1)
            {
                return new Target(Unescape(values[0]));
            }
            else if (values.Count == 2)
            {
                return new Target(Unescape(values[0]), new Guid(values[1]));
            }
            else if (values.Count == 3)
            {
                return new Target(Unescape(values[0]), new Guid(values[1]), Unescape(values[2]));
            }

            // we don't want to crash the app, so we just ignore the faulty values
            return null;
        }

        /// <summary>
        /// Checks if the current <see cref="Target"/> matches the provided id.
        /// </summary>
        /// <param name="id">Id to check for a match.</param>
        /// <returns>True if there's a match, false otherwise.</returns>
        public bool Is(string id)
        {
            if (IsTable)
            {
                return TableId == id;
            }
            return !IsInTable && Id == id;
        }

        /// <summary>
        /// Checks if the current <see cref="Target"/> matches the provided parameters.
        /// </summary>
        /// <param name="id">Id to check for a match.</param>
        /// <param name="rowId">Row id to check for a match.</param>
        /// <param name="tableId">Table id to check for a match.</param>
        /// <returns>True if there's a match, false otherwise.</returns>
        public bool Is(string id, Guid rowId, string tableId)
        {
            return IsInTable && Id == id && RowId == rowId && TableId == tableId;
        }

        /// <summary>
        /// Checks if the current <see cref="Target"/> matches the provided <see cref="Target"/>.
        /// </summary>
        /// <param name="target">Target to check for a match.</param>
        /// <returns>True if there's a match, false otherwise.</returns>
        public bool Is(Target target)
        {
            if (IsInTable)
                return Is(target.Id, target.RowId, target.TableId);

            return IsTable ? target.IsTable && Is(target.TableId) : !target.IsInTable && Is(target.Id);
        }

        /// <summary>
        /// Checks if the current <see cref="Target"/> is a row, and if it contains the target cell.
        /// </summary>
        /// <param name="targetCell">Target cell.</param>
        /// <returns>True if the Target is a row and containts the target cell, false otherwise.</returns>
        /// <exception cref="InvalidOperationException">If the caller is not a row.</exception>
        public bool ContainsCell(Target targetCell)
        {
            if (!IsRow)
            {
                throw new InvalidOperationException("The current target is not a row");
            }

            return TableId == targetCell.TableId && RowId == targetCell.RowId && targetCell.Id != null;
        }

        public Target RowToCell(string cellId)
        {
            if (!IsRow)
            {
                throw new InvalidOperationException("The current target is not a row");
            }

            return new Target(TableId, RowId, cellId);
        }

        /// <summary>
        /// Escape based on escape character, for characters that should be escaped: escape char (#) and split char (;).
        /// </summary>
        /// <param name="value">String to escape.</param>
        /// <returns>Escaped string based on escape characters.</returns>
        private static string Escape(string value)
        {
            return value
                .Replace($"{Constants.EscapeChar}", $"{Constants.EscapeChar}{Constants.EscapeChar}") // escape escape char
                .Replace($"{Constants.SplitChar}", $"{Constants.EscapeChar}{Constants.SplitChar}"); // escape split char
        }

        /// <summary>
        /// Replace escaped values with initial characters, for characters that should be escaped.
        /// </summary>
        /// <param name="value">String to unescape.</param>
        /// <returns>Unescaped string.</returns>
        private static string Unescape(string value)
        {
            return value
                .Replace($"{Constants.EscapeChar}{Constants.SplitChar}", $"{Constants.SplitChar}") // unescape split char
                .Replace($"{Constants.EscapeChar}{Constants.EscapeChar}", $"{Constants.EscapeChar}"); // unescape escape char
        }
    }
}
