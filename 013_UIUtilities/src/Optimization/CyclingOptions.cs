/*
 * Carries the layout settings a cycling manager copies when it is built; orientation starts
 * vertical, and margin and gap start at zero.
 */
namespace UIUtilities.Optimization;

public class CyclingOptions
{
	public CyclingOptions(int numberOfItemShown, int numberOfBufferItem)
	{
		NumberOfItemShown = numberOfItemShown;
		NumberOfBufferItem = numberOfBufferItem;
		Orientation = CyclingOrientation.Vertical;
	}

	public float BeginMargin { get; set; }
	public int SpaceBetweenItem { get; set; }
	public int NumberOfItemShown { get; set; }
	public int NumberOfBufferItem { get; set; }
	public CyclingOrientation Orientation { get; set; }
}
