/*
 * Keeps a small pool of reusable items laid out along one axis over a longer list of models of
 * varying length. Items holds the pool in layout order, and each item records the model index it
 * shows and its position; Models holds every model. Inserting, removing or resizing a model
 * rewrites item indices and shifts the items after the change, while Cycle, fed the scroll offset,
 * moves items from one end of the pool to the other.
 */
namespace UIUtilities.Optimization;

public class CyclingManager<TItem, TModel> : ICyclingManager<TItem, TModel> where TItem : ICyclable<TModel>, new() where TModel : ICyclableModel
{
	public CyclingManager(CyclingOptions options)
	{
		Items = [];
		Models = [];
		BeginMargin = options.BeginMargin;
		SpaceBetweenItem = options.SpaceBetweenItem;
		NumberOfItemShown = options.NumberOfItemShown;
		NumberOfBufferItem = options.NumberOfBufferItem;
		Orientation = options.Orientation;
	}

	public event Action<TItem>? ItemCreated;

	public float BeginMargin { get; private set; }
	public int SpaceBetweenItem { get; private set; }
	public int NumberOfItemShown { get; private set; }
	public int NumberOfBufferItem { get; private set; }
	public CyclingOrientation Orientation { get; private set; }
	/// <summary>
	/// Pool cap is the shown items plus a buffer on each side, e.g. 5 shown and 2 buffered gives 9.
	/// </summary>
	public int MaximumNumberOfItems => NumberOfItemShown + NumberOfBufferItem * 2;
	public float TotalLength
	{
		get
		{
			// Each model adds its length plus one gap, and the trailing gap is taken back, so
			// three models of 100 with gap 10 and margin 20 give 330 - 10 + 20 = 340.
			var length = Models.Sum(m => m.Length + SpaceBetweenItem);
			if (Models.Count != 0)
				length -= SpaceBetweenItem;
			return length + BeginMargin;
		}
	}
	protected List<TItem> Items { get; private set; }
	protected List<TModel> Models { get; private set; }

	List<TItem> ICyclingManager<TItem, TModel>.Items => Items;
	List<TModel> ICyclingManager<TItem, TModel>.Models => Models;

	public IEnumerable<TItem> GetItems()
	{
		return Items.AsReadOnly();
	}
	public IEnumerable<TModel> GetModels()
	{
		return Models.AsReadOnly();
	}
	void ICyclingManager<TItem, TModel>.CreateItem(TModel model, int modelIndex)
	{
		CreateItem(model, modelIndex);
	}

	public virtual void AddModel(TModel model)
	{
		InsertModel(Models.Count, model);
	}
	public virtual void InsertModel(int index, TModel model)
	{
		Models.Insert(index, model);
		// Lets UpdateLength shift later items when this model resizes; RemoveModel and Clear
		// unsubscribe.
		model.LengthChanged += UpdateLength;

		var newModel = model;
		// An item already showing the landing slot, and every item after it, is re-cycled one
		// model further along, each shifted by the length differences accumulated before it.
		if (Items.FirstOrDefault(i => i.Index == index) is { } changedItem)
		{
			var size = 0f;
			var i = Items.IndexOf(changedItem);
			for (; i < Items.Count; i++)
			{
				var item = Items[i];
				var oldLength = item.Length;
				var itemIndex = item.Index;
				item.Hidden = false;
				item.Cycle(newModel, itemIndex);
				item.Position += size;
				item.Length = newModel.Length;
				if (itemIndex >= Models.Count - 1)
					break;
				var nextModel = Models[itemIndex + 1];
				size += newModel.Length - oldLength;
				newModel = nextModel;
			}
		}
		else if (Items.Count > 0 && Items[0] is { } item0 && item0.Index > index)
		{
			// The model went in before the pool, so each item now shows the next index and moves
			// down by the new length plus a gap.
			foreach (var item in Items)
			{
				item.Index++;
				item.Position += model.Length + SpaceBetweenItem;
			}
		}
		if (Models.Count > Items.Count)
			CreateItem(newModel, Models.Count - 1);
	}

	public void UpdateInitialMargin(float initialMargin, bool updatePosition)
	{
		if (updatePosition)
		{
			// Shifts every item by the margin change, e.g. from 20 to 50 moves all by 30.
			var diff = initialMargin - BeginMargin;
			foreach (var item in Items)
			{
				item.Position += diff;
			}
		}
		BeginMargin = initialMargin;
	}
	public void RemoveModel(int index)
	{
		var removedModel = Models[index];
		removedModel.LengthChanged -= UpdateLength;
		Models.RemoveAt(index);
		var itemIndex = Items.IndexOf(i => i.Index == index);
		if (itemIndex >= 0)
		{
			TItem item;
			// If models remain past the last item, items from the removed one onward are re-cycled
			// forward. Else, if earlier models exist, every item steps back one index. Otherwise
			// the last item no longer has a model and is hidden.
			if (Items.Last().Index < Models.Count)
			{
				UpdateItems(itemIndex, Items.Count, false);
			}
			else if (Items.First() is { } firstItem && firstItem.Index > 0)
			{
				Items.ForEach(i => i.Index--);
				UpdateItems(0, Items.Count, true);
			}
			else
			{
				UpdateItems(itemIndex, Models.Count, false);
				item = Items[Models.Count];
				item.Hidden = true;
			}
		}
		else if (Items.Count > 0 && Items[0] is { } item0 && item0.Index > index)
		{
			Items.ForEach(i =>
			{
				i.Index--;
				i.Position -= removedModel.Length + SpaceBetweenItem;
			});
		}
	}
	/// <summary>
	/// Re-cycles items startIndex up to maxIndex to the models their indices now name. With
	/// moveToNewModel each item moves back by its model length plus a gap; otherwise each shifts by
	/// the running growth before it, e.g. 40 becoming 60 pushes the rest by 20.
	/// </summary>
	private void UpdateItems(int startIndex, int maxIndex, bool moveToNewModel)
	{
		var size = 0f;
		var i = startIndex;
		for (; i < maxIndex; i++)
		{
			var item = Items[i];
			var model = Models[item.Index];
			var currentLength = item.Length;
			item.Cycle(model, item.Index);
			item.Hidden = false;
			if (moveToNewModel)
				item.AddPosition(-model.Length - SpaceBetweenItem).WithLength(model.Length);
			else
			{
				item.AddPosition(size).WithLength(model.Length);
				size += model.Length - currentLength;
			}
		}
	}
	/// <summary>
	/// Handles LengthChanged: the item showing the model takes the new length and the items after
	/// it move by the difference; a model before the pool moves all items, one after it moves none.
	/// </summary>
	protected void UpdateLength(ICyclableModel model, float oldLength)
	{
		var delta = model.Length - oldLength;

		var modelIndex = Models.IndexOf((TModel) model);

		if (Items[Items.Count - 1].Index < modelIndex)
			return;

		var itemIndex = 0;
		if (Items.First() is { } firstItem && firstItem.Index > modelIndex)
		{
			itemIndex = 0;
		}
		else if (Items.FirstOrDefault(i => i.Index == modelIndex) is { } modelItem)
		{
			modelItem.Length = model.Length;
			itemIndex = Items.IndexOf(modelItem) + 1;
		}

		while (itemIndex < Items.Count)
		{
			Items[itemIndex].AddPosition(delta);
			itemIndex++;
		}
	}

	protected void CreateItem(TModel model, int modelIndex)
	{
		// Refuses once the cap is reached; a new item goes after the last one plus a gap, or at
		// BeginMargin when the pool is empty.
		if (Items.Count < NumberOfItemShown + NumberOfBufferItem * 2)
		{
			var item = new TItem();
			OnItemCreated(item);
			ItemCreated?.Execute(item);
			item.Cycle(model, modelIndex);
			if (Items.Count > 0)
			{
				var lastItem = Items.Last();
				item.AtPosition(lastItem.GetEnd() + SpaceBetweenItem);
			}
			else
			{
				item.AtPosition(BeginMargin);
			}
			item.WithLength(model.Length);
			Items.Add(item);
		}
	}
	protected virtual void OnItemCreated(TItem item)
	{
	}

	public virtual void Cycle(System.Drawing.PointF contentOffset)
	{
		if (Items.Count == 0 || Items.Count == Models.Count)
			return;
		var beginItem = Items[0];
		var lastItem = Items[^1];

		// Finds the model at the offset, either from an item covering it (gap included) or by
		// walking model lengths back from the first item or forward from the last.
		var itemWithOffsetPointInside = Items.FirstOrDefault(c =>
			c.GetBegin() <= contentOffset.GetPosition(Orientation)
			&& c.GetEnd() + SpaceBetweenItem > contentOffset.GetPosition(Orientation)
		);
		int currentModelIndex;
		if (itemWithOffsetPointInside is not null)
			currentModelIndex = itemWithOffsetPointInside.Index;
		else if (contentOffset.GetPosition(Orientation) < 0)
			currentModelIndex = 0;
		else if (beginItem.GetBegin() > contentOffset.GetPosition(Orientation))
		{
			currentModelIndex = beginItem.Index;
			var begin = beginItem.GetBegin();
			while (currentModelIndex > 0 && begin > contentOffset.GetPosition(Orientation))
			{
				currentModelIndex--;
				begin -= Models[currentModelIndex].Length + SpaceBetweenItem;
			}
		}
		else if (lastItem.GetBegin() <= contentOffset.GetPosition(Orientation))
		{
			currentModelIndex = lastItem.Index;
			var begin = lastItem.GetEnd();
			do
			{
				currentModelIndex++;
				begin += Models[currentModelIndex].Length + SpaceBetweenItem;
			} while (begin <= contentOffset.GetPosition(Orientation));
		}
		else
		{
			throw new InvalidOperationException("Imposible to match index with content offset");
		}
		// E.g. model 10 with 5 shown and 2 buffered wants indices 8 to 16.
		var beginIndex = currentModelIndex - NumberOfBufferItem;
		var endIndex = currentModelIndex + (NumberOfItemShown - 1) + NumberOfBufferItem;

		// Scrolled forward: the first item is re-cycled to the model after the last and moved to
		// the end, until the pool starts at beginIndex.
		if (beginItem is not null && beginItem.Index < beginIndex)
		{
			var nextModelIndex = lastItem.Index + 1;
			while (Models.Count > nextModelIndex && beginItem.Index < beginIndex)
			{
				beginItem.Cycle(Models[nextModelIndex], nextModelIndex);
				beginItem.AtPosition(lastItem.GetEnd() + SpaceBetweenItem).WithLength(Models[nextModelIndex].Length);
				Items.Remove(beginItem);
				Items.Add(beginItem);
				lastItem = beginItem;
				beginItem = Items[0];
				nextModelIndex = lastItem.Index + 1;
			}
		}
		else if (lastItem is not null && lastItem.Index > endIndex && beginItem.Index > 0)
		{
			// Scrolled back: the last item is re-cycled to the model before the first and moved to
			// the front.
			do
			{
				var nextModelIndex = beginItem.Index - 1;
				var nextModel = Models[nextModelIndex];
				lastItem.Cycle(nextModel, nextModelIndex);
				lastItem.AtPosition(beginItem.Position - nextModel.Length - SpaceBetweenItem).WithLength(nextModel.Length);
				Items.Remove(lastItem);
				Items.Insert(0, lastItem);
				beginItem = lastItem;
				lastItem = Items[^1];
			}
			while (lastItem.Index > endIndex && beginItem.Index > 0);
		}
	}

	public void Clear()
	{
		foreach (var item in Items)
		{
			item.RemoveFromSuperview();
			item.Dispose();
		}
		Items.Clear();
		Models.ForEach(m => m.LengthChanged -= UpdateLength);
		Models.Clear();
	}
	public void Dispose()
	{
		if (Items is not null)
		{
			foreach (var item in Items)
			{
				item.RemoveFromSuperview();
				item.Dispose();
			}
			Items.Clear();
			Items = null;
		}
		if (Models is not null)
		{
			Models.ForEach(m => m.LengthChanged -= UpdateLength);
			Models.Clear();
			Models = null;
		}
	}
}
