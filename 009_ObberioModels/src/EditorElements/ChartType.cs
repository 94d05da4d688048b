/*
 * Chart kinds, numbered from 0, so PieChart is the default value.
 */
namespace Obberio.Models.EditorElements
{
    public enum ChartType
    {
        PieChart,
        BarChart,
        LineChart
    }
}
