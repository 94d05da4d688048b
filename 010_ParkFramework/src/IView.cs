/*
 * Query contract for single-key views. Get and Peek each take no key, one key, a set of keys, or a
 * ViewOptions, and GetCount and PeekCount return totals. TResult is covariant, and StatusChanged
 * reports ViewStatus changes.
 */
using ParkFramework.Models;
using System;
using System.Collections.Generic;

namespace ParkFramework
{
    public interface IView<out TResult>
    {
        event Action<ViewStatus> StatusChanged;

        string Name { get; }
        string Owner { get; }
        ViewStatus Status { get; }
        string Version { get; }
        
        IReadOnlyCollection<TResult> Get();
        IReadOnlyCollection<TResult> Get(string key);
        IReadOnlyCollection<TResult> Get(IEnumerable<string> keys);
        IReadOnlyCollection<TResult> Get(ViewOptions options);

        IReadOnlyCollection<TResult> Peek();
        IReadOnlyCollection<TResult> Peek(string key);
        IReadOnlyCollection<TResult> Peek(IEnumerable<string> keys);
        IReadOnlyCollection<TResult> Peek(ViewOptions options);

        int GetCount();
        int PeekCount();
    }
}
