/*
 * Builds a vertical form from headers, labels, field groups and tables. The CreateChild methods
 * only queue a wrapper per element and return the view for chaining. LoadView later adds the
 * wrapped elements to the panel in queue order, so it has to run after the children are queued.
 * Afterwards the view passes translation, invalidity clearing and scroll events to each wrapper,
 * and only table wrappers act on the scroll events. The quick-link queries walk the loaded panel
 * children rather than the queue, and Dispose releases the width binding and the wrapped tables
 * and field groups.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using UIUtilities.Editors;
using UIUtilities.Fields;
using UIUtilities.Table;
using UIUtilities.Titles;
using Point = System.Windows.Point;

namespace UIUtilities
{
    public class BuilderView : StackPanel, IDisposable
    {
        public BuilderView()
        {
            // The handler returned here is kept so Dispose can pass it to
            // WpfExtensions.UnbindAutoSize.
            AutoWidthHandler = this.BindAutoMaxWidth(0);
            Orientation = Orientation.Vertical;
            BuilderViewChildren = new List<IChildBuilderView>();
        }

        private List<IChildBuilderView> BuilderViewChildren { get; set; }

        private SizeChangedEventHandler AutoWidthHandler { get; }

        /// <summary>
        /// Each CreateChild call appends to BuilderViewChildren, whose order becomes the order on
        /// screen.
        /// </summary>
        public virtual BuilderView CreateChildHeader(FormHeader header)
        {
            BuilderViewChildren.Add(new WithHeader(header));
            return this;
        }

        public virtual BuilderView CreateChildLabel(FormLabel label)
        {
            BuilderViewChildren.Add(new WithLabel(label));
            return this;
        }

        public virtual BuilderView CreateChild(FormTable table)
        {
            BuilderViewChildren.Add(new WithFormTable(table));
            return this;
        }

        public virtual BuilderView CreateChild(FormFields fields)
        {
            BuilderViewChildren.Add(new WithFormFields(fields));
            return this;
        }

        /// <summary>
        /// Adds each wrapper's element in queue order; only the first one gets OffsetFirstChild as
        /// its top margin.
        /// </summary>
        public void LoadView()
        {
            var isTheFirst = true;
            foreach (var builderViewChild in BuilderViewChildren)
            {
                // Example: three queued children get top margins of 40, 55 and 55.
                Children.Add(builderViewChild.LoadElementView().SetTopMargin(isTheFirst ? Constants.OffsetFirstChild : Constants.OffsetBetweenChildren));
                isTheFirst = false;
            }
        }

        public void HideInvalidityIndicators()
        {
            foreach (var builderViewChild in BuilderViewChildren)
            {
                builderViewChild.HideInvalidityIndicators();
            }
        }

        /// <summary>
        /// Each wrapper type has its own Translate, and only field groups receive
        /// fieldLinkerTranslations.
        /// </summary>
        public void TranslateView(
            string language = null,
            bool shouldValidateMissingTranslation = false,
            Dictionary<string, Dictionary<string, string>> fieldLinkerTranslations = null)
        {
            foreach (var builderViewChild in BuilderViewChildren)
            {
                switch (builderViewChild)
                {
                    case WithHeader headerWrapper:
                        headerWrapper.Translate(language, shouldValidateMissingTranslation);
                        break;
                    case WithLabel labelWrapper:
                        labelWrapper.Translate(language, shouldValidateMissingTranslation);
                        break;
                    case WithFormFields fieldWrapper:
                        fieldWrapper.Translate(language, shouldValidateMissingTranslation, fieldLinkerTranslations);
                        break;
                    case WithFormTable tableWrapper:
                        tableWrapper.Translate(language, shouldValidateMissingTranslation);
                        break;
                }
            }
        }

        /// <summary>
        /// Every child gets the event; header, label and field wrappers ignore it, and tables pass
        /// it to their staging-area handler.
        /// </summary>
        public void HandleScrolled(object scrollView, ScrollChangedEventArgs e)
        {
            foreach (var builderViewChild in BuilderViewChildren)
            {
                builderViewChild.HandleScrolled(scrollView, e);
            }
        }

        /// <summary>
        /// Like HandleScrolled, this is sent to every child, and only table wrappers act on it.
        /// </summary>
        public void HandleReleaseMouseCapture()
        {
            foreach (var builderViewChild in BuilderViewChildren)
            {
                builderViewChild.HandleReleaseMouseCapture();
            }
        }

        public void HandleSaveOtherAxisOffset(Point point)
        {
            foreach (var builderViewChild in BuilderViewChildren)
            {
                builderViewChild.HandleSaveOtherAxisOffset(point);
            }
        }

        public void HandleOtherAxisScrolled(double delta, DraggableScrollingEventArgs draggableScrollingEventArgs)
        {
            foreach (var builderViewChild in BuilderViewChildren)
            {
                // The child call is the left operand of ||, so every child is still called after
                // one has handled the delta. IsHandled can only go from false to true: true from
                // the first table stays true when the second returns false.
                draggableScrollingEventArgs.IsHandled = builderViewChild.HandleOtherAxisScrolled(delta) || draggableScrollingEventArgs.IsHandled;
            }
        }

        /// <summary>
        /// Reads the panel's Children, so it returns false before LoadView. It returns true at the
        /// first unhidden header, or at the first table that checkIfTableIsHidden reports as shown
        /// and that has row group cells.
        /// </summary>
        public bool HasVisibleHeadersOrTableRowgroups(Func<string, bool> checkIfTableIsHidden)
        {
            foreach (UIElement child in Children)
            {
                if (child is FormHeader { IsHidden: false })
                {
                    return true;
                }

                if (child is FormTable table)
                {
                    if (!checkIfTableIsHidden(table.TableId) && table.RowGroupCells.Count > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same visibility test as HasVisibleHeadersOrTableRowgroups and returns entries
        /// in on-screen order: one per unhidden header, and one grouped entry per shown table
        /// holding a link for each row group.
        /// </summary>
        public List<QuickLinkInfo> GetQuickLinkInfos(Func<string, bool> checkIfTableIsHidden)
        {
            var quickLinkInfos = new List<QuickLinkInfo>();
            foreach (UIElement child in Children)
            {
                if (child is FormHeader { IsHidden: false } header)
                {
                    var linkInfo = new QuickLinkInfo
                    {
                        Text = header.Text,
                        VisualElement = child,
                    };
                    quickLinkInfos.Add(linkInfo);
                }

                if (child is FormTable table)
                {
                    if (!checkIfTableIsHidden(table.TableId) && table.RowGroupCells.Count > 0)
                    {
                        var rowGroupInfos = new FormTableQuickLinkInfo
                        {
                            VisualElement = child,
                        };
                        foreach (var rowGroup in table.RowGroupCells)
                        {
                            // Null row groups are skipped, so a table whose row group cells are
                            // all null still gets an entry, with an empty RowGroupInfos list.
                            if (rowGroup == null)
                            {
                                continue;
                            }

                            var rowGroupLinkInfo = new QuickLinkInfo
                            {
                                Text = rowGroup.Text,
                                VisualElement = rowGroup.Caption,
                            };
                            rowGroupInfos.RowGroupInfos.Add(rowGroupLinkInfo);
                        }

                        quickLinkInfos.Add(rowGroupInfos);
                    }
                }
            }

            return quickLinkInfos;
        }

        /// <summary>
        /// Header and label wrappers dispose nothing. Clearing the list means later translate,
        /// scroll and invalidity calls find no children to visit.
        /// </summary>
        public void Dispose()
        {
            WpfExtensions.UnbindAutoSize(AutoWidthHandler);
            BuilderViewChildren.ForEach((b) => b.Dispose());
            BuilderViewChildren.Clear();
        }
        
        /// <summary>
        /// The contract each queued child follows, which lets BuilderView forward events without
        /// knowing the element type.
        /// </summary>
        internal interface IChildBuilderView : IDisposable
        {
            FrameworkElement LoadElementView();

            void HandleScrolled(object scrollView, ScrollChangedEventArgs e);

            void HandleReleaseMouseCapture();

            void HandleSaveOtherAxisOffset(Point point);

            bool HandleOtherAxisScrolled(double delta);

            void HideInvalidityIndicators();
        }

        /// <summary>
        /// Headers only show themselves, hide indicators and translate; their scroll handlers do
        /// nothing and HandleOtherAxisScrolled reports false.
        /// </summary>
        private class WithHeader : IChildBuilderView
        {
            public WithHeader(FormHeader header)
            {
                FormHeader = header;
            }

            private FormHeader FormHeader { get; }

            public FrameworkElement LoadElementView()
            {
                return FormHeader;
            }

            public void HideInvalidityIndicators()
            {
                FormHeader.HideInvalidityIndicators();
            }

            public void Translate(string language, bool shouldValidateMissingTranslation = false)
            {
                FormHeader.Translate(language, shouldValidateMissingTranslation);
            }

            public bool HandleOtherAxisScrolled(double delta)
            {
                return false;
            }

            public void HandleScrolled(object scrollView, ScrollChangedEventArgs e)
            {
            }

            public void HandleReleaseMouseCapture()
            {
            }

            public void HandleSaveOtherAxisOffset(Point point)
            {
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Same shape as WithHeader, wrapping a FormLabel.
        /// </summary>
        private class WithLabel : IChildBuilderView
        {
            public WithLabel(FormLabel label)
            {
                FormLabel = label;
            }

            private FormLabel FormLabel { get; }

            public FrameworkElement LoadElementView()
            {
                return FormLabel;
            }

            public void HideInvalidityIndicators()
            {
                FormLabel.HideInvalidityIndicators();
            }

            public void Translate(string language, bool shouldValidateMissingTranslation = false)
            {
                FormLabel.Translate(language, shouldValidateMissingTranslation);
            }

            public bool HandleOtherAxisScrolled(double delta)
            {
                return false;
            }

            public void HandleScrolled(object scrollView, ScrollChangedEventArgs e)
            {
            }

            public void HandleReleaseMouseCapture()
            {
            }

            public void HandleSaveOtherAxisOffset(Point point)
            {
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Routes each scroll-related call to the table's staging-area handlers and disposes the
        /// table along with the view.
        /// </summary>
        private class WithFormTable : IChildBuilderView
        {
            public WithFormTable(FormTable table)
            {
                FormTable = table;
            }

            private FormTable FormTable { get; set; }

            public FrameworkElement LoadElementView()
            {
                return FormTable;
            }

            public void HideInvalidityIndicators()
            {
                FormTable.HideInvalidityIndicators();
            }

            public void Translate(string language = null, bool shouldValidateMissingTranslation = false)
            {
                FormTable.Translate(language, shouldValidateMissingTranslation);
            }

            public void HandleScrolled(object scrollView, ScrollChangedEventArgs e)
            {
                FormTable.HandleStagingAreaScrolled(scrollView, e);
            }

            public void HandleReleaseMouseCapture()
            {
                FormTable.HandleStagingAreaReleaseMouseCapture();
            }

            public void HandleSaveOtherAxisOffset(Point point)
            {
                FormTable.HandleStagingAreaSaveOtherAxisOffset(point);
            }

            public bool HandleOtherAxisScrolled(double delta)
            {
                return FormTable.HandleStagingAreaOtherAxisScrolled(delta);
            }

            public void Dispose()
            {
                FormTable.Dispose();
            }
        }

        private class WithFormFields : IChildBuilderView
        {
            public WithFormFields(FormFields fields)
            {
                FormFields = fields;
            }

            private FormFields FormFields { get; set; }

            public FrameworkElement LoadElementView()
            {
                // BuilderView reaches the overload below only through this parameterless form,
                // which passes a null language.
                return LoadElementView(null);
            }

            public FrameworkElement LoadElementView(string language)
            {
                // Each call renders the field group before returning it.
                FormFields.Render(language);
                return FormFields;
            }

            public void HideInvalidityIndicators()
            {
                // For each field, clears the editor's indicator when the editor derives from
                // EditorBase, and removes whatever highlight is current, by its type.
                FormFields.Fields.ForEach(field =>
                {
                    if (field.Editor is EditorBase editorBase)
                    {
                        editorBase.HideInvalidityIndicator();
                    }

                    if (field.HighlightManager.Current != null)
                    {
                        field.HighlightManager.Remove(field.HighlightManager.Current.HighlightType);
                    }
                });
            }

            public void Translate(string language = null, bool shouldValidateMissingTranslation = false,
                Dictionary<string, Dictionary<string, string>> fieldLinkerTranslations = null)
            {
                FormFields.Translate(language, shouldValidateMissingTranslation, fieldLinkerTranslations);
            }

            public void HandleScrolled(object scrollView, ScrollChangedEventArgs e)
            {
            }

            public void HandleReleaseMouseCapture()
            {
            }

            public void HandleSaveOtherAxisOffset(Point point)
            {
            }

            public bool HandleOtherAxisScrolled(double delta)
            {
                return false;
            }

            public void Dispose()
            {
                FormFields.Dispose();
            }
        }

        /// <summary>
        /// Top margins used by LoadView: 40 above the first child and 55 above each later one.
        /// </summary>
        private static class Constants
        {
            public const int OffsetBetweenChildren = 55;
            public const int OffsetFirstChild = 40;
        }
    }
}
