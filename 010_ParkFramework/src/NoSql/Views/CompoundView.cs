/*
 * Base class for views whose keys are string arrays; it turns argument-checked Get, Peek and count
 * calls into key ranges for the subclass's Query and QueryCount. Get variants pass true for
 * updateView and Peek variants pass false; apart from that, paired overloads build the same
 * ranges. An exact compound key is queried as a range whose start and end are the same array. A
 * range over one more key element is built by appending the min and max values to copies of the
 * compound key. View status changes reported by the database are re-raised through StatusChanged.
 */
using Peak.Tools;
using ParkFramework.Exceptions;
using ParkFramework.Models;
using ParkFramework.Wrappers;

namespace ParkFramework.NoSql.Views;

internal abstract class CompoundView<TResult> : ICompoundView<TResult>
{
    public CompoundView(ICouchDatabase couchDB, string designDocumentName, string name, string version)
    {
        Name = name;
        DesignDocumentName = designDocumentName;
        CouchDB = couchDB;
        Version = version;
        // The lambda reads StatusChanged each time the database reports a change, so handlers
        // added after construction are still notified.
        CouchDB.ListenViewStatusChanged(name, status => StatusChanged.Execute(status));
    }

    public event Action<ViewStatus>? StatusChanged;

    public string Name { get; private set; }
    public string DesignDocumentName { get; }
    public string Owner => CouchDB.Name;
    public string Version { get; }
    protected ICouchDatabase CouchDB { get; private set; }
    /// <summary>
    /// Read from the database on every access rather than cached.
    /// </summary>
    public ViewStatus Status => CouchDB.GetViewStatus(Name);

    public IReadOnlyCollection<TResult> Get()
    {
        LogQueryingView();
        // Queries the whole view with no key bounds, limit -1 and ascending order.
        return Query(true, null, null, -1, true);
    }

    public IReadOnlyCollection<TResult> Get(string[] compoundKey)
    {
        // Logging happens before validation, so calls with rejected arguments are still logged as
        // queries.
        LogQueryingView();
        if (compoundKey == null)
        {
            throw new ArgumentNullException(nameof(compoundKey));
        }
        if (compoundKey.Length == 0)
        {
            throw new ArgumentException("This argument can't be empty", nameof(compoundKey));
        }
        // Start and end are the same array, which selects only rows whose key equals compoundKey.
        return Query(true, compoundKey, compoundKey, -1, true);
    }

    public IReadOnlyCollection<TResult> Get(string minValue, string maxValue)
        => Get(minValue, maxValue, -1, true);

    public IReadOnlyCollection<TResult> Get(string minValue, string maxValue, int limit, bool ascending)
    {
        LogQueryingView();
        if (minValue == null)
        {
            throw new ArgumentNullException(nameof(minValue));
        }
        if (maxValue == null)
        {
            throw new ArgumentNullException(nameof(maxValue));
        }
        // Each bound becomes a one-element key array.
        return Query(true, [minValue], [maxValue], limit, ascending);
    }

    /// <summary>
    /// Uses skip 0 and limit -1.
    /// </summary>
    public IReadOnlyCollection<TResult> Get(string[] compoundKey, string additionalKeyMinValue, string additionalKeyMaxValue)
        => Get(compoundKey, additionalKeyMinValue, additionalKeyMaxValue, 0, -1);

    public IReadOnlyCollection<TResult> Get(string[] compoundKey, string additionalKeyMinValue, string additionalKeyMaxValue,
        int skip, int limit)
    {
        LogQueryingView();
        if (compoundKey == null)
        {
            throw new ArgumentNullException(nameof(compoundKey));
        }

        if (additionalKeyMinValue == null)
        {
            throw new ArgumentNullException(nameof(additionalKeyMinValue));
        }

        if (additionalKeyMaxValue == null)
        {
            throw new ArgumentNullException(nameof(additionalKeyMaxValue));
        }

        if (compoundKey.Length == 0)
        {
            throw new ArgumentException("This argument can't be empty", nameof(compoundKey));
        }

        // Only skip is range-checked. Limit is passed on as given, including the -1 from the
        // shorter overload.
        if (skip < 0)
        {
            throw new ArgumentException("This argument can't be negative", nameof(skip));
        }

        // Example: compoundKey ["a","b"] with min "1" and max "9" gives start ["a","b","1"] and
        // end ["a","b","9"]. Working on copies leaves the caller's array unchanged.
        var startKeys = new List<string>(compoundKey);
        var endKeys = new List<string>(compoundKey);
        startKeys.Add(additionalKeyMinValue);
        endKeys.Add(additionalKeyMaxValue);
        // Ascending is fixed to true on this path.
        return Query(true, startKeys.ToArray(), endKeys.ToArray(), skip, limit, true);
    }

    public IReadOnlyCollection<TResult> Peek()
    {
        LogQueryingView();
        // Same as Get(), but with updateView set to false.
        return Query(false, null, null, -1, true);
    }

    public IReadOnlyCollection<TResult> Peek(string[] compoundKey)
    {
        LogQueryingView();
        if (compoundKey == null)
        {
            throw new ArgumentNullException(nameof(compoundKey));
        }
        if (compoundKey.Length == 0)
        {
            throw new ArgumentException("This argument can't be empty", nameof(compoundKey));
        }
        return Query(false, compoundKey, compoundKey, -1, true);
    }

    public IReadOnlyCollection<TResult> Peek(string minValue, string maxValue)
        => Peek(minValue, maxValue, -1, true);

    public IReadOnlyCollection<TResult> Peek(string minValue, string maxValue, int limit, bool ascending)
    {
        LogQueryingView();
        if (minValue == null)
        {
            throw new ArgumentNullException(nameof(minValue));
        }
        if (maxValue == null)
        {
            throw new ArgumentNullException(nameof(maxValue));
        }
        return Query(false, [minValue], [maxValue], limit, ascending);
    }

    public IReadOnlyCollection<TResult> Peek(string[] compoundKey, string additionalKeyMinValue, string additionalKeyMaxValue)
        => Peek(compoundKey, additionalKeyMinValue, additionalKeyMaxValue, 0, -1);

    /// <summary>
    /// Mirrors the matching Get overload above, but with updateView set to false.
    /// </summary>
    public IReadOnlyCollection<TResult> Peek(string[] compoundKey, string additionalKeyMinValue, string additionalKeyMaxValue,
        int skip, int limit)
    {
        LogQueryingView();
        if (compoundKey == null)
        {
            throw new ArgumentNullException(nameof(compoundKey));
        }

        if (additionalKeyMinValue == null)
        {
            throw new ArgumentNullException(nameof(additionalKeyMinValue));
        }

        if (additionalKeyMaxValue == null)
        {
            throw new ArgumentNullException(nameof(additionalKeyMaxValue));
        }

        if (compoundKey.Length == 0)
        {
            throw new ArgumentException("This argument can't be empty", nameof(compoundKey));
        }

        if (skip < 0)
        {
            throw new ArgumentException("This argument can't be negative", nameof(skip));
        }

        var startKeys = new List<string>(compoundKey);
        var endKeys = new List<string>(compoundKey);
        startKeys.Add(additionalKeyMinValue);
        endKeys.Add(additionalKeyMaxValue);
        return Query(false, startKeys.ToArray(), endKeys.ToArray(), skip, limit, true);
    }

    /// <summary>
    /// The count methods do no argument checks and pass their keys through unchanged, nulls
    /// included.
    /// </summary>
    public int GetCount()
    {
        return QueryCount(true, null, null);
    }

    public int GetCount(string[] compoundKey, string[] possibleAdditionalKeys)
    {
        return QueryCount(true, compoundKey, possibleAdditionalKeys);
    }

    public int PeekCount()
    {
        return QueryCount(false, null, null);
    }

    public int PeekCount(string[] compoundKey, string[] possibleAdditionalKeys)
    {
        return QueryCount(false, compoundKey, possibleAdditionalKeys);
    }

    /// <summary>
    /// Forwards every paging and ordering argument to ICouchDatabase.QueryView, together with this
    /// view's design document and name.
    /// </summary>
    protected CompoundViewRequestResponse<T> SendViewRequest<T>(bool updateView, string[]? startKeys, string[]? endKeys, int skip, int limit, bool ascending)
        => CouchDB.QueryView<T>(DesignDocumentName, Name, updateView, startKeys, endKeys, skip, limit, ascending);

    protected int SendViewCountRequest(bool updateView, string[]? compoundKey, string[]? possibleAdditionalKeys)
        => CouchDB.QueryCompoundViewCount(DesignDocumentName, Name, updateView, compoundKey, possibleAdditionalKeys);

    /// <summary>
    /// Supplies skip 0 so that the shorter calls made by Get and Peek reach the six-argument
    /// abstract Query.
    /// </summary>
    protected IReadOnlyCollection<TResult> Query(bool updateView, string[]? startKeys, string[]? endKeys, int limit, bool ascending)
        => Query(updateView, startKeys, endKeys, 0, limit, ascending);

    protected abstract void LogQueryingView();
    protected abstract IReadOnlyCollection<TResult> Query(bool updateView, string[]? startKeys, string[]? endKeys, int skip, int limit, bool ascending);
    protected abstract int QueryCount(bool updateView, string[]? compoundKey, string[]? possibleAdditionalKeys);
}
