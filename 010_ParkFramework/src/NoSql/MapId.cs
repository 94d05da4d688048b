/*
 * Registers, for each entity type, a function that derives a document id from an entity, and hands
 * out ids through it. Types with no registration get a fresh GUID on every call. Registrations are
 * keyed by the static type argument, so looking up an entity through a base type or interface does
 * not match a setup made for its concrete type.
 */
using System.Collections.Concurrent;
using Peak.Tools;
using ParkFramework.Exceptions;

namespace ParkFramework.NoSql;

public class MapId : IMapId
{
    public MapId()
    {
        Map = new Dictionary<Type, Func<object, string?>>();
        MapLock = new object();
    }

    private Dictionary<Type, Func<object, string?>> Map { get; }
    private object MapLock { get; }

    public static string EscapeId(Guid guid) => guid.Normalize();

    public void Setup<TEntity>(Func<TEntity, Guid> idGetter)
    {
        if (idGetter == null)
        {
            throw new ArgumentNullException(nameof(idGetter));
        }

        var type = typeof(TEntity);
        lock (MapLock)
        {
            // A later Setup for the same type replaces the earlier one. Guid.Empty maps to a null
            // id.
            Map[type] = o =>
            {
                var guid = idGetter((TEntity)o);
                return guid == Guid.Empty ? null : EscapeId(guid);
            };
        }
    }

    public void Setup<TEntity>(Func<TEntity, string> idGetter)
    {
        if (idGetter == null)
        {
            throw new ArgumentNullException(nameof(idGetter));
        }

        var type = typeof(TEntity);
        lock (MapLock)
        {
            Map[type] = o => idGetter((TEntity)o);
        }
    }

    public bool ContainsSetup<TEntity>()
    {
        lock (MapLock)
        {
            return Map.ContainsKey(typeof(TEntity));
        }
    }

    public string GetIdFor<TEntity>(TEntity entity)
    {
        var type = typeof(TEntity);
        // The getter is invoked while the lock is still held, not after it is released.
        lock (MapLock)
        {
            if (Map.ContainsKey(type))
            {
                return Map[type](entity!);
            }
        }
        // Falls back to a new GUID, so two calls for the same unmapped entity return different
        // ids.
        return EscapeId(Guid.NewGuid());
    }
}
