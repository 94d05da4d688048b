/*
 * Lays out a set of tag views in a WPF panel and handles adding and removing them. The panel is
 * either a wrapping or a horizontal stack panel, optionally preceded by an AddTagView at child 0
 * for user entry. FitTags rebuilds the panel from a title list using estimated widths and the
 * panel's MaxWidth and MaxHeight; tags that do not fit are counted in a trailing RemainingTagView,
 * and earlier tags are trimmed or dropped to make room for it. Removal can pass through an
 * external confirmation and runs as a queued fade-and-shrink animation on the UI thread.
 */
using Peak.Tools.Logger;
using UIUtilities.TagComponents.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using UIUtilities.Properties;
using Peak.Tools;

namespace UIUtilities.TagComponents
{
    public class TagContainerController
    {
        /// <summary>
        /// Defaults shouldApplyMaxWidth to true and uses no custom tag styling.
        /// </summary>
        public TagContainerController(bool canAddTags, bool canDeleteTags, bool shouldReturnTagOnNextLine) : this(canAddTags, canDeleteTags, true, shouldReturnTagOnNextLine) { }

        public TagContainerController(bool canAddTags, bool canDeleteTags, bool shouldApplyMaxWidth, bool shouldReturnTagOnNextLine) : this(canAddTags, canDeleteTags, shouldApplyMaxWidth, null, shouldReturnTagOnNextLine)
        {

        }
        /// <summary>
        /// Creates a TagContainer that is either a StackPanel or a WrapPanel depending on the value of "shouldReturnTagOnNextLine"
        /// </summary>
        /// <param name="shouldReturnTagOnNextLine">Decides if a StackPanel, which wont change a Tag's position, or a WrapPanel, which will deplace tags to the next line when the width of all tags combined goes over the Panel's width, is used.</param>
        public TagContainerController(bool canAddTags, bool canDeleteTags, bool shouldApplyMaxWidth, TagView.TagViewProperties tagViewProperties, bool shouldReturnTagOnNextLine)
        {
            if (shouldReturnTagOnNextLine)
            {
                // WrapPanel moves tags to a new line once the panel width is used up; the
                // horizontal StackPanel keeps them on one line.
                Panel = new WrapPanel();

            }
            else
            {
                Panel = new StackPanel { Orientation = Orientation.Horizontal };
            }


            Tags = new List<CriteriaView>();
            CanAddTags = canAddTags;
            CanDeleteTags = canDeleteTags;

            if (CanAddTags)
            {
                // Runs before any tag is added, so AddTagView always sits at child index 0 of the
                // panel.
                CreateAddTagView();
            }

            ShouldApplyMaxWidth = shouldApplyMaxWidth;
            TagViewProperties = tagViewProperties;
        }

        public event Action<string> TagAdding;
        public event Action<string, Action, Action> RemoveTagConfirmation;
        public event Action<string> TagRemoving;
        public event Action<TagContainerController> BeginEditing;
        public event Action<CriteriaView> TagRemoved;

        private TagView.TagViewProperties TagViewProperties { get; set; }
        public Panel Panel { get; protected set; }


        /// <summary>
        /// Returns a list of search term suggestions for a given string
        /// </summary>
        /// <returns>The terms.</returns>
        public Func<string, IEnumerable<string>> SearchTerms { get; set; }


        /// <summary>
        /// Gets a value indicating whether or not an AddTagView has been placed in the Panel.
        /// </summary>
        /// <value><c>true</c> if this instance can add tags; otherwise, <c>false</c>.</value>
        public bool CanAddTags { get; protected set; }
        /// <summary>
        /// Gets a value indicating whether or not the user will be able to remove the tags of the Panel
        /// </summary>
        /// <value><c>true</c> if this instance can delete tags; otherwise, <c>false</c>.</value>
        public bool CanDeleteTags { get; protected set; }

        /// <summary>
        /// Holds the tags in creation order; it can differ from Panel.Children after FitTags, since
        /// not every tag is placed in the panel.
        /// </summary>
        private List<CriteriaView> Tags { get; }

        public IEnumerable<string> TagTitles => Tags.Select(t => t.Title);

        AddTagView AddTagView { get; set; }

        bool ShouldApplyMaxWidth { get; set; }

        RemainingTagView RemainingTagLabel { get; set; }

        double LastMaxHeight { get; set; }

        /// <summary>
        /// Creates a tag view and records it in Tags without placing it in the panel; callers
        /// decide whether and where it goes.
        /// </summary>
        TagView AddTag(string tag)
        {


            var control = new TagView(tag, CanDeleteTags, ShouldApplyMaxWidth);

            // Custom properties, when given, override the height and margin set by the TagView
            // constructor, and also set the font size and title margin.
            if (TagViewProperties != null)
            {
                control.Height = TagViewProperties.Height;
                control.Margin = TagViewProperties.Margin;
                control.FontSize = TagViewProperties.FontSize;
                control.TagTitleMargin = TagViewProperties.TitleMargin;
            }

            control.RemoveTapped += HandleRemoveTag;

            Tags.Add(control);

            return control;
        }

        /// <summary>
        /// Appends every tag to the panel with no width fitting.
        /// </summary>
        public void AddTags(IEnumerable<string> tagTitles)
        {

            foreach (var tagTitle in tagTitles)
            {
                var control = AddTag(tagTitle);

                Panel.Children.Add(control);
            }
        }

        /// <summary>
        /// Lays tags out by estimated widths so that they fit within Panel.MaxWidth and MaxHeight,
        /// and reports the ones left over through a count label.
        /// </summary>
        public void FitTags(List<string> tagTitles)
        {
            try
            {
                // Rebuilds only if the titles (compared in order) or the panel's MaxHeight changed
                // since the last fit. LastMaxHeight starts at 0.
                if (!TagTitles.SequenceEqual(tagTitles) || LastMaxHeight != Panel.MaxHeight)
                {
                    LastMaxHeight = Panel.MaxHeight;

                    Panel.Children.Clear();
                    Tags.Clear();

                    // Tracks where the next tag would go: X is the width used on the current line
                    // and Y the top of that line.
                    var insertPosition = new Point(0, 0);

                    // Generate Tags
                    foreach (var title in tagTitles)
                    {
                        AddTag(title);
                    }

                    // Every entry in Tags was just created by AddTag as a TagView, so the cast
                    // holds.
                    foreach (var tag in Tags.Cast<TagView>())
                    {
                        var occupiedTagWidth = tag.EstimatedWidth + tag.Margin.Left + tag.Margin.Right;
                        bool tagFitsOnCurrentLine;
                        if (!TryToFitTag(occupiedTagWidth, insertPosition, out tagFitsOnCurrentLine))
                        {
                            // No room on this line and no room for another line. If more than
                            // MinWidth (27) is left, the tag is shrunk to that space with an
                            // ellipsis and is the last one placed. For example, with MaxWidth 300
                            // and X at 250 the tag gets MaxWidth 50, and X becomes 300. Otherwise
                            // the loop stops without placing it.
                            double availableWidth = Panel.MaxWidth - insertPosition.X;
                            if (availableWidth > TagView.TagViewConstants.MinWidth)
                            {
                                insertPosition.X = Panel.MaxWidth;
                                tag.MaxWidth = availableWidth;
                                tag.SetTextTrimming(TextTrimming.CharacterEllipsis);
                                Panel.Children.Add(tag);
                            }
                            else
                            {
                                // We're done here
                                break;
                            }
                            break;
                        }
                        else
                        {
                            if (tagFitsOnCurrentLine)
                            {
                                insertPosition.X += occupiedTagWidth;
                            }
                            else
                            {
                                // Wraps: the next line starts 5 units below the tag height, and
                                // the tag becomes that line's first occupant.
                                insertPosition.Y += tag.Height + 5;
                                insertPosition.X = occupiedTagWidth;
                            }
                        }
                        Panel.Children.Add(tag);
                    }
                    // Counts the titles that were never placed. For example, 10 titles with 7
                    // placed children give 3, which is shown in the remaining-tags label.
                    var remainingTagsCount = tagTitles.Count - Panel.Children.Count;

                    if (remainingTagsCount > 0)
                    {
                        AddRemainingTagLabel(remainingTagsCount, insertPosition.X);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("An error occured while attempting to fit Tags in the TagContainer", ex);
            }
        }

        /// <summary>
        /// Point is a struct, so this works on a copy and moves nothing. It returns true if the tag
        /// fits on the current line, or if Y is still more than 70 above MaxHeight so a new line
        /// can start. For example, with MaxWidth 300, X 250 and a tag 60 wide, 310 is not below
        /// 300; with Y 0 and MaxHeight 200, 0 &lt; 130, so it wraps.
        /// </summary>
        private bool TryToFitTag(double occupiedTagWidth, Point insertPosition, out bool tagFitsOnCurrentLine)
        {

            // Put on this line
            tagFitsOnCurrentLine = insertPosition.X + occupiedTagWidth < Panel.MaxWidth;
            return tagFitsOnCurrentLine ||
                insertPosition.Y < Panel.MaxHeight - 70;
        }

        private void AddRemainingTagLabel(int remainingTagsCount, double insertWidthPosition)
        {
            try
            {
                // A single label instance is reused across fits, and only its text is updated.
                if (RemainingTagLabel == null)
                {
                    RemainingTagLabel = new RemainingTagView(remainingTagsCount);
                }
                else
                {
                    RemainingTagLabel.SetRemainingTagText(remainingTagsCount);

                }

                var remaininingTagWidth = RemainingTagLabel.EstimatedWidth;
                var childIndexToRemove = Panel.Children.Count - 1;
                // Measures how far the label would reach past MaxWidth if appended at the current
                // X.
                var requiredWidth = insertWidthPosition + RemainingTagLabel.EstimatedWidth - Panel.MaxWidth;
                do
                {

                    var tagToRemove = (TagView)Panel.Children[childIndexToRemove];
                    // Works backward from the last placed tag. If shrinking that tag by the
                    // overflow still leaves more than MinWidth, it is trimmed and the loop ends.
                    // For example, a tag 100 wide with overflow 40 gets MaxWidth 60.
                    if (tagToRemove.EstimatedWidth - requiredWidth > TagView.TagViewConstants.MinWidth)
                    {
                        tagToRemove.MaxWidth = tagToRemove.EstimatedWidth - requiredWidth;
                        tagToRemove.SetTextTrimming(TextTrimming.CharacterEllipsis);
                        break;
                    }
                    // Otherwise the tag is removed and counted as remaining. The freed width plus
                    // its 5-unit gap is credited, and any change in the label's own width from the
                    // new count text is charged back.
                    remainingTagsCount++;
                    requiredWidth -= tagToRemove.EstimatedWidth + 5;
                    Panel.Children.RemoveAt(childIndexToRemove);
                    childIndexToRemove--;

                    RemainingTagLabel.SetRemainingTagText(remainingTagsCount);

                    requiredWidth += RemainingTagLabel.EstimatedWidth - remaininingTagWidth;
                    remaininingTagWidth = RemainingTagLabel.EstimatedWidth;
                } while (requiredWidth > 0);

                Panel.Children.Add(RemainingTagLabel);
            }
            catch (Exception e)
            {
                Logger.Log("Some error occured when attempting to add the RemainingTagLabel", e);
            }
        }

        private void CreateAddTagView()
        {
            AddTagView = new AddTagView();
            AddTagView.TagAdded += HandleTagAdded;
            AddTagView.BeginEditing += () => BeginEditing?.Execute(this);
            AddTagView.SearchTerms += (text) => SearchTerms.Execute(text);
            // Inserted at index 0 so that added tags, placed from index 1, always follow the entry
            // view.
            Panel.Children.Insert(0, AddTagView);
        }

        private void HandleTagAdded(string name)
        {
            HandleTagAdded(name, true);
        }

        /// <summary>
        /// Tags added by the user always show a remove button. TagAdding is raised before the view
        /// is placed.
        /// </summary>
        private void HandleTagAdded(string name, bool animated)
        {
            name = name.Trim();

            var control = new TagView(name, true);
            control.RemoveTapped += HandleRemoveTag;
            TagAdding?.Execute(name);

            // Index 1 puts the newest tag directly after the AddTagView, and inserting at 0 in
            // Tags keeps the list newest-first as well.
            Panel.Children.Insert(1, control);

            Tags.Insert(0, control);

        }

        /// <summary>
        /// Removes the first tag with this title with no confirmation. Unknown titles are ignored.
        /// </summary>
        public void RemoveTag(string title)
        {
            var tag = Tags.FirstOrDefault(t => t.Title == title);
            if (tag == null)
            {
                return;
            }
            HandleRemoveTag(tag, false);
        }

        private void HandleRemoveTag(CriteriaView tagView)
        {
            HandleRemoveTag(tagView, true);
        }

        private void HandleRemoveTag(CriteriaView tagView, bool animated)
        {
            // Ignores views that were already removed or never belonged to this controller.
            if (!Tags.Contains(tagView))
            {
                return;
            }

            Action removingTagConfirmed = () =>
            {
                // The removal is posted at Background priority. Tags changes when the post runs,
                // but the view stays in the panel until the queued animation steps have finished.
                UIThreadHandler.Post(() =>
                {
                    TagRemoving?.Execute(tagView.Title);
                    Tags.Remove(tagView);

                    // Fixes the current rendered width so the width animation to 0 starts from an
                    // actual number.
                    tagView.Width = tagView.ActualWidth;

                    var actionQueue = new ActionQueue();
                    actionQueue.EnqueueAnimateVisibility(0.3, tagView, Visibility.Hidden);
                    actionQueue.EnqueueAnimateDouble(0.3, tagView, FrameworkElement.WidthProperty, 0);
                    actionQueue.Enqueue(() =>
                    {
                        TagRemoved?.Execute(tagView);
                        Panel.Children.Remove(tagView);
                    });
                    // The final queued step raises TagRemoved and then removes the view from the
                    // panel.
                    actionQueue.Run(animated);

                }, DispatcherPriority.Background);
            };

            // Only animated removals that have a subscriber are confirmed. The handler gets the
            // title, the confirm action and a no-op cancel.
            if (animated && RemoveTagConfirmation != null)
            {
                RemoveTagConfirmation?.Execute(tagView.Title, removingTagConfirmed,
                    () => { });
            }
            else
            {
                removingTagConfirmed.Execute();
            }
        }

        public void OnResignEdition()
        {
            AddTagView?.EditingComplete();
        }
    }
}
