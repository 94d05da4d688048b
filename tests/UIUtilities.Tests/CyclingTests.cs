using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using UIUtilities.Optimization;

namespace UIUtilities.Tests
{
    public class CyclingTests
    {
        public class Row : ICyclableModel
        {
            private float _length;

            public Row(string name, float length)
            {
                Name = name;
                _length = length;
            }

            public event Action<ICyclableModel, float> LengthChanged;

            public string Name { get; }

            public float Length
            {
                get => _length;
                set
                {
                    var old = _length;
                    _length = value;
                    LengthChanged?.Invoke(this, old);
                }
            }
        }

        public class RowView : ICyclable<Row>
        {
            public static int Created;

            public RowView()
            {
                Created++;
            }

            public int Index { get; set; }
            public float Position { get; set; }
            public float Length { get; set; }
            public bool Hidden { get; set; }
            public Row Shown { get; private set; }
            public bool Removed { get; private set; }

            public void Cycle(Row model, int index, bool refreshVisuals = true)
            {
                Shown = model;
                Index = index;
            }

            public void RemoveFromSuperview() => Removed = true;

            public void Dispose()
            {
            }
        }

        private static CyclingManager<RowView, Row> CreateManager(int count, float length = 10)
        {
            var manager = new CyclingManager<RowView, Row>(new CyclingOptions(3, 1) { SpaceBetweenItem = 2, BeginMargin = 5 });
            for (var i = 0; i < count; i++)
                manager.AddModel(new Row("row" + i, length));
            return manager;
        }

        [Fact]
        public void LongListReusesAFewViewsWhileScrolling()
        {
            var manager = CreateManager(20);
            var views = manager.GetItems().ToList();

            Assert.Equal(5, views.Count);
            Assert.Equal(new float[] { 5, 17, 29, 41, 53 }, views.Select(v => v.Position));
            Assert.Equal(5 + 20 * 12 - 2, manager.TotalLength);

            manager.Cycle(new PointF(0, 5 + 10 * 12));

            var shown = manager.GetItems().ToList();
            Assert.Equal(new[] { 9, 10, 11, 12, 13 }, shown.Select(v => v.Index));
            Assert.Equal(shown.Select(v => "row" + v.Index), shown.Select(v => v.Shown.Name));
            Assert.Equal(5 + 9 * 12, shown[0].Position);
            Assert.True(shown.All(views.Contains));

            manager.Cycle(new PointF(0, 5));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, manager.GetItems().Select(v => v.Index));
        }

        [Fact]
        public void HorizontalListFollowsTheXOffset()
        {
            var manager = new CyclingManager<RowView, Row>(new CyclingOptions(2, 0) { Orientation = CyclingOrientation.Horizontal });
            for (var i = 0; i < 10; i++)
                manager.AddModel(new Row("row" + i, 10));

            manager.Cycle(new PointF(45, 0));

            Assert.Equal(new[] { 4, 5 }, manager.GetItems().Select(v => v.Index));
        }

        [Fact]
        public void LengthChangesMoveTheFollowingViews()
        {
            var manager = CreateManager(10);
            var model = manager.GetModels().ElementAt(1);

            model.Length = 30;

            var views = manager.GetItems().ToList();
            Assert.Equal(30, views[1].Length);
            Assert.Equal(new float[] { 5, 17, 49, 61, 73 }, views.Select(v => v.Position));
        }

        [Fact]
        public void RemovingAModelShiftsTheViewsUp()
        {
            var manager = CreateManager(3);

            manager.RemoveModel(0);

            var views = manager.GetItems().ToList();
            Assert.Equal(new[] { "row1", "row2" }, views.Where(v => !v.Hidden).Select(v => v.Shown.Name));
            Assert.True(views[2].Hidden);

            manager.Clear();
            Assert.Empty(manager.GetItems());
            Assert.True(views.All(v => v.Removed));
        }

        [Fact]
        public void ScrollingBackIntoTheBeginMarginShowsTheFirstRows()
        {
            var manager = CreateManager(20);
            manager.Cycle(new PointF(0, 5 + 10 * 12));

            manager.Cycle(new PointF(0, 2));

            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, manager.GetItems().Select(v => v.Index));
        }

        [Fact]
        public void EqualLengthManagerReplacesModelsInPlace()
        {
            var manager = new EqualLengthCyclingManager<RowView, Row>(new CyclingOptions(2, 1) { SpaceBetweenItem = 0 }, 10);
            var created = new List<RowView>();
            manager.ItemCreated += created.Add;

            manager.ReplaceBy(Enumerable.Range(0, 10).Select(i => new Row("a" + i, 0)));
            Assert.Equal(4, created.Count);
            Assert.Equal(new[] { "a0", "a1", "a2", "a3" }, manager.GetItems().Select(v => v.Shown.Name));

            manager.Cycle(new PointF(0, 55));
            Assert.Equal(new[] { 4, 5, 6, 7 }, manager.GetItems().Select(v => v.Index).OrderBy(i => i));

            manager.ReplaceBy(new[] { new Row("b0", 0), new Row("b1", 0) });
            Assert.Equal(new[] { "b0", "b1" }, manager.GetVisibleItems().Select(v => v.Shown.Name));
            Assert.Equal(4, created.Count);
        }

        [Fact]
        public void EqualLengthManagerReplacesOneModel()
        {
            var manager = new EqualLengthCyclingManager<RowView, Row>(new CyclingOptions(2, 1), 10);
            manager.ReplaceBy(Enumerable.Range(0, 5).Select(i => new Row("a" + i, 0)));

            manager.ReplaceAtIndex(new Row("b1", 0), 1);

            Assert.Equal(new[] { "a0", "b1", "a2", "a3", "a4" }, manager.GetModels().Select(m => m.Name));
        }

        [Fact]
        public void LazyLoaderLoadsTheFirstItemsThenOnDemand()
        {
            var loader = new EqualLengthLazyLoader<string>(2, 10);
            var loaded = new List<string>();
            loader.Loaded += loaded.Add;

            loader.ReplaceBy(new[] { "a", "b", "c", "d" });
            Assert.Equal(new[] { "a", "b" }, loaded);

            Assert.Equal(2, loader.LoadAllModelUntilItem("c"));
            Assert.Equal(new[] { "a", "b", "c" }, loaded);

            loader.EmulateScrollForTests();
            Assert.Equal(new[] { "a", "b", "c", "d" }, loaded);
        }
    }
}
