/*
 * Wraps an existing cyclable item so it can be driven with a different model type. Index,
 * position, length, hidden state, removal and disposal all pass straight through to the wrapped
 * item, while a subclass decides in Cycle how the decorator's model becomes a call on the wrapped
 * one.
 */
namespace UIUtilities.Optimization;

public abstract class CyclableDecorator<TDecoratorModel, TOriginalItem, TOriginalModel> : ICyclable<TDecoratorModel> where TOriginalItem : ICyclable<TOriginalModel>, new()
{
	/// <summary>
	/// Builds the wrapped item through its parameterless constructor, which the new() constraint
	/// guarantees.
	/// </summary>
	protected CyclableDecorator() : this(new TOriginalItem())
	{
	}
	protected CyclableDecorator(TOriginalItem originalCyclable)
	{
		OriginalCyclable = originalCyclable;
	}

	public TOriginalItem OriginalCyclable { get; private set; }
	public TDecoratorModel CurrentModel { get; protected set; }
	public virtual int Index { get => OriginalCyclable.Index; set => OriginalCyclable.Index = value; }
	public virtual float Position { get => OriginalCyclable.Position; set => OriginalCyclable.Position = value; }
	public virtual float Length { get => OriginalCyclable.Length; set => OriginalCyclable.Length = value; }
	public virtual bool Hidden { get => OriginalCyclable.Hidden; set => OriginalCyclable.Hidden = value; }

	public virtual void RemoveFromSuperview()
	{
		OriginalCyclable.RemoveFromSuperview();
	}
	public abstract void Cycle(TDecoratorModel model, int index, bool refreshVisuals);
	public virtual void Dispose()
	{
		OriginalCyclable.Dispose();
	}
}
