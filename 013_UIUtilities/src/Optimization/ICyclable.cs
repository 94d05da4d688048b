namespace UIUtilities.Optimization;

public enum CyclingOrientation
{
	Vertical,
	Horizontal
}

/// <summary>
/// A reusable view of a long list: it shows one model at a time and is moved along the list as it scrolls.
/// </summary>
public interface ICyclable<TModel> : IDisposable
{
	int Index { get; set; }
	float Position { get; set; }
	float Length { get; set; }
	bool Hidden { get; set; }
	void RemoveFromSuperview();
	void Cycle(TModel model, int index, bool refreshVisuals = true);
}

public interface ICyclableModel
{
	event Action<ICyclableModel, float> LengthChanged;
	float Length { get; }
}

public interface ICyclingManager<TItem, TModel> : IDisposable
{
	event Action<TItem>? ItemCreated;
	float BeginMargin { get; }
	int SpaceBetweenItem { get; }
	int NumberOfItemShown { get; }
	int NumberOfBufferItem { get; }
	CyclingOrientation Orientation { get; }
	int MaximumNumberOfItems { get; }
	float TotalLength { get; }
	List<TItem> Items { get; }
	List<TModel> Models { get; }
	IEnumerable<TItem> GetItems();
	IEnumerable<TModel> GetModels();
	void CreateItem(TModel model, int modelIndex);
	void AddModel(TModel model);
	void InsertModel(int index, TModel model);
	void RemoveModel(int index);
	void UpdateInitialMargin(float initialMargin, bool updatePosition);
	void Cycle(System.Drawing.PointF contentOffset);
	void Clear();
}
