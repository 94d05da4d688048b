/*
 * Query contract for views keyed by string arrays. Get and Peek have matching overload sets: all
 * rows, an exact compound key, a min/max string range with a limit and sort direction, or a
 * compound key plus a min/max range on an additional key with skip and limit paging. GetCount and
 * PeekCount pair up the same way. TResult is covariant, so a view of a derived type can be used
 * where a view of its base type is expected.
 */
using System;
using System.Collections.Generic;
using ParkFramework.Models;

namespace ParkFramework
{
    public interface ICompoundView<out TResult>
    {
        /// <summary>
        /// Handlers receive a ViewStatus value: Processing, Completed or Error.
        /// </summary>
        event Action<ViewStatus> StatusChanged;

        string Name { get; }

        string Owner { get; }

        ViewStatus Status { get; }

        string Version { get; }

        IReadOnlyCollection<TResult> Get();
        IReadOnlyCollection<TResult> Get(string[] compoundKey);
        IReadOnlyCollection<TResult> Get(string minValue, string maxValue);
        IReadOnlyCollection<TResult> Get(string minValue, string maxValue, int limit, bool ascending);
        IReadOnlyCollection<TResult> Get(string[] compoundKey, string additionalKeyMinValue, string additionalKeyMaxValue);
        IReadOnlyCollection<TResult> Get(string[] compoundKey, string additionalKeyMinValue, string additionalKeyMaxValue, int skip, int limit);

        IReadOnlyCollection<TResult> Peek();
        IReadOnlyCollection<TResult> Peek(string[] compoundKey);
        IReadOnlyCollection<TResult> Peek(string minValue, string maxValue);
        IReadOnlyCollection<TResult> Peek(string minValue, string maxValue, int limit, bool ascending);
        IReadOnlyCollection<TResult> Peek(string[] compoundKey, string additionalKeyMinValue, string additionalKeyMaxValue);
        IReadOnlyCollection<TResult> Peek(string[] compoundKey, string additionalKeyMinValue, string additionalKeyMaxValue, int skip, int limit);

        int GetCount();
        /// <summary>
        /// Takes two separate arrays: the compound key, and candidate values for the additional
        /// key.
        /// </summary>
        int GetCount(string[] compoundKey,string[] possibleAdditionalKeys);
        int PeekCount();
        int PeekCount(string[] compoundKey, string[] possibleAdditionalKeys);
    }
}
