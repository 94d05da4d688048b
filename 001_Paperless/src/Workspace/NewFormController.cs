/*
 * Provides a searchable list of form templates that the user can pick to start a new form, with a
 * search box and suggested tag chips that narrow the list. The constructor builds the search row
 * and loads the template cache through UpdateTemplates. ConfigureListController then adds the list
 * and does the first filtering, and it must run before anything that reaches FilterFormList,
 * because that method populates the list controller it creates. AddOrUpdateTemplate,
 * RemoveTemplate and UpdateTemplates edit CachedTemplates and raise NeedRefresh, while
 * FilterFormList rebuilds the visible list from the cache and clears the flag.
 */
using ParkFramework;
using Obberio.Models;
using Obberio.Properties;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using UIUtilities;
using UIUtilities.TagComponents;
using UIUtilities.Workspace;

namespace Obberio.Workspace;

public class NewFormController : Grid
{
    #region Events
    /// <summary>
    /// Raised with the template id when the user picks a list cell.
    /// </summary>
    public event Action<string> ElementSelected;
    #endregion

    #region Private properties
    /// <summary>
    /// Id of the last picked template; UpdateLastSelectedTemplate reloads that entry from the full
    /// model and then resets it to null.
    /// </summary>
    private string LastElementIdSelected { get; set; }
    private DockPanel SearchTextField { get; set; }
    private Border SearchTextFieldWrapper { get; set; }
    private BasicTextBox SearchTextBox { get; set; }
    private string SearchText
    {
        get
        {
            return SearchTextBox.Text;
        }
        set
        {
            SearchTextBox.Text = value;
        }
    }
    private Border SearchIcon { get; set; }
    private BasicButton ClearButton { get; set; }
    protected ListController<EscapedElement> SearchListController { get; private set; }
    private TagContainerController SuggestedTagContainer { get; set; }
    /// <summary>
    /// Template entries sorted by name, from which every filtering pass starts; UpdateTemplates
    /// reuses these instances so their references stay stable between refreshes.
    /// </summary>
    protected List<EscapedElement> CachedTemplates { get; set; }
    private Rectangle TagShadow { get; set; }
    #endregion

    #region Public properties
    public int TemplateCount
    {
        get
        {
            return this.CachedTemplates.Count;
        }
    }
    /// <summary>
    /// Set by each path that changes the cache, and cleared only by FilterFormList once the list
    /// has been repopulated.
    /// </summary>
    protected bool NeedRefresh { get; set; }
    private bool CheckLimitedTagsOnFormModel { get; set; }
    private string FormInstanceToIgnore { get; set; }
    private IEnumerable<string> SuggestedTags { get; set; }
    #endregion

    #region Public methods
    public IEnumerable<string> GetTagsInSuggestedTagContainer()
    {
        return SuggestedTagContainer.TagTitles;
    }

    #region Constructors
    /// <summary>
    /// CachedTemplates must exist before InitNewFormController runs, because that method ends with
    /// UpdateTemplates, which copies and reads the cache; a null tag list becomes empty so AddTags
    /// gets a sequence.
    /// </summary>
    public NewFormController(string formInstanceToIgnore, IEnumerable<string> suggestedTags, bool checkLimitedTagsOnFormModel)
    {
        CachedTemplates = new();
        CheckLimitedTagsOnFormModel = checkLimitedTagsOnFormModel;
        FormInstanceToIgnore = formInstanceToIgnore;
        SuggestedTags = suggestedTags ?? Enumerable.Empty<string>();
        InitNewFormController();
    }
    #endregion

    /// <summary>
    /// Builds two rows: the search bar with its fixed height in row 0 and the template list filling
    /// the rest in row 1. Controls docked right are laid out from the edge inwards, so the clear
    /// button sits left of the tag chips, and the text box, added last, takes the remaining width.
    /// </summary>
    public void InitNewFormController()
    {
        Background = Brushes.White;
        RowDefinitions.Add(new()
        {
            Height = new(Constants.SearchHeight)
        });
        RowDefinitions.Add(new()
        {
            Height = new(1, GridUnitType.Star)
        });
        // Search text input
        SearchTextFieldWrapper = new()
        {
            BorderThickness = new(0, 0, 0, 1),
            BorderBrush = new SolidColorBrush(Color.FromArgb(76, 0, 0, 0)),
            MinWidth = 230
        };
        this.AddChild(SearchTextFieldWrapper);
        SearchTextField = new()
        {
            Height = Constants.SearchHeight
        };
        SearchTextFieldWrapper.Child = SearchTextField;
        // Magnify icon
        SearchIcon = new();
        SearchIcon.SetIcon(Fa.Solid.Magnifyingglass, 18, Color.FromRgb(170, 170, 170));
        SearchIcon.VerticalAlignment = VerticalAlignment.Center;
        // ScaleX of -1 mirrors the icon horizontally, and CenterX 9 is half of the 18-pixel icon
        // size, so the glyph flips in place instead of shifting left.
        SearchIcon.RenderTransform = new ScaleTransform() { ScaleX = -1, ScaleY = 1, CenterX = 9 };
        SearchIcon.Margin = new(10, 0, 10, 0);
        SearchTextField.AddChild(SearchIcon, Dock.Left);
        SuggestedTagContainer = new(false, false, false) { Panel = { Margin = new(0, 0, 5, 5) } };
        // Removing a suggested tag widens the result set, so the list is refiltered, and the
        // shadow check is given the removed chip so it can subtract that chip's width.
        SuggestedTagContainer.TagRemoved += (tagView) =>
        {
            FilterFormList();
            RefreshTagShadowVisibility(tagView);
        };
        SuggestedTagContainer.AddTags(SuggestedTags);
        SuggestedTagContainer.Panel.MaxWidth = Constants.MaxTagLabelWidth;

        SearchTextField.AddChild(SuggestedTagContainer.Panel, Dock.Right);

        var imageBrush = new ImageBrush();
        var assemblyName = typeof(Popover).Assembly.GetName().Name;
        imageBrush.ImageSource = new BitmapImage(new System.Uri("Images/WhiteShadow_RightToLeft.png".ToResourceUri(assemblyName)));

        // Fading overlay on the right edge of the tag chips that shows when they reach their
        // maximum width; it is 1 pixel shorter than the search row (45 - 1 = 44) so the wrapper's
        // bottom border stays visible, and it ignores hit testing so clicks pass to the chips
        // below.
        TagShadow = new()
        {
            Width = 15,
            HorizontalAlignment = HorizontalAlignment.Right,
            Fill = imageBrush,
            VerticalAlignment = VerticalAlignment.Top,
            Height = Constants.SearchHeight - 1,
            IsHitTestVisible = false
        };
        this.AddChild(TagShadow);

        ClearButton = new()
        {
            Icon = Fa.Solid.Xmark,
            IconSize = 14,
            Visibility = Visibility.Hidden,
            ForegroundColor = Colors.White,
            BackgroundColor = Color.FromRgb(170, 170, 170),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new(5, 0, 5, 0),
            CornerRadius = new(10),
            Padding = new(4, 3, 4, 3)
        };
        ClearButton.Tapped += ClearButtonTapped;
        SearchTextField.AddChild(ClearButton.Element, Dock.Right);

        SearchTextBox = new BasicTextBox
        {
            PlaceholderText = Obberio.Properties.Resources.Search,
            TextAlignment = TextAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            BorderThickness = new(0),
            FontSize = 14
        };
        SearchTextBox.TextChanged += HandleTextEditingChanged;
        SearchTextField.Children.Add(SearchTextBox);

        UpdateTemplates();
    }

    private void HandleTextEditingChanged(object sender, EventArgs e)
    {
        // The clear button is hidden for an empty text and shown as soon as any text is typed.
        ClearButton.Visibility = this.SearchTextBox.Text.IsNullOrEmpty() ? Visibility.Hidden : Visibility.Visible;
        HandleSearchTextFieldEditingChanged(sender, e);
    }

    /// <summary>
    /// With no argument the panel's current rendered width is used. When a chip is being removed,
    /// that chip's width is subtracted first: a 300-pixel panel losing a 50-pixel chip gives 250,
    /// which is below the 270 maximum, so the shadow is hidden.
    /// </summary>
    private void RefreshTagShadowVisibility(CriteriaView tagToRemove = null)
    {
        var tagWidth = tagToRemove != null ? SuggestedTagContainer.Panel.RenderSize.Width - tagToRemove.RenderSize.Width : this.SuggestedTagContainer.Panel.RenderSize.Width;

        TagShadow.Visibility = tagWidth >= this.SuggestedTagContainer.Panel.MaxWidth ? Visibility.Visible : Visibility.Hidden;

    }

    /// <summary>
    /// Creates the list through the overridable factory, places it in row 1 and fills it once from
    /// the cache.
    /// </summary>
    public void ConfigureListController()
    {
        SearchListController = CreateListController();
        SearchListController.Width = Constants.ModalWidth;
        SearchListController.CellSelected += SearchListControllerCellSelected;
        this.AddChild(SearchListController, 1, 0);
        FilterFormList();
    }

    /// <summary>
    /// Subclasses can return a list controller with a different cell type; the default uses
    /// CellWithTag at the modal width and cell height.
    /// </summary>
    protected virtual ListController<EscapedElement> CreateListController()
    {
        return new ListController<NewFormController.CellWithTag, EscapedElement>(Constants.ModalWidth, Constants.CellHeight);
    }

    public void FocusSearchField()
    {
        SearchTextBox.Focus();
    }

    /// <summary>
    /// Clears the search and refilters when a pick was just processed, when the cache changed, or
    /// when leftover search text would hide entries; otherwise the current list is kept and only
    /// scrolled back to the top.
    /// </summary>
    public virtual void Initialize()
    {
        if (UpdateLastSelectedTemplate() || this.NeedRefresh || !SearchText.IsNullOrEmpty())
        {
            SearchTextBox.Clear();
            FilterFormList();
        }
        else
        {
            SearchListController.GoToTop();
        }
    }

    /// <summary>
    /// Refilters only when a previously picked template had to be reloaded.
    /// </summary>
    public void OnEnter()
    {
        if (UpdateLastSelectedTemplate())
        {
            FilterFormList();
        }
    }

    #region Override
    protected override void OnRender(DrawingContext context)
    {
        base.OnRender(context);
        // Re-evaluated on each render because the chip panel's width is only known after layout.
        RefreshTagShadowVisibility();
    }
    #endregion

    /// <summary>
    /// Replaces the cached entry of the last picked template with one built from the full model, at
    /// the same index so the name order stays unchanged. It returns true whenever a pick was
    /// pending, even if that id is no longer in the cache.
    /// </summary>
    protected virtual bool UpdateLastSelectedTemplate()
    {
        if (LastElementIdSelected is not null)
        {
            int lastCreatedTemplateIndex = CachedTemplates.IndexOf(c => c.Id == LastElementIdSelected);

            if (lastCreatedTemplateIndex != -1)
            {
                var templateModel = Park.Get<TemplateModel>(LastElementIdSelected);
                CachedTemplates.RemoveAt(lastCreatedTemplateIndex);
                CachedTemplates.Insert(lastCreatedTemplateIndex, CreateEscapedElement(templateModel));
            }
            LastElementIdSelected = null;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds the cache from the lite template list. A template is kept when the user can access
    /// its tags or, if CheckLimitedTagsOnFormModel is set, when any form found under the key pair
    /// (false.ToString(), template id), other than FormInstanceToIgnore, has tags the user can
    /// access.
    /// </summary>
    public virtual void UpdateTemplates()
    {
        IEnumerable<TemplateModelLite> accessibleTemplates = ViewContainer.TemplatesLite.Peek().Where(t => ApplicationProvider.Instance.CurrentWorkspaceManager.User.HasAccessToTags(t.Tags) || CheckLimitedTagsOnFormModel && ViewContainer.FormsLiteByIsArchivedAndTemplateId.Peek(new string[] { false.ToString(), t.TemplateId }).Any(f => f.Id != FormInstanceToIgnore && ApplicationProvider.Instance.CurrentWorkspaceManager.User.HasAccessToTags(f.Tags)));
        List<EscapedElement> templates = new();
        Dictionary<string, DateTime> blockRefreshAddedTemplates;
        Dictionary<string, DateTime> blockRefreshRemovedTemplates;

        // The shared added and removed template maps are copied under the lock, so the loops below
        // read a fixed snapshot.
        lock (ApplicationProvider.Instance.BlockRefreshTemplateLock)
        {
            // Copy the content in case it changes in the middle of the process
            blockRefreshAddedTemplates = new Dictionary<string, DateTime>(ApplicationProvider.Instance.BlockRefreshAddedTemplates);
            blockRefreshRemovedTemplates = new Dictionary<string, DateTime>(ApplicationProvider.Instance.BlockRefreshRemovedTemplates);
        }

        // Make a copy of the actual for speed up when searching for existing item
        List<EscapedElement> cachedTemplatesCopy = new List<EscapedElement>(CachedTemplates);

        // Add the newly created templates, they are not yet in the list of templates
        foreach (string templateId in blockRefreshAddedTemplates.Keys)
        {
            // Search in the copy
            EscapedElement escapedElement = cachedTemplatesCopy.FirstOrDefault(t => t.Id == templateId);

            // Templates in the added map are loaded from the full model when they are not cached
            // yet, and they skip the access filter above.
            if (escapedElement is null)
            {
                escapedElement = CreateEscapedElement(Park.Get<TemplateModel>(templateId));
            }

            templates.Add(escapedElement);
        }

        foreach (TemplateModelLite templateModel in accessibleTemplates)
        {
            string templateId = templateModel.TemplateId;

            // Make sure the template has not been created or deleted in the meantime
            if (!blockRefreshAddedTemplates.ContainsKey(templateId) && !blockRefreshRemovedTemplates.ContainsKey(templateId))
            {
                string templateName = ApplicationProvider.Instance.CurrentWorkspaceManager.GetTranslatedName(templateModel.Name, templateModel.FormNameTranslations);
                // Search in the copy
                EscapedElement element = cachedTemplatesCopy.FirstOrDefault(c => c.Id == templateId);

                if (element is null)
                {
                    element = new(templateModel.TemplateId, templateName, templateModel.Tags, false);
                    NeedRefresh = true;
                }
                else
                {
                    // Existing entries are changed in place; because the copy shares references
                    // with CachedTemplates, these edits are visible in the cache at once.
                    if (!element.Tags.ScrambledEquals(templateModel.Tags))
                    {
                        element.SetTags(templateModel.Tags);
                        NeedRefresh = true;
                    }
                    if (element.Name != templateName)
                    {
                        element.SetName(templateName);
                        NeedRefresh = true;
                    }
                }
                templates.Add(element);
            }
        }

        // Sorting happens after both loops, so templates added first still end up in name order.
        templates.Sort(f => f.Name);

        // Even without field changes, a different membership or order than the previous cache
        // counts as a change; for example, a template that lost access drops out and makes the two
        // sequences differ.
        if (!NeedRefresh && !templates.SequenceEqual(cachedTemplatesCopy))
        {
            NeedRefresh = true;
        }

        // The cache is replaced only when something changed, and this also covers a NeedRefresh
        // raised earlier by AddOrUpdateTemplate or RemoveTemplate.
        if (NeedRefresh)
        {
            CachedTemplates.Clear();
            CachedTemplates.AddRange(templates);
        }
    }

    /// <summary>
    /// A new id is appended and the whole cache is re-sorted by name; a known id is updated in
    /// place. The list itself is not refiltered here, only flagged for the next Initialize.
    /// </summary>
    public void AddOrUpdateTemplate(string templateId)
    {
        var templateModel = Park.Get<TemplateModel>(templateId);
        var element = CachedTemplates.FirstOrDefault(f => f.Id == templateId);

        if (element is null)
        {
            CachedTemplates.Add(CreateEscapedElement(templateModel));
            CachedTemplates.Sort(c => c.Name);
        }
        else
        {
            string templateName = ApplicationProvider.Instance.CurrentWorkspaceManager.GetTranslatedName(templateModel.Name, templateModel.FormNameTranslations);

            if (element.Name != templateName)
            {
                element.SetName(templateName);
            }

            if (!element.Tags.ScrambledEquals(templateModel.Tags))
            {
                element.SetTags(templateModel.Tags);
            }
        }

        // We always need to refresh the display to reload the translation of the template name and the check access to the template tags
        NeedRefresh = true;
    }

    /// <summary>
    /// Unknown ids are ignored, but the refresh flag is still raised.
    /// </summary>
    public void RemoveTemplate(string templateId)
    {
        var deletedTemplate = CachedTemplates.FirstOrDefault(f => f.Id == templateId);

        if (deletedTemplate is not null)
        {
            CachedTemplates.Remove(deletedTemplate);
        }

        // We always need to refresh the display to reload the translation of the template name and the check access to the template tags
        NeedRefresh = true;
    }

    /// <summary>
    /// Builds an entry from the full model, using the workspace's translated name and a copy of the
    /// tags as an array; entries created here are never marked as new.
    /// </summary>
    private EscapedElement CreateEscapedElement(TemplateModel templateModel)
    {
        var templatenName = ApplicationProvider.Instance.CurrentWorkspaceManager.GetTranslatedName(templateModel.Name, templateModel.FormNameTranslations);
        return new EscapedElement(templateModel.TemplateId, templatenName, templateModel.Tags.ToArray(), false);
    }
    #endregion

    #region Private methods

    #region Event callbacks
    private void SearchListControllerCellSelected(EscapedElement model)
    {
        // Update LastElementIdSelected so we can update the last selected template later on
        LastElementIdSelected = model.Id;
        ElementSelected.Execute(model.Id);
    }
    private void HandleSearchTextFieldEditingChanged(object sender, EventArgs e)
    {
        FilterFormList();
    }
    private void ClearButtonTapped(BasicButton obj)
    {
        SearchText = string.Empty;
        FilterFormList();
    }
    #endregion

    /// <summary>
    /// First keeps templates that carry every suggested tag: the distinct overlap must equal the
    /// number of chips, so chips {A, B} keep a template tagged {A, B, C} (overlap 2) and drop one
    /// tagged {A} (overlap 1). The search text is then lowercased and stripped of accents before it
    /// goes to the search engine together with the tag-filtered entries.
    /// </summary>
    private void FilterFormList()
    {
        IEnumerable<EscapedElement> templateToFilter;

        if (GetTagsInSuggestedTagContainer().Any())
        {
            var tagsCount = GetTagsInSuggestedTagContainer().Count();
            templateToFilter = CachedTemplates.Where(t => t.Tags.Intersect(GetTagsInSuggestedTagContainer()).Count() == tagsCount);
        }
        else
        {
            templateToFilter = CachedTemplates;
        }

        if (!SearchText.IsNullOrEmpty())
        {
            var newFormList = SearchEngine.MultiSearchTerms(SearchText.RemoveAccents().ToLower(), templateToFilter).Cast<EscapedElement>();
            SearchListController.Populate(newFormList);
        }
        else
        {
            // Materialised with ToArray, so the list receives a fixed snapshot of the deferred tag
            // query.
            SearchListController.Populate(templateToFilter.ToArray());
        }

        this.NeedRefresh = false;
    }
    #endregion

    #region Cell
    /// <summary>
    /// List cell showing the template name over a full-width label, with a fading shadow in a fixed
    /// 35-pixel right column that hides overflowing text.
    /// </summary>
    public class CellWithTag : ListControllerCell<EscapedElement>
    {
        /// <summary>
        /// The gray passed to the base class is used by the cell's darker state, and the shadow
        /// image is swapped to match it.
        /// </summary>
        public CellWithTag() : base(Color.FromRgb(204, 204, 204))
        {
            ColumnDefinitions.Add(new()
            {
                Width = new(1, GridUnitType.Star)
            });
            ColumnDefinitions.Add(new()
            {
                Width = new(35)
            });
            Height = NewFormController.Constants.CellHeight;

            Label = new()
            {
                FontSize = 16,
                VerticalAlignment = VerticalAlignment.Center,
                MaxHeight = 20,
                Margin = new(10, 0, 0, 0)
            };
            this.AddChild(Label, 0, 0, 1, 2); // Takes two columns so the text will be cut into centered instead of being centered in the first column with a width of 35px

            Border cellContainer = new()
            {
                BorderThickness = new(0, 0, 0, 1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(50, 0, 0, 0))
            };
            // Background
            this.AddChild(cellContainer, 0, 0, int.MaxValue, int.MaxValue, 2);

            var assemblyName = typeof(Popover).Assembly.GetName().Name;
            GrayShadow = new();
            GrayShadow.ImageSource = new BitmapImage(new System.Uri("Images/Gray204Shadow_RightToLeft.png".ToResourceUri(assemblyName)));

            WhiteShadow = new();
            WhiteShadow.ImageSource = new BitmapImage(new System.Uri("Images/WhiteShadow_RightToLeft.png".ToResourceUri(assemblyName)));

            ShadowContainer = new Rectangle()
            {
                Width = Constants.ShadowWidth,
                Fill = WhiteShadow
            };
            // The shadow spans all rows of the right column and ignores hit testing, so clicks on
            // it still select the cell.
            this.AddChild(ShadowContainer, 0, 1, int.MaxValue, 1, 1);
            ShadowContainer.IsHitTestVisible = false;

            this.SwitchingToDarkerColor += HandleSwitchingToDarkerColor;
            this.SwitchingToNormalColor += HandleSwitchingToNormalColor;

            Cursor = Cursors.Hand;
        }
        private TextBlock Label { get; set; }
        private TagContainerController TagsContainer { get; set; }
        protected ImageBrush WhiteShadow { get; }
        private ImageBrush GrayShadow { get; }
        protected Rectangle ShadowContainer { get; }

        #region Public proeprties
        /// <summary>
        /// Tagged templates get two star rows split 40:60, with the name in the upper row and the
        /// chips in the lower row spanning both columns. Chip height is a third of the cell height
        /// (63 / 3 = 21), and the chip panel is limited to 500 - 2 × 6 = 488 pixels.
        /// </summary>
        public override EscapedElement Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                base.Model = value;
                Label.Text = value.Name;
                if (Model.Tags.Any())
                {
                    RowDefinitions.Add(new()
                    {
                        Height = new(60 - 20, GridUnitType.Star)
                    });

                    RowDefinitions.Add(new()
                    {
                        Height = new(60, GridUnitType.Star)
                    });

                    TagsContainer = new(false, false, true, new TagView.TagViewProperties(CriteriaView.Constants.DefaultMargin, NewFormController.Constants.CellHeight / 3, CriteriaView.Constants.FontSize, new(4, 0, 0, 0)), true);
                    TagsContainer.Panel.VerticalAlignment = VerticalAlignment.Center;
                    TagsContainer.Panel.MaxHeight = 30;
                    TagsContainer.Panel.MaxWidth = NewFormController.Constants.ModalWidth - (2 * Constants.TagContainerHorizontalMargin);
                    this.AddChild(TagsContainer.Panel, 1, 0, 1, 2);
                    Label.SetTopMargin(8);
                    TagsContainer.FitTags(Model.Tags.ToList());
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Runs when the cell switches to its darker background, so the shadow fades into the gray
        /// instead of into white.
        /// </summary>
        private void HandleSwitchingToDarkerColor()
        {
            ShadowContainer.Fill = GrayShadow;
        }
        private void HandleSwitchingToNormalColor()
        {
            ShadowContainer.Fill = WhiteShadow;
        }
        #endregion

        public static class Constants
        {
            public const int ShadowWidth = 35;
            public const int TagContainerHorizontalMargin = 6;
        }
    }
    #endregion
    /// <summary>
    /// Shared sizes for the search bar, list width and cell height, also read by CellWithTag.
    /// </summary>
    protected static class Constants
    {
        public const float SearchHeight = 45;
        public const int KeyboardMargins = 22;
        public const int MaxVisibleCell = 8;
        public const int CellBuffer = 1;
        public const float AdditionnalHeightToRemove = 6;
        public static readonly float ModalWidth = 500;
        public static readonly float CellHeight = 63;
        public const int MaxTagLabelWidth = 270;
    }

    /// <summary>
    /// Searchable list entry for one template, holding its display name, its tags and lowercase,
    /// accent-free copies of both.
    /// </summary>
    public class EscapedElement : EscapedItem
    {
        /// <summary>
        /// Name must be set before SetTags, because SetTags builds the combined text from Name.
        /// </summary>
        public EscapedElement(string templateId, string name, string[] tags, bool isNew)
        {
            this.Id = templateId;

            this.Name = name;

            this.IsNew = isNew;

            this.NameEscaped = this.Name.ToLower().RemoveAccents();
            this.SetTags(tags);
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public bool IsNew { get; private set; }

        public string[] Tags { get; private set; }

        public string NameEscaped { get; private set; }

        public string[] TagsEscaped { get; private set; }

        public void SetTags(IEnumerable<string> tags)
        {
            SetTags(tags.ToArray());
        }

        /// <summary>
        /// The text given to Update is the name followed by the tags, separated by spaces:
        /// "Invoice" with tags Sales and EU gives "Invoice Sales EU", and with no tags just
        /// "Invoice".
        /// </summary>
        public void SetTags(string[] tags)
        {
            Tags = tags;
            TagsEscaped = Tags.Select(t => t.RemoveAccents().ToLower()).ToArray();

            Update(Name + (tags.Any() ? " " : string.Empty) + string.Join(" ", tags));
        }

        /// <summary>
        /// Rebuilds the same combined text as SetTags, so the name and the tag text stay in sync;
        /// Tags is never null here because the constructor always sets it.
        /// </summary>
        public void SetName(string name)
        {
            Name = name;
            NameEscaped = Name.ToLower().RemoveAccents();
            Update(Name + (Tags.Any() ? " " : string.Empty) + string.Join(" ", Tags));
        }
    }
}
