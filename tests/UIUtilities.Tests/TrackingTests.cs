using System;
using System.Collections.Generic;
using System.Linq;
using UIUtilities.Limit;
using UIUtilities.TagComponents.Models;
using Obberio.Models.Criteria;

namespace UIUtilities.Tests
{
    public class TrackingTests
    {
        private class Responder : IResponder
        {
            public List<bool> Resigned { get; } = new();
            public void OnResign(bool closeKeyboard) => Resigned.Add(closeKeyboard);
        }

        private class Limit : ILimitView
        {
            public int Closed;
            public void Close() => Closed++;
        }

        [Fact]
        public void HighestPriorityHighlightIsShown()
        {
            HighlightManager.SetHighlightAccess(HighlightType.Generic, true);
            HighlightManager.SetHighlightAccess(HighlightType.MissingTranslation, true);
            HighlightManager.SetHighlightAccess(HighlightType.NavigationTarget, false);
            var shown = new List<string>();
            var manager = new HighlightManager();

            Assert.True(manager.TryAdd(new Highlight(() => shown.Add("+missing"), () => shown.Add("-missing"), HighlightType.MissingTranslation)));
            Assert.True(manager.TryAdd(new Highlight(() => shown.Add("+generic"), () => shown.Add("-generic"))));
            Assert.False(manager.TryAdd(new Highlight(() => shown.Add("+again"), null, HighlightType.Generic)));
            Assert.False(manager.TryAdd(new Highlight(() => shown.Add("+nav"), null, HighlightType.NavigationTarget)));
            Assert.Equal(HighlightType.Generic, manager.Current.HighlightType);

            Assert.True(manager.Remove(HighlightType.Generic));
            Assert.False(manager.Remove(HighlightType.Generic));
            Assert.Equal(new[] { "+missing", "-missing", "+generic", "-generic", "+missing" }, shown);
        }

        [Fact]
        public void FirstResponderAndOpenedLimitViewTrackEachOther()
        {
            var first = new Responder();
            var second = new Responder();
            var changes = new List<IResponder>();
            Action<IResponder> handler = changes.Add;
            FirstResponder.FirstResponderChanged += handler;
            try
            {
                FirstResponder.Current = first;
                FirstResponder.Current = second;
                Assert.Equal(new[] { true }, first.Resigned);
                Assert.Equal(new IResponder[] { first, second }, changes);

                var limit = new Limit();
                OpenedLimitView.Current = limit;
                Assert.Null(FirstResponder.Current);
                Assert.Equal(new[] { true }, second.Resigned);

                OpenedLimitView.CloseCurrent();
                Assert.Equal(1, limit.Closed);
                OpenedLimitView.OnLimitViewDisposed(limit);
                Assert.Null(OpenedLimitView.Current);
            }
            finally
            {
                FirstResponder.FirstResponderChanged -= handler;
                FirstResponder.Current = null;
            }
        }

        [Fact]
        public void CriteriaMatchNameAndEveryTag()
        {
            var tags = new[] { "red", "big" };
            Assert.True(new[] { new Criteria("box", CriteriaType.Name), new Criteria("red", CriteriaType.Tag) }.Match("box", tags));
            Assert.True(new ICriteria[0].Match("box", tags));
            Assert.True(new[] { new Criteria("box", CriteriaType.Name), new Criteria("bag", CriteriaType.Name) }.Match("bag", tags));
            Assert.False(new[] { new Criteria("bag", CriteriaType.Name) }.Match("box", tags));
            Assert.False(new[] { new Criteria("red", CriteriaType.Tag), new Criteria("blue", CriteriaType.Tag) }.Match("box", tags));
            Assert.Throws<ArgumentNullException>(() => new ICriteria[0].Match("box", null));

            var comparer = ICriteriaEqualityComparer.Instance;
            Assert.True(comparer.Equals(new Criteria("red", CriteriaType.Tag), new Criteria("red", CriteriaType.Tag)));
            Assert.False(comparer.Equals(new Criteria("red", CriteriaType.Tag), new Criteria("red", CriteriaType.Name)));
            Assert.Single(new[] { new Criteria("red", CriteriaType.Tag), new Criteria("red", CriteriaType.Tag) }.Distinct(comparer));
        }

        [Fact]
        public void MultiWordSearchKeepsItemsHoldingEveryWord()
        {
            var items = new[] { new Peak.Tools.EscapedItem("Élan Rouge"), new Peak.Tools.EscapedItem("Rouge"), new Peak.Tools.EscapedItem("Bleu élan") };

            var found = Peak.Tools.SearchEngine.MultiSearchTerms("rouge elan", items).Select(i => i.Item);

            Assert.Equal(new[] { "Élan Rouge" }, found);
            Assert.Equal(3, Peak.Tools.SearchEngine.MultiSearchTerms(" ", items).Count());
        }

        [Theory]
        [InlineData(1000, 500, 1115, 1165, 1000, 550)]
        [InlineData(500, 1000, 1115, 1165, 500, 1050)]
        public void ImageContainerFitsTheWindow(double imageWidth, double imageHeight, double windowWidth, double windowHeight, double width, double height)
        {
            Assert.Equal((width, height), ImageViewerHelper.ResizeContainerToFitImageDimensions(imageWidth, imageHeight, windowWidth, windowHeight));
        }
    }
}
