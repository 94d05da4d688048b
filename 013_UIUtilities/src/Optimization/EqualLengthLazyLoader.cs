namespace UIUtilities.Optimization;

public class EqualLengthLazyLoader<TModel>
{
	public EqualLengthLazyLoader(int itemCountToLoadFirst, float itemLength)
	{
		Models = [];
		LoadedModels = [];
		ItemLength = itemLength;
		ItemCountToLoadFirst = itemCountToLoadFirst;
	}

	public event Action<TModel>? Loaded;

	public float ItemLength { get; private set; }
	public CyclingOrientation Orientation { get; set; }
	public int ModelsCount => Models.Count;

	private List<TModel> Models { get; }
	private List<TModel> LoadedModels { get; }
	public int ItemCountToLoadFirst { get; set; }

	public void AddModel(TModel model)
	{
		AddModel(model, forceLoad: false);
	}
	public void AddModel(TModel model, bool forceLoad)
	{
		Models.Add(model);
		if (forceLoad || Models.Count <= ItemCountToLoadFirst)
			LoadModel(model);
	}

	public void ReplaceBy(IEnumerable<TModel> models)
	{
		Models.Clear();

		foreach (var model in models)
			Models.Add(model);

		LoadedModels.Clear();

		var count = Math.Min(ItemCountToLoadFirst, Models.Count);
		for (int i = 0; i < count; i++)
		{
			LoadModelByIndex(i);
		}
	}

	public void RemoveLastModel(bool modelIsLoaded)
	{
		var lastModel = Models.Last();
		Models.Remove(lastModel);
		if (modelIsLoaded)
			LoadedModels.RemoveAt(LoadedModels.Count - 1);
	}

#if WINDOWS
	public void Scrolled(System.Windows.Point contentOffset, System.Windows.Controls.ScrollViewer scrollViewer)
	{
		while (Models.Count > LoadedModels.Count && contentOffset.GetPosition(Orientation) * -1 + LoadedModels.Count * ItemLength <= (Orientation == CyclingOrientation.Vertical ? scrollViewer.ActualHeight : scrollViewer.ActualWidth))
			LoadModelByIndex(LoadedModels.Count);
	}
#endif

	public void EmulateScrollForTests()
	{
		while (Models.Count > LoadedModels.Count)
			LoadModelByIndex(LoadedModels.Count);
	}

	public int LoadAllModelUntilItem(TModel item)
	{
		int index = Models.IndexOf(item);
		while (index >= LoadedModels.Count)
			LoadModelByIndex(LoadedModels.Count);

		return index;
	}

	private void LoadModelByIndex(int index)
	{
		var model = Models[index];
		LoadModel(model);
	}
	private void LoadModel(TModel loadedModel)
	{
		LoadedModels.Add(loadedModel);
		Loaded?.Execute(loadedModel);
	}
	public void Clear()
	{
		Models.Clear();
		LoadedModels.Clear();
	}
}
