/*
 * Renders a chart image for a source linker from the values of the linkers bound to its X, Y,
 * minimum, maximum and target parameters, and stores the image path as that linker's value. Setup
 * sorts incoming linkers into one set per parameter, and RemoveLinker takes them out again.
 * SelfResolve first converts each set into rows of nullable strings, then builds either a pie
 * chart or a cartesian bar or line chart from those rows. Minimum, maximum and target values are
 * drawn over the data as reference lines. The finished image is written as a PNG file before the
 * source is refreshed. Axis captions computed during data resolution are read later by the chart
 * builders, so the two steps must run in that order.
 */
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Obberio.Models;
using Obberio.Models.Document;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using Obberio.Rendering.Converters;
using Obberio.Rendering.ModelLinkers;
using Obberio.Rendering.Properties;
using Peak.Tools;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LiveChartsCore.SkiaSharpView.SKCharts;
using UIUtilities;
using UIUtilities.Editors.Models;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using Chart = Obberio.Models.EditorElements.Chart;

namespace Obberio.Rendering.TargetsOperations
{
    /// <summary>
    /// Holds the five linker sets and the two axis captions between calls, so one instance serves
    /// one chart source. The Language and FormLanguage culture caches are also kept per instance.
    /// </summary>
    public class ChartResolver : IResolver
    {
        /// <summary>
        /// Fixed geometry and styling of the rendered chart images.
        /// </summary>
        private static class Constants
        {
            /// <summary>Canvas pixel width.</summary>
            public static int ChartWidth => 1600;

            /// <summary>Canvas pixel height.</summary>
            public static int ChartHeight => 1200;

            /// <summary>
            /// Maximum width (in pixels) of a single bar in a bar chart.
            /// </summary>
            public static double BarMaxWidth => 150d;

            /// <summary>
            /// Distance (in pixels) the x-axis category labels and separators are shifted left of their bar.
            /// </summary>
            public static double LabelLeftNudgePixels => 10d;

            /// <summary>
            /// Fraction of the canvas width assumed to be taken by the plot area.
            /// </summary>
            public static double PlotWidthFraction => 0.85;

            /// <summary>
            /// Width (in pixels) of the plot area, used to convert pixel budgets into axis units.
            /// </summary>
            public static double PlotWidth => ChartWidth * PlotWidthFraction;

            /// <summary>
            /// Pixels reserved at the right end of the x axis for the labels of the reference lines.
            /// </summary>
            public static double ReferenceLabelReservePixels => 163.2;

            /// <summary>
            /// Stroke thickness (in pixels) of the minimum / maximum / target reference lines.
            /// </summary>
            public static float ReferenceLineThickness => 3f;

            /// <summary>
            /// Text size of the reference line labels.
            /// </summary>
            public static double ReferenceLabelSize => 28d;

            /// <summary>
            /// Z-index of the reference line label sections, so they are drawn above the data series.
            /// </summary>
            public static int ReferenceLabelZIndex => 10000;

            /// <summary>
            /// Dash-on / dash-off segment lengths (in pixels) of the minimum reference line.
            /// </summary>
            public static float[] DenselyDashedPattern => new float[] { 3f, 3f };

            /// <summary>
            /// Dash-on / dash-off segment lengths (in pixels) of the maximum reference line.
            /// </summary>
            public static float[] DashedPattern => new float[] { 8f, 6f };
        }

        /// <summary>
        /// Line style of a reference line: densely dashed for the minimum, dashed for the maximum and solid
        /// for the target.
        /// </summary>
        private enum ReferenceLineStyle
        {
            DenselyDashed,
            Dashed,
            /// <summary>
            /// AddLine's switch has no case for this member, so its stroke gets no dash effect and
            /// is drawn solid.
            /// </summary>
            Solid = 2,
        }

        /// <summary>
        /// Cached cultures of <see cref="Language"/> and <see cref="FormLanguage"/>, reset when either changes.
        /// </summary>
        private string _language;
        private CultureInfo _languageCulture;
        private string _formLanguage;
        private CultureInfo _formLanguageCulture;

        /// <summary>
        /// Only the parameter ids are copied from the editor. Linkers are attached later through
        /// Setup, one call per linker.
        /// </summary>
        public ChartResolver(ILinker source, IChartEditor editor)
        {
            // The editor is checked before the source so that a null editor is reported even when
            // the source is also null.
            if (editor == null) throw new ArgumentNullException(nameof(editor));

            Source = source ?? throw new ArgumentNullException(nameof(source));
            ChartXParameter = editor.ChartXParameter;
            ChartYParameter = editor.ChartYParameter;
            ChartMinParameter = editor.ChartMinParameter;
            ChartMaxParameter = editor.ChartMaxParameter;
            ChartTargetParameter = editor.ChartTargetParameter;
            ChartXLinkers = new HashSet<ILinker>();
            ChartYLinkers = new HashSet<ILinker>();
            ChartMinLinkers = new HashSet<ILinker>();
            ChartMaxLinkers = new HashSet<ILinker>();
            ChartTargetLinkers = new HashSet<ILinker>();
        }

        private ILinker Source { get; }
        /// <summary>
        /// Both captions are set only while the X and Y data are resolved. They stay null, or keep
        /// their previous value, when that data is missing.
        /// </summary>
        private string ChartXAxisLabel { get; set; }
        private string ChartYAxisLabel { get; set; }
        /// <summary>
        /// Each parameter holds either the id of a linker or, for the minimum, maximum and target,
        /// possibly a literal number that ComputeChartData falls back to.
        /// </summary>
        private string ChartXParameter { get; }
        private string ChartYParameter { get; }
        private string ChartMinParameter { get; }
        private string ChartMaxParameter { get; }
        private string ChartTargetParameter { get; }
        /// <summary>
        /// A set per parameter, because several linkers can share the same id, and each one
        /// contributes one data row.
        /// </summary>
        private HashSet<ILinker> ChartXLinkers { get; }
        private HashSet<ILinker> ChartYLinkers { get; }
        private HashSet<ILinker> ChartMinLinkers { get; }
        private HashSet<ILinker> ChartMaxLinkers { get; }
        private HashSet<ILinker> ChartTargetLinkers { get; }

        /// <summary>
        /// Document language, used for number and date formatting and as fallback for the chart's resource strings.
        /// </summary>
        public string Language
        {
            get => _language;
            set
            {
                _language = value;
                _languageCulture = null;
            }
        }

        /// <summary>
        /// Language of the form currently being rendered, used for translated values and resource strings.
        /// </summary>
        public string FormLanguage
        {
            get => _formLanguage;
            set
            {
                _formLanguage = value;
                _formLanguageCulture = null;
            }
        }

        /// <summary>
        /// The culture is looked up once and then cached until the Language setter clears it.
        /// </summary>
        private CultureInfo LanguageCulture =>
            _languageCulture ?? (_languageCulture = LocalizationSystem.GetCultureInfo(Language));

        /// <summary>
        /// Culture used for the chart's own strings from <see cref="Resources"/> (such as the reference line
        /// names). Resolved from the form language when it is supported, otherwise from the document language.
        /// </summary>
        private CultureInfo ResourceCulture =>
            FormLanguage == null || !SupportedLanguage.SupportedLanguagesCode.Contains(FormLanguage)
                ? LanguageCulture
                : _formLanguageCulture ?? (_formLanguageCulture = LocalizationSystem.GetCultureInfo(FormLanguage));

        /// <summary>
        /// Scans every visual table of the linker's model for a column whose id equals the linker
        /// id. It returns the first match's caption, in the linker's language when a translation
        /// exists. It returns null when no table has such a column.
        /// </summary>
        private string GetLinkerCaption(ILinker linker)
        {
            if (linker == null) return null;

            foreach (var table in linker.Model.VisualElements.GetAllOf<VisualTable>())
            {
                var visualColumn = table.Columns.Values.FirstOrDefault(c => c.Id == linker.Id);
                if (visualColumn == null) continue;

                var caption = visualColumn.Caption;
                // A missing language or translation map leaves the untranslated caption in place,
                // rather than failing the lookup.
                if (linker.Language != null &&
                    visualColumn.TranslatedCaptions != null &&
                    visualColumn.TranslatedCaptions.TryGetValue(linker.Language, out var translatedCaption))
                {
                    caption = translatedCaption;
                }

                // The caption is flattened to one line because it becomes an axis name.
                return NormalizeCaption(caption);
            }

            return null;
        }

        /// <summary>
        /// Language in which to look up the translated caption of a state choice: the form language for option
        /// buttons or when the form language is not the default one, otherwise the document language.
        /// </summary>
        private string GetStateLanguage(State state)
        {
            // Example: an option button with the form language set always uses the form language.
            // A plain state whose form language is the default one falls back to the document
            // language.
            if (FormLanguage != null && (state is OptionButton || !Lexicon.IsNullOrDefaultLanguage(FormLanguage)))
            {
                return FormLanguage;
            }

            return Language;
        }

        /// <summary>
        /// Translated value of a linker in <see cref="FormLanguage"/>, or the given value when there is none
        /// (or when <see cref="FormLanguage"/> isn't set).
        /// </summary>
        private string GetFormValue(ILinker linker, string value)
        {
            // The null-conditional comparison with true covers both a missing translation map and
            // a missing entry, and the original value is returned in either case.
            return FormLanguage != null && linker.TranslatedValues?.TryGetValue(FormLanguage, out var translatedValue) == true ? translatedValue : value;
        }

        /// <summary>
        /// Checks the parameters in a fixed order, X, Y, minimum, maximum, target, and files the
        /// linker under the first one whose id matches. A linker matching two parameters lands only
        /// in the first set. Returns false when no parameter matches, so the caller knows the
        /// linker is not used by this chart.
        /// </summary>
        public bool Setup(ILinker linker)
        {
            if (linker == null) return false;

            // An empty parameter is skipped, so that a linker with an empty id is never bound to
            // an unset parameter.
            if (!ChartXParameter.IsNullOrEmpty() && ChartXParameter == linker.Id)
            {
                ChartXLinkers.Add(linker);
                return true;
            }

            if (!ChartYParameter.IsNullOrEmpty() && ChartYParameter == linker.Id)
            {
                ChartYLinkers.Add(linker);
                return true;
            }

            if (!ChartMinParameter.IsNullOrEmpty() && ChartMinParameter == linker.Id)
            {
                ChartMinLinkers.Add(linker);
                return true;
            }

            if (!ChartMaxParameter.IsNullOrEmpty() && ChartMaxParameter == linker.Id)
            {
                ChartMaxLinkers.Add(linker);
                return true;
            }

            if (!ChartTargetParameter.IsNullOrEmpty() && ChartTargetParameter == linker.Id)
            {
                ChartTargetLinkers.Add(linker);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The || chain stops at the first set that held the linker. Setup puts a linker in at most
        /// one set, so this removes it completely.
        /// </summary>
        public bool RemoveLinker(ILinker linker)
        {
            return ChartXLinkers.Remove(linker) || ChartYLinkers.Remove(linker) || ChartMinLinkers.Remove(linker) || ChartMaxLinkers.Remove(linker) || ChartTargetLinkers.Remove(linker);
        }

        public void Execute(Stack<string> linkerStack)
        {
        }

        /// <summary>
        /// Computes the chart from the current values of the bound linkers and stores the rendered image
        /// as the value of the source.
        /// </summary>
        public void SelfResolve(Stack<string> linkerStack)
        {
            // Data is resolved first because resolution also fills the axis captions that the
            // chart builders read.
            var chartData = ComputeChartData();
            GenerateChartAndSaveValue(chartData, linkerStack);
        }

        private ChartData ComputeChartData()
        {
            // The X parameter is required. Every other series, and the minimum, maximum and
            // target, may be absent.
            if (!ChartXLinkers.Any())
            {
                throw new RendererException(Resources.CannotGenerateChartMissingParams);
            }

            var chartData = new ChartData();

            // When no X linker yields data, XData stays the empty list from the ChartData
            // constructor. GenerateChartAndSaveValue then rejects the chart as having no valid
            // data.
            if (TryResolveVariable(ChartXLinkers, out var xData, out var isDateTime))
            {
                // The caption comes from the first linker in set order only. All linkers in a set
                // share the same id, so they map to the same column.
                ChartXAxisLabel = GetLinkerCaption(ChartXLinkers.FirstOrDefault());
                chartData.XData = xData;
                chartData.IsUsingDateTimes = isDateTime;
            }

            if (TryResolveVariable(ChartYLinkers, out var yData, out _))
            {
                ChartYAxisLabel = GetLinkerCaption(ChartYLinkers.FirstOrDefault());
                chartData.YData = yData;
            }

            // Bound linkers take precedence over the parameter text. The literal-number fallback
            // is tried only when no linker is attached.
            if (ChartMinLinkers.Any())
            {
                if (TryResolveVariable(ChartMinLinkers, out var minData, out _))
                {
                    chartData.MinData = minData;
                }
            }
            else
            {
                // Example: a minimum parameter of "50" that parses as a number becomes one
                // non-null row. AddLine later draws that single value as a horizontal line across
                // the whole chart.
                if (!ChartMinParameter.IsNullOrEmpty() && ChartRenderingHelper.TryParseInvariant(ChartMinParameter, out _))
                {
                    chartData.MinData = new List<ChartData.NullableData> { new ChartData.NullableData(isNull: false, ChartMinParameter) };
                }
            }

            if (ChartMaxLinkers.Any())
            {
                if (TryResolveVariable(ChartMaxLinkers, out var maxData, out _))
                {
                    chartData.MaxData = maxData;
                }
            }
            else
            {
                if (!ChartMaxParameter.IsNullOrEmpty() && ChartRenderingHelper.TryParseInvariant(ChartMaxParameter, out _))
                {
                    chartData.MaxData = new List<ChartData.NullableData> { new ChartData.NullableData(isNull: false, ChartMaxParameter) };
                }
            }

            if (ChartTargetLinkers.Any())
            {
                if (TryResolveVariable(ChartTargetLinkers, out var targetData, out _))
                {
                    chartData.TargetData = targetData;
                }
            }
            else
            {
                if (!ChartTargetParameter.IsNullOrEmpty() && ChartRenderingHelper.TryParseInvariant(ChartTargetParameter, out _))
                {
                    chartData.TargetData = new List<ChartData.NullableData> { new ChartData.NullableData(isNull: false, ChartTargetParameter) };
                }
            }

            return chartData;
        }

        private void GenerateChartAndSaveValue(ChartData chartData, Stack<string> linkerStack)
        {
            // A source that is not a chart element is left untouched without error.
            if (!(Source.EditorElement is Chart chartEditor) || chartData == null) return;

            // Only non-null X rows count. Bar charts use this count to enforce their row limit,
            // and it must be at least one.
            var totalValidDataCount = chartData.XData.Count(d => !d.IsNull);
            if (totalValidDataCount == 0)
            {
                throw new RendererException(Resources.CannotGenerateChartEmptyData);
            }

            // Every chart type other than pie goes through the cartesian builder, which decides
            // between bars and a line itself.
            InMemorySkiaSharpChart chart = chartEditor.ChartType != ChartType.PieChart
                ? BuildCartesianChart(chartEditor, chartData, totalValidDataCount)
                : BuildPieChart(chartData);

            // A new GUID file name under the main folder keeps each rendering from overwriting an
            // earlier image.
            var pngPath = Path.Combine(FolderConstants.PaperlessMainFolder, $"{Guid.NewGuid()}.png");
            try
            {
                // The value and refresh are set only after the image is written, so the source
                // never points to a file that failed to save.
                chart.SaveImage(pngPath, SKEncodedImageFormat.Png, 80);
                Source.SerializedValue = pngPath;
                Source.RefreshValue(linkerStack, false, false);
            }
            catch
            {
                // A partly written file from a failed save or refresh is removed before the
                // exception propagates unchanged.
                if (File.Exists(pngPath))
                {
                    File.Delete(pngPath);
                }

                throw;
            }
        }

        /// <summary>
        /// Builds one pie series per distinct X value, sized by how often that value occurs. Slice
        /// labels show the value and its share of all non-null rows.
        /// </summary>
        private SKPieChart BuildPieChart(ChartData chartData)
        {
            var series = new List<ISeries>();
            var groupedData = GroupXData(chartData);
            var total = groupedData.Sum(entry => entry.Count);
            var sliceCount = groupedData.Count;
            // Label text shrinks as slices multiply. For example, 3 slices give 32, 5 give 26, 10
            // give 22, 20 give 18 and 21 or more give 14.
            var labelFontSize = sliceCount <= 3 ? 32f : sliceCount <= 6 ? 26f : sliceCount <= 10 ? 22f : sliceCount <= 20 ? 18f : 14f;

            for (var i = 0; i < groupedData.Count; i++)
            {
                var (label, count, colorValue) = groupedData[i];
                // Example: X values A, B, A give counts 2 and 1 out of 3, so the shares are about
                // 66.7% and 33.3%. The count is a double, so this is not integer division.
                var percentage = count / total * 100d;
                var sliceLabel = $"{label} ({ChartRenderingHelper.FormatPercentage(percentage, LanguageCulture)}%)";
                // Each slice is its own series so that it gets its own name, colour and fixed data
                // label. The label formatter ignores the point and returns the precomputed text.
                var slice = new PieSeries<double>
                {
                    Values = [count],
                    Name = sliceLabel,
                    DataLabelsPaint = new SolidColorPaint(SKColors.Black),
                    DataLabelsSize = labelFontSize,
                    DataLabelsPosition = PolarLabelsPosition.Outer,
                    DataLabelsFormatter = _ => sliceLabel,
                    Fill = new SolidColorPaint(colorValue ?? ChartRenderingHelper.GetDistinctColor(i))
                };
                series.Add(slice);
            }

            var chart = new SKPieChart
            {
                Width = Constants.ChartWidth,
                Height = Constants.ChartHeight,
                Series = series,
                Background = SKColors.White,
                LegendPosition = LegendPosition.Right,
                LegendTextPaint = new SolidColorPaint(SKColors.Black),
                LegendTextSize = ChartRenderingHelper.GetLegendTextSize(sliceCount)
            };
            return chart;
        }

        /// <summary>
        /// Groups the non-null X rows by their string value. LINQ GroupBy keeps the order of first
        /// appearance, so A, B, A gives (A, 2) then (B, 1). Each group takes the colour of its
        /// first row, which may be null.
        /// </summary>
        private List<(string Label, double Count, SKColor? Color)> GroupXData(ChartData chartData)
        {
            return chartData.XData.Where(d => !d.IsNull).GroupBy(v => v.Value).Select(g => (Label: g.Key, Count: (double)g.Count(), Color: g.First().Color)).ToList();
        }

        /// <summary>
        /// Builds a bar chart, or a line chart for every other non-pie type. It then adds reference
        /// lines and fits both axes around the data and those lines. xPositions, dataValues and
        /// validRowIndices grow in lockstep, one entry per plotted row. validRowIndices records the
        /// row's index in the source data, so per-row minimum, maximum and target values line up
        /// with the right bar or point.
        /// </summary>
        private SKCartesianChart BuildCartesianChart(Chart chartEditor, ChartData chartData, int totalValidDataCount)
        {
            var totalData = 0;
            var series = new List<ISeries>();
            var sections = new List<RectangularSection>();

            var xPositions = new List<double>();
            var dataValues = new List<double>();
            var validRowIndices = new List<int>();
            var xAxis = new Axis
            {
                Name = ChartXAxisLabel,
                NamePaint = new SolidColorPaint(SKColors.Black),
                LabelsPaint = new SolidColorPaint(SKColors.Black)
            };

            var yAxis = new Axis
            {
                Name = ChartYAxisLabel,
                NamePaint = new SolidColorPaint(SKColors.Black),
                LabelsPaint = new SolidColorPaint(SKColors.Black)
            };

            // Bar charts overwrite these bounds with the category range. Line charts overwrite
            // them with the X range. categoryPadding keeps 0.5, half a category, only until the
            // bar branch narrows it.
            double minDataValue = 0;
            double maxDataValue = 0;
            var categoryPadding = 0.5;
            if (chartEditor.ChartType == ChartType.BarChart)
            {
                // The limit is checked against all non-null X rows before grouping, so 101 rows
                // are rejected even if they would fall into few bars.
                if (totalValidDataCount > 100)
                {
                    throw new RendererException(Resources.CannotGenerateChartLimitReached);
                }

                var categoryLabels = new List<string>();
                // Without Y data the bars show how often each X value occurs. Otherwise each valid
                // row is one bar with its Y value.
                if (chartData.YData.Count == 0)
                {
                    var groupedData = GroupXData(chartData);
                    var total = groupedData.Sum(entry => entry.Count);
                    totalData = groupedData.Count;
                    for (var i = 0; i < groupedData.Count; i++)
                    {
                        var (label, count, colorValue) = groupedData[i];
                        var percentage = count / total * 100d;
                        // The legend text is the count in invariant form plus its percentage, for
                        // example "2 (66.7%)" when the percentage helper formats that way in the
                        // document culture.
                        var displayLabel = $"{count.ToString(CultureInfo.InvariantCulture)} ({ChartRenderingHelper.FormatPercentage(percentage, LanguageCulture)}%)";
                        series.Add(CreateBarSeries(i, count, displayLabel, colorValue ?? ChartRenderingHelper.GetDistinctColor(i)));

                        dataValues.Add(count);
                        categoryLabels.Add(ChartRenderingHelper.TruncateLabel(label));
                        xPositions.Add(i);
                        validRowIndices.Add(i);
                    }
                }
                else
                {
                    var validRows = new List<(string Label, double Value, string DisplayValue, int SourceRowIndex)>();
                    // X and Y rows are paired by index. Rows beyond the shorter list, or with
                    // either side null, are dropped.
                    for (var i = 0; i < chartData.XData.Count && i < chartData.YData.Count; ++i)
                    {
                        if (chartData.XData[i].IsNull || chartData.YData[i].IsNull) continue;

                        // A non-numeric Y value aborts the whole chart rather than skipping the
                        // row.
                        if (!ChartRenderingHelper.TryParseInvariant(chartData.YData[i].Value, out var numericValue))
                        {
                            throw new RendererException(Resources.CannotGenerateChartCannotConvertToNumeric);
                        }

                        // The raw Y string is kept as the legend text, so the bar shows the value
                        // as it was entered, not as the parsed double.
                        validRows.Add((chartData.XData[i].Value, numericValue, chartData.YData[i].Value, i));
                    }

                    for (var i = 0; i < validRows.Count; i++)
                    {
                        series.Add(CreateBarSeries(i, validRows[i].Value, validRows[i].DisplayValue, ChartRenderingHelper.GetDistinctColor(i)));
                        dataValues.Add(validRows[i].Value);
                        categoryLabels.Add(ChartRenderingHelper.TruncateLabel(validRows[i].Label));
                        xPositions.Add(i);
                        validRowIndices.Add(validRows[i].SourceRowIndex);
                    }
                }

                // Reached when every X row had a null or missing Y partner.
                if (categoryLabels.Count == 0)
                {
                    throw new RendererException(Resources.CannotGenerateChartEmptyData);
                }

                // totalData drives the legend text size, one legend entry per bar.
                totalData = categoryLabels.Count;
                xAxis.LabelsRotation = 45d;
                xAxis.ShowSeparatorLines = false;
                // Reserve room to the right of the last bar for the labels of the reference lines.
                var rightPaddingUnits = PlotPixelsToAxisUnits(Constants.ReferenceLabelReservePixels, categoryLabels.Count);
                // Bars sit at 0, 1, 2, … so the range from −0.5 to count − 0.5 gives each bar a
                // full unit. Example with 4 bars: the reserve is 163.2 × 4 / 1360 = 0.48 units, so
                // MaxLimit is 3.98.
                xAxis.MinLimit = -0.5;
                xAxis.MaxLimit = categoryLabels.Count - 0.5 + rightPaddingUnits;

                var visibleAxisSpan = xAxis.MaxLimit.Value - xAxis.MinLimit.Value;
                // Continuing the 4-bar example, the span is 3.98 + 0.5 = 4.48 units. The 150-pixel
                // bar width is 150 × 4.48 / 1360 ≈ 0.494 units, and halving it gives a step
                // half-width of about 0.247. The 0.5 cap keeps the steps from overlapping
                // neighbours when few bars are shown.
                categoryPadding = Math.Min(0.5, PlotPixelsToAxisUnits(Constants.BarMaxWidth, visibleAxisSpan) / 2d);
                // For the same span, the 10-pixel nudge is 10 × 4.48 / 1360 ≈ 0.033 units. It is
                // capped at half a category so that the labeler's rounding still lands on the
                // right bar.
                var labelOffset = Math.Min(0.5, PlotPixelsToAxisUnits(Constants.LabelLeftNudgePixels, visibleAxisSpan));

                // Ticks are placed only at the nudged bar positions, so no tick falls between
                // categories.
                xAxis.CustomSeparators = Enumerable.Range(0, categoryLabels.Count).Select(index => index - labelOffset).ToArray();
                xAxis.Labeler = value =>
                {
                    // The labeler adds back the same offset before rounding. For example, a tick
                    // at 2 − 0.033 rounds to index 2, and any value outside the bar range gets an
                    // empty label.
                    var labelIndex = (int)Math.Round(value + labelOffset);
                    return labelIndex >= 0 && labelIndex < categoryLabels.Count ? categoryLabels[labelIndex] : string.Empty;
                };

                // These values become the start and end X of a single-value reference line, so it
                // spans exactly from the first bar's left edge to the last bar's right edge.
                minDataValue = -0.5;
                maxDataValue = categoryLabels.Count - 0.5;
            }
            else
            {
                // The line branch needs numeric X and Y. Dates arrive here already converted to
                // OLE automation day numbers by TryResolveVariable.
                var validPoints = new List<ObservablePoint>();
                for (var i = 0; i < chartData.XData.Count && i < chartData.YData.Count; ++i)
                {
                    if (chartData.XData[i].IsNull || chartData.YData[i].IsNull) continue;

                    // Either coordinate failing to parse aborts the chart, matching the bar
                    // branch's handling of a non-numeric Y.
                    if (!ChartRenderingHelper.TryParseInvariant(chartData.YData[i].Value, out var yValue) ||
                        !ChartRenderingHelper.TryParseInvariant(chartData.XData[i].Value, out var xValue))
                    {
                        throw new RendererException(Resources.CannotGenerateChartCannotConvertToNumeric);
                    }

                    validPoints.Add(new ObservablePoint(xValue, yValue));
                    dataValues.Add(yValue);
                    xPositions.Add(xValue);
                    validRowIndices.Add(i);
                }

                if (validPoints.Count == 0)
                {
                    throw new RendererException(Resources.CannotGenerateChartEmptyData);
                }

                // Pad the X range when all points share the same value (e.g. a single entry).
                minDataValue = xPositions.Min();
                maxDataValue = xPositions.Max();
                if (maxDataValue <= minDataValue)
                {
                    // Example: every point at X = 100 gives a pad of max(5, 0.5) = 5, so the range
                    // becomes 95 to 105. Date values are day numbers, so they get a fixed pad of
                    // half a day instead.
                    var pad = chartData.IsUsingDateTimes ? 0.5 : Math.Max(Math.Abs(minDataValue) * 0.05, 0.5);
                    minDataValue -= pad;
                    maxDataValue += pad;
                }

                if (chartData.IsUsingDateTimes)
                {
                    var culture = LocalizationSystem.GetCultureInfoWithPinnedDesignators(Language);
                    var rangeMinimum = DateTime.FromOADate(validPoints.Min(p => p.X.Value));
                    var rangeMaximum = DateTime.FromOADate(validPoints.Max(p => p.X.Value));
                    // Ranges shorter than five days use the "g" format, which includes the time.
                    // Longer ranges use the short date "d".
                    var dateFormat = rangeMaximum - rangeMinimum < TimeSpan.FromDays(5) ? "g" : "d";
                    xAxis.Labeler = value => ChartRenderingHelper.FormatOADateLabel(value, dateFormat, culture);
                }

                // All points form one series with straight segments and visible markers. The
                // series is named after the Y caption, which may be null.
                series.Add(new LineSeries<ObservablePoint>
                {
                    Values = validPoints,
                    Name = ChartYAxisLabel,
                    Stroke = new SolidColorPaint(SKColors.RoyalBlue) { StrokeThickness = 4 },
                    Fill = null,
                    GeometrySize = 10,
                    GeometryStroke = new SolidColorPaint(SKColors.RoyalBlue) { StrokeThickness = 4 },
                    GeometryFill = new SolidColorPaint(SKColors.RoyalBlue),
                    LineSmoothness = 0
                });

                xAxis.ShowSeparatorLines = false;
            }

            // Per-row reference values need a row-aligned value axis. The bar-count mode has no
            // such rows, so there only single-value lines are drawn.
            bool hasReferenceLines = chartEditor.ChartType != ChartType.BarChart || chartData.YData.Count != 0;
            // Bars pass step drawing and the computed half-width so that a per-row value draws a
            // short segment over its own bar. The returned collection holds every reference value
            // actually drawn.
            var xAxisLimit = AddTargetLines(series, sections, chartData, xPositions, validRowIndices, minDataValue, maxDataValue, chartEditor.ChartType == ChartType.BarChart, categoryPadding, hasReferenceLines);

            // The Y range is fitted only when reference lines exist. Otherwise the library's
            // automatic limits apply, and the bar block below may still lower the minimum.
            if (xAxisLimit.Count > 0 && dataValues.Count > 0)
            {
                var minTargetValues = Math.Min(dataValues.Min(), xAxisLimit.Min());
                var maxTargetValues = Math.Max(dataValues.Max(), xAxisLimit.Max());
                var valueSpan = maxTargetValues - minTargetValues;
                // Example: data 10 to 50 with a target of 60 gives a span of 50 and a padding of
                // 2.5, so the limits are 7.5 and 62.5. When everything is one value v, the padding
                // is 5% of |v|, but at least 1.
                var padding = valueSpan > 0 ? valueSpan * 0.05 : Math.Max(Math.Abs(maxTargetValues) * 0.05, 1d);
                var minPaddingFloor = valueSpan > 0 ? valueSpan * 0.05 : 1d;

                var paddedMin = minTargetValues - padding;
                // An all-non-negative chart is not padded below zero.
                if (minTargetValues >= 0)
                {
                    paddedMin = Math.Max(0, paddedMin);
                }
                // Keeps the lowest reference line at least one padding step above the bottom edge,
                // so it never sits on the axis.
                paddedMin = Math.Min(paddedMin, xAxisLimit.Min() - minPaddingFloor);

                yAxis.MinLimit = paddedMin;
                yAxis.MaxLimit = maxTargetValues + padding;
            }

            // Anchor bar charts at zero, unless all values (reference lines included) sit in a narrow band
            // far away from zero.
            if (chartEditor.ChartType == ChartType.BarChart && dataValues.Count > 0)
            {
                var yMin = dataValues.Min();
                var yMax = dataValues.Max();
                if (xAxisLimit.Count > 0)
                {
                    yMin = Math.Min(yMin, xAxisLimit.Min());
                    yMax = Math.Max(yMax, xAxisLimit.Max());
                }

                var yRange = yMax - yMin;
                var yMagnitude = Math.Max(Math.Abs(yMax), Math.Abs(yMin));
                // Example: values 98 to 102 have a range of 4, under a quarter of 102, so they are
                // treated as narrow and keep their tight limits. Values 10 to 50 are not narrow,
                // so the minimum drops to 0. Values that are all zero have zero magnitude and are
                // never narrow.
                var isNarrowRange = yMagnitude > 0 && yRange < yMagnitude * 0.25;
                if (!isNarrowRange)
                {
                    // The existing padded minimum is kept when it is already lower, such as for
                    // negative data.
                    var desiredMinLimit = Math.Min(0, yMin);
                    yAxis.MinLimit = yAxis.MinLimit.HasValue ? Math.Min(yAxis.MinLimit.Value, desiredMinLimit) : desiredMinLimit;
                }
            }

            if (chartEditor.ChartType == ChartType.LineChart && xAxisLimit.Count > 0 && maxDataValue > minDataValue)
            {
                // Line charts reserve the same 163.2 pixels at the right for reference labels.
                // Example: X from 0 to 10 gives 10 + 163.2 × 10 / 1360 = 11.2. Charts where all X
                // values are equal keep their padded range from before.
                xAxis.MaxLimit = maxDataValue + PlotPixelsToAxisUnits(
                    Constants.ReferenceLabelReservePixels,
                    maxDataValue - minDataValue);
            }

            var chart = new SKCartesianChart
            {
                Width = Constants.ChartWidth,
                Height = Constants.ChartHeight,
                Series = series,
                XAxes = new[] { xAxis },
                YAxes = new[] { yAxis },
                Sections = sections,
                Background = SKColors.White,
                LegendPosition = LegendPosition.Right,
                LegendTextPaint = new SolidColorPaint(SKColors.Black),
                LegendTextSize = ChartRenderingHelper.GetLegendTextSize(totalData)
            };
            return chart;
        }

        /// <summary>
        /// Converts a pixel length into axis units, assuming the visible span is stretched over 85%
        /// of the 1600-pixel width, which is 1360 pixels. The result is an estimate, because the
        /// actual plot area depends on the axis and legend sizes the library chooses.
        /// </summary>
        private double PlotPixelsToAxisUnits(double pixels, double visibleSpan)
        {
            return pixels * visibleSpan / Constants.PlotWidth;
        }

        /// <summary>
        /// Each bar is its own single-point series at its category index, so it can carry its own
        /// colour and legend entry. IgnoresBarPosition stops the library from shifting bars of
        /// different series side by side, keeping each one centred on its index.
        /// </summary>
        private ColumnSeries<ObservablePoint> CreateBarSeries(int index, double value, string legendText, SKColor? color)
        {
            var barSeries = new ColumnSeries<ObservablePoint>
            {
                Values = new[] { new ObservablePoint(index, value) },
                Name = legendText,
                IgnoresBarPosition = true,
                MaxBarWidth = Constants.BarMaxWidth
            };

            // A null colour leaves the library's default series fill in place.
            if (color.HasValue)
            {
                barSeries.Fill = new SolidColorPaint(color.Value);
            }

            return barSeries;
        }

        /// <summary>
        /// Adds the minimum, maximum and target reference lines and returns their values. A single value draws
        /// a line across the whole chart; per-row values draw a step under each bar or a point along the line.
        /// </summary>
        private IReadOnlyCollection<double> AddTargetLines(List<ISeries> series, List<RectangularSection> sections, ChartData chartData, List<double> xPositions, List<int> validRowIndices, double referenceLineStartX, double referenceLineEndX, bool drawAsSteps, double stepHalfWidth, bool allowPerRowReferences)
        {
            // The reference line names are looked up in the resource culture, which may be the
            // form language rather than the document language.
            var minWord = Resources.ResourceManager.GetString("Minimum", ResourceCulture);
            var maxWord = Resources.ResourceManager.GetString("Maximum", ResourceCulture);
            var targetWord = Resources.ResourceManager.GetString("Target", ResourceCulture);

            var values = new List<double>();
            // The order minimum, maximum, target fixes the series order, so later lines are drawn
            // over earlier ones where they overlap.
            values.AddRange(AddLine(series, sections, chartData.MinData, minWord, xPositions, validRowIndices, referenceLineStartX, referenceLineEndX, dashStyle: ReferenceLineStyle.DenselyDashed, drawAsSteps, stepHalfWidth, allowPerRowReferences));
            values.AddRange(AddLine(series, sections, chartData.MaxData, maxWord, xPositions, validRowIndices, referenceLineStartX, referenceLineEndX, dashStyle: ReferenceLineStyle.Dashed, drawAsSteps, stepHalfWidth, allowPerRowReferences));
            values.AddRange(AddLine(series, sections, chartData.TargetData, targetWord, xPositions, validRowIndices, referenceLineStartX, referenceLineEndX, dashStyle: ReferenceLineStyle.Solid, drawAsSteps, stepHalfWidth, allowPerRowReferences));
            return values;
        }

        /// <summary>
        /// Draws one reference line as a hidden-from-legend line series plus a labelled section
        /// marking where it ends. Returns the numeric values that were drawn, so the caller can fit
        /// the Y axis around them. An empty result means nothing was added to either list.
        /// </summary>
        private IReadOnlyCollection<double> AddLine(List<ISeries> series, List<RectangularSection> sections, IReadOnlyList<ChartData.NullableData> lineValuesAsString, string lineText, List<double> xPositions, List<int> validRowIndices, double referenceLineStartX, double referenceLineEndX, ReferenceLineStyle dashStyle, bool drawAsSteps, double stepHalfWidth, bool allowPerRowReferences)
        {
            // Skips lists with no usable value, and charts without plotted rows, without adding
            // any series.
            if (lineValuesAsString == null || lineValuesAsString.Count == 0 || lineValuesAsString.All(v => v.IsNull) || xPositions.Count == 0)
            {
                return Array.Empty<double>();
            }

            var strokePaint = new SolidColorPaint(SKColors.Black) { StrokeThickness = Constants.ReferenceLineThickness };
            // DashEffect receives a fresh array on each access to the Constants pattern
            // properties, so each paint gets its own pattern.
            switch (dashStyle)
            {
                case ReferenceLineStyle.DenselyDashed:
                    strokePaint.PathEffect = new DashEffect(Constants.DenselyDashedPattern);
                    break;
                case ReferenceLineStyle.Dashed:
                    strokePaint.PathEffect = new DashEffect(Constants.DashedPattern);
                    break;
            }
            var points = new List<ObservablePoint>();
            double? lastValue = null;
            var values = new List<double>();
            // The label position defaults to the end of the full-width line, and per-row drawing
            // moves it to the last drawn row.
            var lastPointX = referenceLineEndX;
            // One value means a constant, either the literal parameter or a single linker row. It
            // is drawn from start to end, regardless of how many rows the chart has.
            if (lineValuesAsString.Count == 1)
            {
                if (ChartRenderingHelper.TryParseInvariant(lineValuesAsString[0].Value, out var value) is false)
                {
                    return values;
                }

                points.Add(new ObservablePoint(referenceLineStartX, value));
                points.Add(new ObservablePoint(referenceLineEndX, value));
                lastValue = value;
                values.Add(value);
            }
            else if (allowPerRowReferences)
            {
                // Iterates the plotted rows, not the reference list, and uses validRowIndices to
                // pick each row's own reference value. Source rows past the end of the list are
                // treated as missing.
                for (var i = 0; i < xPositions.Count; i++)
                {
                    var sourceIndex = validRowIndices[i];
                    if (ChartRenderingHelper.TryParseInvariant(sourceIndex < lineValuesAsString.Count ? lineValuesAsString[sourceIndex].Value : null, out var value))
                    {
                        if (drawAsSteps)
                        {
                            // Example: a bar at x = 2 with a half-width of 0.247 gets a segment
                            // from 1.753 to 2.247. The trailing null point at 2.247 ends that
                            // segment, so the line does not connect to the next bar's step.
                            points.Add(new ObservablePoint(xPositions[i] - stepHalfWidth, value));
                            points.Add(new ObservablePoint(xPositions[i] + stepHalfWidth, value));
                            points.Add(new ObservablePoint(xPositions[i] + stepHalfWidth, null));
                            lastPointX = xPositions[i] + stepHalfWidth;
                        }
                        else
                        {
                            points.Add(new ObservablePoint(xPositions[i], value));
                            lastPointX = xPositions[i];
                        }

                        lastValue = value;
                        values.Add(value);
                    }
                    else if (!drawAsSteps)
                    {
                        points.Add(new ObservablePoint(xPositions[i], null));
                    }
                }
            }
            else
            {
                return values;
            }

            // No value parsed, so no series or label is added, even though the list had non-null
            // entries.
            if (lastValue.HasValue is false)
            {
                return values;
            }

            // Point markers are turned off and the series is kept out of the legend, because the
            // section added below labels the line.
            series.Add(new LineSeries<ObservablePoint>
            {
                Values = points,
                Name = lineText,
                Stroke = strokePaint,
                Fill = null,
                GeometrySize = 0,
                GeometryStroke = null,
                GeometryFill = null,
                LineSmoothness = 0,
                IsVisibleAtLegend = false
            });
            // The section starts at the line's last X and is flat at its last value, so its label
            // appears at the right end of the line. The high ZIndex keeps the label above the data
            // series.
            sections.Add(new RectangularSection
            {
                Xi = lastPointX,
                Yi = lastValue,
                Yj = lastValue,
                Label = lineText,
                LabelPaint = new SolidColorPaint(SKColors.Black),
                LabelSize = Constants.ReferenceLabelSize,
                ZIndex = Constants.ReferenceLabelZIndex
            });
            return values;
        }

        /// <summary>
        /// Resolves the values of a set of linkers into chart data. Dates become OLE automation dates, time
        /// differences become minutes or days, and captions use the translations of the form language
        /// (see <see cref="GetFormValue"/>) where available.
        /// </summary>
        private bool TryResolveVariable(IReadOnlyCollection<ILinker> linkers, out List<ChartData.NullableData> dataset, out bool isUsingDateTimes)
        {
            // Each linker adds exactly one row, in set enumeration order, including null rows.
            // Linkers of element types not matched below add nothing, which shifts the positions
            // of later rows.
            dataset = new List<ChartData.NullableData>();
            isUsingDateTimes = false;
            if (linkers.Count == 0) return false;

            foreach (var linker in linkers)
            {
                // The float is formatted with the current culture's ToString, and the chart
                // builders later read it back with the invariant parser.
                if (linker.EditorElement is Numeric)
                {
                    var floatOperand = new FloatOperand(ConverterManager.Convert<float?>(linker.SerializedValue));
                    dataset.Add(new ChartData.NullableData(floatOperand.IsNullOrNa, floatOperand.Value.ToString()));
                }
                else if (linker.EditorElement is Date or JulianDate or Time or DateAndTime)
                {
                    // Dates become OLE automation day numbers, so the line chart can place them on
                    // a numeric axis. The whole set is flagged as dates as soon as one date linker
                    // appears.
                    var date = ConverterManager.Convert<DateTimeNA>(linker.SerializedValue);
                    dataset.Add(new ChartData.NullableData(isNull: date == null || date.IsNA, date?.Date.DateTime.ToOADate().ToString()));
                    isUsingDateTimes = true;
                }
                else if (linker.EditorElement is TimeDifference timeDiff)
                {
                    var value = ConverterManager.Convert<TimeSpanNA>(linker.SerializedValue);
                    double? timeSpanToChart = null;
                    if (value != null)
                    {
                        // Example: a 90-minute difference charts as 90 when the element carries a
                        // time, and as 0.0625 days otherwise.
                        timeSpanToChart = timeDiff.WithTime ? value.Span.TotalMinutes : value.Span.TotalDays;
                    }
                    dataset.Add(new ChartData.NullableData(isNull: value == null || value.IsNA, timeSpanToChart.HasValue ? timeSpanToChart.Value.ToString() : null));
                }
                else if (linker.EditorElement is Text or Result)
                {
                    // Text and Result rows are null only when there is no stored value. An empty
                    // string still counts as a value.
                    dataset.Add(new ChartData.NullableData(linker.SerializedValue == null, NormalizeCaption(GetFormValue(linker, linker.SerializedValue))));
                }
                else if (linker.EditorElement is ListCombo)
                {
                    // Nullness follows the stored string, not the conversion result, so a value
                    // that fails to convert becomes a non-null row with a null display value.
                    var value = ConverterManager.Convert<ListComboModel>(linker.SerializedValue);
                    dataset.Add(new ChartData.NullableData(linker.SerializedValue == null, GetFormValue(linker, value?.Display)));
                }
                else if (linker.EditorElement is Signature)
                {
                    // Signatures, images and checkboxes are never null. They chart as one of two
                    // localized words, so every form counts in a frequency chart.
                    var signedWord = Resources.ResourceManager.GetString("Signed", ResourceCulture);
                    var notSignedWord = Resources.ResourceManager.GetString("NotSigned", ResourceCulture);
                    dataset.Add(new ChartData.NullableData(isNull: false, linker.SerializedValue == null ? notSignedWord : signedWord));
                }
                else if (linker.EditorElement is Image)
                {
                    var imageWord = Resources.ResourceManager.GetString("Image", ResourceCulture);
                    var noImagesWord = Resources.ResourceManager.GetString("NoImage", ResourceCulture);
                    dataset.Add(new ChartData.NullableData(isNull: false, linker.SerializedValue == null ? noImagesWord : imageWord));
                }
                else if (linker.EditorElement is Check)
                {
                    var value = ConverterManager.Convert<bool>(linker.SerializedValue);
                    var checkedWord = Resources.ResourceManager.GetString("Checked", ResourceCulture);
                    var uncheckedWord = Resources.ResourceManager.GetString("Unchecked", ResourceCulture);
                    dataset.Add(new ChartData.NullableData(isNull: false, value ? checkedWord : uncheckedWord));
                }
                else if (linker.EditorElement is Combo)
                {
                    // The combo label is formatted directly without a form language, and through
                    // the display formatter for that language otherwise.
                    var value = ConverterManager.Convert<ComboModel>(linker.SerializedValue);
                    var comboLabel = FormLanguage == null
                    ? ComboFormatter.GetStringValue(value, null)
                    : RendererDisplay.GetDisplayValueAsString(linker.EditorElement, linker.SerializedValue, FormLanguage, null, null);

                    dataset.Add(new ChartData.NullableData(isNull: value == null || value.IsNa, NormalizeCaption(comboLabel)));
                }
                else if (linker.EditorElement is State state)
                {
                    // A state row becomes null when there is no value, or when no caption can be
                    // found for the selected key.
                    var isNull = linker.SerializedValue == null;
                    string caption = null;
                    SKColor? fromKey = null;
                    if (isNull is false)
                    {
                        // The translated caption is used only when a translation map exists, it
                        // has the selected key, and that key has text in the state language. Any
                        // miss falls back to the untranslated choice caption.
                        if (state.ChoicesTranslations == null || !state.ChoicesTranslations.TryGetValue(linker.SerializedValue, out var stateCaption) || stateCaption == null || stateCaption.TryGetValue(GetStateLanguage(state), out caption) is false)
                        {
                            // The match is on the choice's key, and the first matching choice
                            // wins.
                            caption = state.Choices.Values.FirstOrDefault(c => c.Key == linker.SerializedValue).Value;
                            isNull = caption == null;
                        }

                        caption = NormalizeCaption(caption);
                        // The colour comes from the choice key, so the same choice gets the same
                        // pie slice or bar colour across renderings.
                        fromKey = ChartRenderingHelper.GetColorOfKey(linker.SerializedValue);
                    }
                    dataset.Add(new ChartData.NullableData(isNull, caption, fromKey));
                }
            }

            // True only when at least one row was added. Null rows count, so a set of all-empty
            // values still succeeds.
            return dataset.Any();
        }

        /// <summary>
        /// Replaces line breaks in the given caption with a space, so it is rendered as a single line label.
        /// </summary>
        private string NormalizeCaption(string caption)
        {
            // Only '\n' is replaced. Line breaks written as "\r\n" keep their carriage return.
            return caption.ReplaceChars(new[] { '\n' }, " ");
        }

        /// <summary>
        /// Holds one list of rows per role, all position-aligned by resolution order. MinData,
        /// MaxData and TargetData hold either per-row values or a single constant row.
        /// </summary>
        private class ChartData
        {
            public ChartData()
            {
                // All lists start empty rather than null, so the builders can read Count without
                // checks when a role has no data.
                XData = new List<NullableData>();
                YData = new List<NullableData>();
                MinData = new List<NullableData>();
                MaxData = new List<NullableData>();
                TargetData = new List<NullableData>();
            }

            public List<NullableData> XData { get; set; }
            public List<NullableData> YData { get; set; }
            public List<NullableData> MinData { get; set; }
            public List<NullableData> MaxData { get; set; }
            public List<NullableData> TargetData { get; set; }
            /// <summary>
            /// True when the X data came from date or time elements. It makes the line chart use
            /// date labels and a half-day pad.
            /// </summary>
            public bool IsUsingDateTimes { get; set; }

            /// <summary>
            /// One chart row: the resolved text, whether it counts as missing, and an optional
            /// display colour.
            /// </summary>
            public class NullableData
            {
                public NullableData(bool isNull, string value, SKColor? color = default)
                {
                    IsNull = isNull;
                    Value = value;
                    // A value matching one of the not-applicable resource strings is always
                    // coloured gray, overriding any colour passed in.
                    if (IsNaString(value))
                    {
                        Color = ChartRenderingHelper.ToSKColor(ColorConstants.OptionItemGray.ToDrawingColor());
                        return;
                    }

                    // Without a colour argument or a match, Color stays null, and the chart
                    // builders fall back to a distinct colour per index.
                    if (color.HasValue)
                    {
                        Color = color.Value;
                    }
                }

                public bool IsNull { get; }
                public string Value { get; }
                public SKColor? Color { get; }

                /// <summary>
                /// Compares the value lowercased and accent-stripped against the resource strings
                /// as they are. Null or empty values never match.
                /// </summary>
                private bool IsNaString(string value)
                {
                    if (string.IsNullOrEmpty(value)) return false;

                    var naValues = new[] { Resources.Na, Resources.NaWithSeparator, Resources.NotApplicable.ToLower() };
                    var escapedValue = value.ToLower().RemoveAccents();
                    return naValues.Any(naValue => escapedValue == naValue);
                }
            }
        }
    }
}
