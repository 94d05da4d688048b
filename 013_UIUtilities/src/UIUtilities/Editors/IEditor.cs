namespace UIUtilities.Editors
{
	public interface IMediaData
	{
		public string? ErrorMessage { get; set; }
	}
}
