using System.ComponentModel;

namespace ParkFramework.Utilities;

/// <summary>
/// Use it to identify a class as a facade and thus hide public methods, properties, and extensions, that obscure class documentation from the final client.
/// </summary>
public abstract class FacadeClass
{
    /// <summary>
    /// Internal constructor: only types in this assembly can derive from FacadeClass.
    /// </summary>
    internal FacadeClass() { }

    #region hide object methods
    /// <summary>
    /// These overrides only add EditorBrowsable Never to hide the members; behaviour stays that of
    /// object.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override bool Equals(object obj)
    {
        return base.Equals(obj);
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override string ToString()
    {
        return base.ToString();
    }
    /// <summary>
    /// Hides GetType with 'new', so a call through an object reference still uses object.GetType.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new System.Type GetType()
    {
        return base.GetType();
    }
    #endregion
}
