/*
 * Chart settings given as five strings naming the X, Y, minimum, maximum and target parameters.
 */
namespace Obberio.Models.EditorElements
{
    public interface IChartEditor
    {
        string ChartXParameter { get; set; }
        string ChartYParameter { get; set; }
        string ChartMinParameter { get; set; }
        string ChartMaxParameter { get; set; }
        string ChartTargetParameter { get; set; }
    }
}
