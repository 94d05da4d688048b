/*
 * Runs a cycling pool in which every model has the same length, by wrapping each model with that
 * fixed length and each item in a decorator, then delegating to a CyclingManager. The fixed length
 * lets ReplaceBy lay items out directly and lets Cycle derive its window from the offset
 * arithmetically. GetItems and GetModels unwrap, while the interface lists throw.
 */
namespace UIUtilities.Optimization;

public class EqualLengthCyclingManager<TItem, TModel> : ICyclingManager<TItem, TModel> where TItem : ICyclable<TModel>, new()
{
	public EqualLengthCyclingManager(CyclingOptions options, float itemLength)
	{
		Base = new CyclingManager<LengthItem, LengthModel>(options);
		// Re-raises creation with the real item rather than its decorator.
		Base.ItemCreated += item => ItemCreated?.Execute(item.OriginalCyclable);
		ItemLength = itemLength;
	}

	public event Action<TItem>? ItemCreated;

	private ICyclingManager<LengthItem, LengthModel> Base { get; set; }
	public float BeginMargin => Base.BeginMargin;
	public int SpaceBetweenItem => Base.SpaceBetweenItem;
	public int NumberOfItemShown => Base.NumberOfItemShown;
	public int NumberOfBufferItem => Base.NumberOfBufferItem;
	public CyclingOrientation Orientation => Base.Orientation;
	public int MaximumNumberOfItems => Base.MaximumNumberOfItems;

	public float TotalLength => Base.TotalLength;

	List<TItem> ICyclingManager<TItem, TModel>.Items => throw new NotSupportedException();
	List<TModel> ICyclingManager<TItem, TModel>.Models => throw new NotSupportedException();

	public float ItemLength { get; private set; }

	public IEnumerable<TItem> GetItems()
	{
		return Base.Items.Select(i => i.OriginalCyclable);
	}
	public IEnumerable<TItem> GetVisibleItems()
	{
		return GetItems().Where(i => !i.Hidden);
	}
	public IEnumerable<TModel> GetModels()
	{
		return Base.GetModels().Select(m => m.Value);
	}

	public void AddModel(TModel model)
	{
		Base.AddModel(new LengthModel(model, ItemLength));
	}
	public void InsertModel(int index, TModel model)
	{
		Base.InsertModel(index, new LengthModel(model, ItemLength));
	}
	public void RemoveModel(int index)
	{
		Base.RemoveModel(index);
	}
	void ICyclingManager<TItem, TModel>.CreateItem(TModel model, int modelIndex)
	{
		Base.CreateItem(new LengthModel(model, ItemLength), modelIndex);
	}

	public void ReplaceAtIndex(TModel model, int index)
	{
		var newModel = new LengthModel(model, ItemLength);
		// Swaps the model in place without relayout, since lengths are equal; First throws when no
		// pooled item shows that index.
		Base.Models[index] = newModel;
		var item = Base.Items.First(i => i.Index == index);
		item.Cycle(newModel, index, true);
	}
	public void ReplaceBy(IEnumerable<TModel> models)
	{
		ReplaceBy(models, true);
	}
	public void ReplaceBy(IEnumerable<TModel> models, bool refreshVisuals)
	{
		// Rebuilds the models, then re-cycles items from BeginMargin in steps of ItemLength plus a
		// gap, creates missing items and hides surplus ones.
		Base.Models.Clear();
		foreach (var model in models)
		{
			Base.Models.Add(new LengthModel(model, ItemLength));
		}

		// E.g. a cap of 9 with 4 models lays out 4 items and hides the rest.
		var maxItemVisible = Math.Min(MaximumNumberOfItems, Base.Models.Count);
		var currentPosition = BeginMargin;
		for (int i = 0; i < maxItemVisible; i++)
		{
			if (Base.Items.Count <= i)
			{
				Base.CreateItem(Base.Models[i], i);
			}
			else
			{
				var item = Base.Items[i];
				item.Cycle(Base.Models[i], i, refreshVisuals);
				item.Hidden = false;
				item.AtPosition(currentPosition);
				currentPosition += ItemLength + SpaceBetweenItem;
			}
		}
		if (Base.Items.Count > maxItemVisible)
		{
			for (int i = maxItemVisible; i < Base.Items.Count; i++)
			{
				Base.Items[i].Hidden = true;
			}
		}
	}
	public void UpdateInitialMargin(float initialMargin, bool updatePosition)
	{
		Base.UpdateInitialMargin(initialMargin, updatePosition);
	}

	public void Cycle(System.Drawing.PointF contentOffset)
	{
		if (Base.Items.Count == 0 || Base.Items.Count >= Base.Models.Count)
			return;
		var beginItem = Base.Items[0];
		var lastItem = Base.Items[^1];

		// E.g. length 50, gap 10, 2 buffered, 5 shown and offset 600 give 600 - 120 = 480 and 600
		// + 420 - 10 = 1010.
		var beginOffset = contentOffset.GetPosition(Orientation) - (NumberOfBufferItem * (ItemLength + SpaceBetweenItem));
		var endOffset = contentOffset.GetPosition(Orientation) + ((NumberOfItemShown + NumberOfBufferItem) * (ItemLength + SpaceBetweenItem) - SpaceBetweenItem);

		// Slots farther than the pool plus one item from the offset are skipped without cycling.
		var disappearOffset = contentOffset.GetPosition(Orientation) - ((MaximumNumberOfItems + 1) * (ItemLength + SpaceBetweenItem));
		var appearOffset = contentOffset.GetPosition(Orientation) + ((MaximumNumberOfItems + 1) * (ItemLength + SpaceBetweenItem));

		// The first item ended before the window, so items are recycled from front to back.
		if (beginItem.GetEnd() < beginOffset)
		{
			var modelIndex = lastItem.Index + 1;
			var itemOffset = lastItem.GetEnd() + SpaceBetweenItem;
			while (Base.Models.Count > modelIndex && beginItem.GetEnd() < beginOffset)
			{
				// A slot still behind disappearOffset only advances the offset and model index.
				if (itemOffset < disappearOffset)
				{
					itemOffset += ItemLength + SpaceBetweenItem;
					modelIndex++;
					continue;
				}
				beginItem.Cycle(Base.Models[modelIndex], modelIndex, true);
				beginItem.AtPosition(itemOffset);
				itemOffset = beginItem.GetEnd() + SpaceBetweenItem;
				Base.Items.Remove(beginItem);
				Base.Items.Add(beginItem);
				lastItem = beginItem;
				beginItem = Base.Items[0];
				modelIndex = lastItem.Index + 1;
			}
		}
		else
		{
			// Otherwise items are recycled from back to front while the last starts past the
			// window and earlier models remain.
			var modelIndex = beginItem.Index - 1;
			var itemOffset = beginItem.Position - ItemLength - SpaceBetweenItem;
			while (lastItem.Position > endOffset && modelIndex >= 0)
			{
				if (itemOffset > appearOffset)
				{
					itemOffset -= ItemLength + SpaceBetweenItem;
					modelIndex--;
					continue;
				}

				lastItem.Cycle(Base.Models[modelIndex], modelIndex, true);
				lastItem.AtPosition(itemOffset);
				itemOffset = lastItem.Position - ItemLength - SpaceBetweenItem;
				Base.Items.Remove(lastItem);
				Base.Items.Insert(0, lastItem);
				beginItem = lastItem;
				lastItem = Base.Items[^1];
				modelIndex = beginItem.Index - 1;
			}
		}
	}

	public void Clear()
	{
		Base.Clear();
	}

	public void Dispose()
	{
		Base.Dispose();
	}

	private class LengthModel : ICyclableModel
	{
		public LengthModel(TModel value, float length)
		{
			Value = value;
			Length = length;
		}

		/// <summary>
		/// Lengths never change, so handlers are accepted and dropped.
		/// </summary>
		event Action<ICyclableModel, float> ICyclableModel.LengthChanged { add { } remove { } }

		public TModel Value { get; set; }
		public float Length { get; set; }
	}
	/// <summary>
	/// Passes only the wrapped value to the real item, dropping the fixed length.
	/// </summary>
	private class LengthItem : CyclableDecorator<LengthModel, TItem, TModel>
	{
		public override void Cycle(LengthModel model, int index, bool refreshVisuals)
		{
			OriginalCyclable!.Cycle(model.Value, index, refreshVisuals);
		}
	}
}
