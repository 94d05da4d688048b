/*
 * Lets the user browse a cloud file storage folder tree in a WPF modal and pick documents whose
 * extensions match a given list. LoadFolderHierarchy fetches the starting folder's metadata and
 * builds a FolderContainer: a header cell plus a list of sub-folder and document cells. Tapping a
 * folder pushes the current container onto a stack, loads the child folder in the background and
 * animates into it through a static ActionQueue. The back button pops that stack, or loads the
 * parent folder when the stack is empty. Background loads pass their result through
 * LoadedMetaData, LoadedMetaDataException and a ManualResetEvent that queued steps block on. Multi
 * raises AddTapped with the checked documents and two option flags, while Single raises
 * ItemSelected when a document is tapped; LoadFolderHierarchy must run before any navigation
 * because it sets the storage and the root id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Peak.Tools;
using Obberio.Properties;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Exceptions;
using ParkFramework;
using UIUtilities.Containers;
using UIUtilities;
using UIUtilities.Workspace;

namespace Obberio.Workspace.SelectByFolder;

/// <summary>
/// Base modal for folder-based document selection; subclasses decide how document cells look and
/// what selecting them does.
/// </summary>
public abstract class SelectByFolderController : Grid
{
    #region Events

    /// <summary>
    /// Raised with the failing exception when a folder load fails with, or wrapping, a
    /// CloudFileStorageException, both for the initial load and for navigation loads.
    /// </summary>
    public event Action<System.Exception> LoadFailed;

    #endregion

    #region Abstracts
    /// <summary>
    /// Builds the cell for one filtered document; both overrides call SetupCell so the cell lands
    /// in SubFolderAndItemCells, which focus lookup and Multi's selection read.
    /// </summary>
    protected abstract CellView CreateDocumentCell(FolderContainer folderContainer, CellView.Type cellType, IMetaData metaData, IMetaData parentMetaData, float offsetY);

    /// <summary>
    /// Runs while CurrentFolderContainer is still the folder being left: in the forward queue
    /// before the wait for loading, and at the end of the back queue before the swap.
    /// </summary>
    protected abstract void CleanUpFolderBeforeChanging();
    #endregion

    #region Properties

    private Grid TopBar { get; set; }
    private TextBlock TitleLabel { get; set; }
    private Grid Content { get; set; }
    private ICloudFileStorage CloudFileStorage { get; set; }
    private BasicButton BackButton { get; set; }
    private BasicButton CloseButton { get; set; }
    /// <summary>
    /// Containers that were current before each forward step; back pops from here. It is empty when
    /// the view was opened below the root, so back must then load the parent itself.
    /// </summary>
    private Stack<FolderContainer> ParentFolderContainers { get; set; }
    /// <summary>
    /// Folder whose list is shown in the content area; null until the initial load completes.
    /// </summary>
    private FolderContainer CurrentFolderContainer { get; set; }
    private string CompanyName { get; set; }
    private string[] Extensions { get; set; }
    private bool ShouldDispose { get; set; }
    private ActivityOverlay ActivityOverlay { get; set; }
    /// <summary>
    /// Containers already built for a tapped folder cell, keyed by the cell instance, so tapping
    /// the same cell again reuses the container instead of fetching the folder again.
    /// </summary>
    private Dictionary<CellView, FolderContainer> FolderContainerByCell { get; set; }
    /// <summary>
    /// Reset when a background load starts and set when it ends, whether it succeeds or fails, so
    /// waiters are always released.
    /// </summary>
    private ManualResetEvent LoadMetaDataMutex { get; set; }
    /// <summary>
    /// Folder names hidden only at the root level; compared against the last path segment of each
    /// sub-folder name.
    /// </summary>
    private IEnumerable<string> RootFoldersToExclude { get; set; }
    private string RootFolderFullPathAsId { get; set; }
    private CellView FocusedCell { get; set; }
    /// <summary>
    /// Static, so animation steps from every instance of this class and its subclasses run one
    /// after another on the same queue.
    /// </summary>
    private static ActionQueue AnimationQueue { get; } = new ActionQueue();
    #endregion

    #region Variables
    /// <summary>
    /// Result of the latest LoadMetaDataAsync; cleared when a load starts and left null when that
    /// load fails.
    /// </summary>
    private IMetaData LoadedMetaData { get; set; }
    private CloudFileStorageException LoadedMetaDataException { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Builds the layout and top bar, then shows a busy overlay that only LoadFolderHierarchy hides
    /// after a successful load.
    /// </summary>
    protected SelectByFolderController(string companyName, string title, string[] extensions)
    {
        InitSelectByFolderController();

        CompanyName = companyName;
        Extensions = extensions;

        ParentFolderContainers = new Stack<FolderContainer>();
        FolderContainerByCell = new Dictionary<CellView, FolderContainer>();
        LoadMetaDataMutex = new ManualResetEvent(false);

        CreateTopBarView(title);

        ActivityOverlay = new ActivityOverlay();
        ShowActivityOverlay();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sets up three rows: the 44-high top bar, a 50-high header row holding folder header cells
    /// and the animated copy of a tapped cell, and an auto-height row with the 504-high content
    /// grid. Multi adds a fourth row.
    /// </summary>
    public void InitSelectByFolderController()
    {
        RowDefinitions.Add(new RowDefinition { Height = new GridLength(Constants.TopBarHeight) });
        RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
        RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        Width = Constants.ModalWidth;
        Background = Brushes.White;

        Content = new Grid { Height = 504 };
        this.AddChild(Content, 2, 0);
    }

    private void CreateTopBarView(string title)
    {
        TopBar = new Grid { Background = Brushes.Black };
        this.AddChild(TopBar, 0, 0);

        TitleLabel = new TextBlock
        {
            Text = title,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Brushes.White,
            FontSize = 18
        };
        TopBar.Children.Add(TitleLabel);

        // Starts collapsed; it becomes visible once the shown folder is below the root.
        BackButton = new BasicButton
        {
            Margin = new Thickness(Constants.ButtonMargins),
            Element = { Width = Constants.BackButtonWidth },
            FontSize = 14,
            Icon = Fa.Solid.Arrowleft,
            HorizontalAlignment = HorizontalAlignment.Left,
            Caption = Obberio.Properties.Resources.Back,
            Visibility = Visibility.Collapsed
        };
        BackButton.Tapped += HandleBackButtonTapped;
        TopBar.Children.Add(BackButton.Element);
    }

    /// <summary>
    /// The header shows the company name at the root and the folder name elsewhere. Sub-folders
    /// come first, then documents, each group ordered by name. Each call adds its header cell to
    /// row 1 of this grid, so headers from every level share that cell and only visibility decides
    /// which one shows.
    /// </summary>
    private FolderContainer CreateFolderContainer(IMetaData metaData, bool isRoot, bool isFolderShown)
    {
        string mainFolderCaption = isRoot ? CompanyName : metaData.Name;

        FolderContainer folderContainer = new FolderContainer();
        folderContainer.MetaData = metaData;

        // The header uses FolderOpen, which SetupCell leaves out of SubFolderAndItemCells, so the
        // header never counts as a selectable or focusable item.
        var topFolderCell = CreateCellSingle(folderContainer, CellView.Type.FolderOpen, mainFolderCaption, metaData, 0);

        folderContainer.TopFolderCellView = new CellWithIcon(false) { Model = topFolderCell };
        this.AddChild(folderContainer.TopFolderCellView, 1, 0);

        var cells = new List<CellView>();

        if (metaData.IsDirectory)
        {
            // Exclusions apply only at the root: with "Archive" excluded, a root sub-folder whose
            // name ends in Archive is skipped, but one at a deeper level is listed.
            foreach (var folder in metaData.Contents.Where(f => f.IsDirectory && (!isRoot || !RootFoldersToExclude.Contains(Path.GetFileName(f.Name)))).OrderBy(f => f.Name))
            {
                var folderCell = CreateCellSingle(folderContainer, CellView.Type.FolderClosed, metaData: folder, caption: null, offsetY: 0);

                cells.Add(folderCell);
            }

            // A document is listed only when its extension passes IsExtension against the
            // extensions given to the constructor.
            var filteredDocuments = metaData.Contents.Where(f => !f.IsDirectory && f.Extension.IsExtension(Extensions)).OrderBy(f => f.Name);
            foreach (var document in filteredDocuments)
            {
                var documentCell = CreateDocumentCell(folderContainer, CellView.Type.Document, metaData: document, parentMetaData:metaData, offsetY: 0);

                cells.Add(documentCell);
            }
        }

        // Rows are 600 wide and 50 high; tapping a row goes to HandleCellTapped.
        folderContainer.ContentView = new ListController<CellWithIcon, CellView>(Constants.ModalWidth, 50);
        folderContainer.ContentView.CellSelected += HandleCellTapped;
        folderContainer.ContentView.Populate(cells);

        return folderContainer;
    }

    public void ShowActivityOverlay()
    {
        ActivityOverlay.Show(this);
    }

    /// <summary>
    /// The content area holds only one folder list at a time.
    /// </summary>
    private void ChangeScrollViewContentTo(Grid contentView)
    {
        Content.Children.Clear();
        Content.Children.Add(contentView);
    }

    /// <summary>
    /// Registers every cell except the open-folder header in the container's item list.
    /// </summary>
    protected void SetupCell(CellView cell, FolderContainer folderContainer, CellView.Type cellType, float offsetY)
    {
        if (cellType != CellView.Type.FolderOpen)
        {
            folderContainer.SubFolderAndItemCells.Add(cell);
        }
    }

    #region Eventhandlers

    /// <summary>
    /// For a document the cell handles its own tap and nothing else happens. For a folder, the
    /// method starts the load unless the container is cached, pushes the current container, and
    /// overlays a copy of the tapped row at its on-screen position. It then queues the steps: fade
    /// out, slide the copy to the header, spin, wait for data, build, and swap in the new list.
    /// </summary>
    private void HandleCellTapped(CellView selectedCellView)
    {
        selectedCellView.OnCellTapped();

        if (!selectedCellView.MetaData.IsDirectory)
        {
            return;
        }

        //client side loading
        FolderContainer folderContainer = null;
        // When the cell is cached, folderContainer is already set here, so the build step later is
        // skipped and no fetch is started.
        if (!FolderContainerByCell.TryGetValue(selectedCellView, out folderContainer))
        {
            LoadMetaDataAsync(selectedCellView.MetaData.FullPathAsId);
        }

        // Pushed before any animation runs; the failure branch below pops it again.
        ParentFolderContainers.Push(CurrentFolderContainer);

        var clickedCell = CurrentFolderContainer.ContentView.VisualChildren.First(m => m.Model == selectedCellView);
        var clickedCellIndex = CurrentFolderContainer.ContentView.VisualChildren.IndexOf(clickedCell);
        // The copy sits in the header row, one row above the list, hence the extra row: index 2,
        // row height 50 and scroll offset 40 give 3 × 50 − 40 = 110.
        CurrentFolderContainer.ClickedCellViewYPosition = ((clickedCellIndex + 1) * clickedCell.Height) - CurrentFolderContainer.ContentView.VerticalScrollOffset;
        CurrentFolderContainer.ClickedCellView = new CellWithIcon { Model = selectedCellView, Background = Brushes.White, RenderTransform = new TranslateTransform(0, CurrentFolderContainer.ClickedCellViewYPosition) };
        this.AddChild(CurrentFolderContainer.ClickedCellView, 1, 0);

        var queue = AnimationQueue;

        // Every row and the header fade out together; only the header fade gets next, so the queue
        // moves on when it ends, and the equal durations mean the rows are done too.
        queue.Enqueue(next =>
        {
            CurrentFolderContainer.ClickedCellView.ShowBorders();

            foreach (var item in CurrentFolderContainer.ContentView.VisualChildren)
            {
                WpfAnimation.AnimateVisibility(Constants.FadeAnimationDuration, item, Visibility.Hidden);
            }

            WpfAnimation.AnimateVisibility(Constants.FadeAnimationDuration, CurrentFolderContainer.TopFolderCellView, Visibility.Hidden, next);
        });
        // Sliding to Y 0 puts the copy exactly over the header position, where it then acts as the
        // new folder's title while data loads.
        queue.Enqueue(next =>
        {
            CurrentFolderContainer.ClickedCellView.TextBold = true;
            WpfAnimation.TranslateToY(Constants.ScrollAnimationDuration, CurrentFolderContainer.ClickedCellView, 0, next);
        });
        // The spinner goes on the copy, and subclass cleanup runs while the old folder is still
        // current.
        queue.Enqueue(() =>
        {
            CurrentFolderContainer.ClickedCellView.ShowActivityOverlay();

            CleanUpFolderBeforeChanging();
        });
        
        #region client side loading

        // Short pause before blocking on the load, measured in the same units as the animation
        // durations.
        queue.Wait(0.1);

        // Blocks until the load signals. On failure it cancels the remaining queued steps and
        // posts a UI restore: spinner off, stack popped, copy removed, header and rows shown
        // again.
        queue.EnqueueAsync(async () =>
        {
                if (!WaitAndCheckIfMetaDataLoaded())
                {
                    queue.Cancel();

                    UIThreadHandler.Post(() =>
                    {
                        CurrentFolderContainer.ClickedCellView.HideActivityOverlay();

                        ParentFolderContainers.Pop();
                        Children.Remove(CurrentFolderContainer.ClickedCellView);
                        CurrentFolderContainer.TopFolderCellView.Visibility = Visibility.Visible;

                        foreach (var item in CurrentFolderContainer.ContentView.VisualChildren)
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    });

                    return;
                }
        });
        
        #endregion

        // New containers are built from the freshly loaded metadata, never as root, and cached
        // against the tapped cell.
        queue.Enqueue(() =>
        {
            CurrentFolderContainer.ClickedCellView.HideActivityOverlay();

            if (folderContainer == null)
            {
                folderContainer = CreateFolderContainer(LoadedMetaData, false, false);

                FolderContainerByCell[selectedCellView] = folderContainer;
            }
        });

        // The new header was added visible to row 1 when it was built; here the copy is hidden so
        // that header shows in its place, and the back button fades in.
        queue.Enqueue(next =>
        {
            CurrentFolderContainer.ClickedCellView.HideActivityOverlay();

            CurrentFolderContainer.ClickedCellView.Visibility = Visibility.Hidden;
            folderContainer.TopFolderCellView.Visibility = Visibility.Visible;

            WpfAnimation.AnimateVisibility(Constants.FadeAnimationDuration, BackButton.Element, Visibility.Visible, next);
        });
        // The new rows are hidden first so that they fade in rather than appear at once.
        queue.Enqueue(() =>
        {
            CurrentFolderContainer = folderContainer;
            ChangeScrollViewContentTo(folderContainer.ContentView);

            foreach (var item in CurrentFolderContainer.ContentView.VisualChildren)
            {
                item.Visibility = Visibility.Hidden;
                WpfAnimation.AnimateVisibility(Constants.FadeAnimationDuration, item, Visibility.Visible);
            }
        });
        queue.Run();
    }

    /// <summary>
    /// isRoot tells whether the destination, the current folder's parent, is the root; it decides
    /// exclusions, the header caption and whether the back button hides.
    /// </summary>
    private void HandleBackButtonTapped(BasicButton button)
    {
        var parentFolderUnknownMode = false;
        var isRoot = IsRootFolder(CurrentFolderContainer.MetaData.ParentFullPathAsId);

        // An empty stack means the parent was never visited, so its metadata is fetched now and
        // its container built inside the first queued step.
        if (!ParentFolderContainers.Any())
        {
            parentFolderUnknownMode = true;

            LoadMetaDataAsync(CurrentFolderContainer.MetaData.ParentFullPathAsId);
        }

        FolderContainer parentFolderContainer = null;

        var queue = AnimationQueue;

        queue.Enqueue(() =>
        {
            if (parentFolderUnknownMode)
            {
                if (!WaitAndCheckIfMetaDataLoaded())
                {
                    queue.Cancel();

                    return;
                }

                // The rebuilt parent gets a hidden, bold, bordered copy of the cell for the folder
                // being left. Its ClickedCellViewYPosition stays 0 for a new container, so the
                // slide step targets the top.
                parentFolderContainer = CreateFolderContainer(LoadedMetaData, isRoot, false);

                // Relies on the folder being left appearing among the parent's listed cells,
                // matched by FullPathAsId.
                var previousActiveFolderCell = parentFolderContainer.SubFolderAndItemCells.First(i => i.MetaData.FullPathAsId == CurrentFolderContainer.MetaData.FullPathAsId);
                parentFolderContainer.ClickedCellView = new CellWithIcon { Model = previousActiveFolderCell };
                parentFolderContainer.ClickedCellView.ShowBorders();
                parentFolderContainer.ClickedCellView.TextBold = true;
                parentFolderContainer.ClickedCellView.Visibility = Visibility.Hidden;

                CurrentFolderContainer.TopFolderCellView.HideActivityOverlay();
                CurrentFolderContainer.TopFolderCellView.Visibility = Visibility.Hidden;
            }
            else
            {
                // A popped parent still holds the copy left over the header row by the forward
                // step, which now slides back down to where it was tapped.
                parentFolderContainer = ParentFolderContainers.Pop();
            }

            foreach (var item in CurrentFolderContainer.ContentView.VisualChildren)
            {
                WpfAnimation.AnimateVisibility(Constants.FadeAnimationDuration, item, Visibility.Hidden);
            }
        });
        // Gives the row fade-out its full duration before the header swap.
        queue.Wait(Constants.FadeAnimationDuration);
        queue.Enqueue(() =>
        {
            CurrentFolderContainer.TopFolderCellView.Visibility = Visibility.Hidden;
            parentFolderContainer.ClickedCellView.Visibility = Visibility.Visible;

            // Reaching the root hides the back button, since there is nowhere further up to go.
            if (isRoot)
            {
                WpfAnimation.AnimateVisibility(Constants.FadeAnimationDuration, BackButton.Element, Visibility.Hidden);
            }
        });
        // Moves the copy back to the Y recorded when the folder was entered.
        queue.Enqueue(next =>
        {
            WpfAnimation.TranslateToY(Constants.ScrollAnimationDuration, parentFolderContainer.ClickedCellView, parentFolderContainer.ClickedCellViewYPosition, next);
        });
        queue.Enqueue(() =>
        {
            ChangeScrollViewContentTo(parentFolderContainer.ContentView);
        });
        // The copy loses its bold text and borders before the parent's rows and header fade back
        // in around it.
        queue.Enqueue(next =>
        {
            parentFolderContainer.ClickedCellView.TextBold = false;
            parentFolderContainer.ClickedCellView.HideBorders();

            foreach (var item in parentFolderContainer.ContentView.VisualChildren)
            {
                WpfAnimation.AnimateVisibility(Constants.FadeAnimationDuration, item, Visibility.Visible);
            }

            WpfAnimation.AnimateVisibility(Constants.FadeAnimationDuration, parentFolderContainer.TopFolderCellView, Visibility.Visible, next);
        });
        // The copy is removed once the parent is visible, and cleanup runs before the swap so it
        // still acts on the folder being left.
        queue.Enqueue(() =>
        {
            Children.Remove(parentFolderContainer.ClickedCellView);
            CleanUpFolderBeforeChanging();

            CurrentFolderContainer = parentFolderContainer;
        });
        queue.Run();
    }

    #endregion
    
    #region Worker method

    private CellView.Single CreateCellSingle(FolderContainer folderContainer, CellView.Type cellType, string caption, IMetaData metaData, float offsetY)
    {
        var cell = new CellView.Single(metaData, caption, cellType);

        SetupCell(cell, folderContainer, cellType, offsetY);

        return cell;
    }

    /// <summary>
    /// Fields are set inside the posted action, so CloudFileStorage is null until it runs. On a
    /// storage failure LoadFailed is raised and the busy overlay stays up. On success the
    /// completion builds the first container, shows back when the start is not the root, and
    /// highlights the cell whose FullPathAsId equals fileFullPathAsIdToFocus.
    /// </summary>
    public void LoadFolderHierarchy(string folderFullPathAsIdToLoad, ICloudFileStorage cloudFileStorage, IEnumerable<string> rootFoldersToExclude, string rootFolderFullPathAsId, string fileFullPathAsIdToFocus)
    {
        IMetaData relativeRootInfo = null;
        bool isRoot = false;
        bool isMetadataSuccessfullyLoaded = false;
        
        Func<System.Threading.Tasks.Task> action = async () => 
        {
            CloudFileStorage = cloudFileStorage;
            RootFolderFullPathAsId = rootFolderFullPathAsId;
            RootFoldersToExclude = rootFoldersToExclude;

            try
            {
                relativeRootInfo = await CloudFileStorage.GetDirectoryMetaDataAsync(folderFullPathAsIdToLoad).ConfigureAwait(false);
            }
            catch (System.Exception ex) when (ex.IsOrContainsExceptionOf<CloudFileStorageException>())
            {
                LoadFailed?.Execute(ex);
                return;
            }

            // Evaluated only after a successful fetch; for the root, exclusions apply and the
            // header shows the company name.
            isRoot = IsRootFolder(folderFullPathAsIdToLoad);
            isMetadataSuccessfullyLoaded = true;
        };
        
        Action completion = () =>
        {
            // Guards against running the completion after the action returned early from a
            // failure.
            if (isMetadataSuccessfullyLoaded == true)
            {
                FolderContainer rootFolderContainer = CreateFolderContainer(relativeRootInfo, isRoot, true);

                if (!isRoot)
                {
                    BackButton.Visibility = Visibility.Visible;
                }

                CurrentFolderContainer = rootFolderContainer;

                ChangeScrollViewContentTo(CurrentFolderContainer.ContentView);

                ActivityOverlay.Hide();

                if (fileFullPathAsIdToFocus != null)
                {
                    // Only cells of the first folder are searched; when no cell matches, nothing
                    // scrolls or highlights.
                    var cellToFocus = rootFolderContainer.SubFolderAndItemCells.FirstOrDefault(v => v.MetaData.FullPathAsId == fileFullPathAsIdToFocus);

                    if (cellToFocus != null)
                    {
                        FocusedCell = cellToFocus;

                        CurrentFolderContainer.ContentView.ScrollToItem(cellToFocus, 0);
                        CurrentFolderContainer.ContentView.HighlightItem(cellToFocus);
                    }
                }
            }
        };
        
        UIThreadHandler.PostAsync(action, onSuccess: completion);
    }

    /// <summary>
    /// Clears the previous result and resets the event before starting, so
    /// WaitAndCheckIfMetaDataLoaded never reads a stale result from an earlier load.
    /// </summary>
    private void LoadMetaDataAsync(string folderId)
    {
        LoadedMetaData = null;
        LoadedMetaDataException = null;
        LoadMetaDataMutex.Reset();

        PeakTask.Run(async () =>
        {
            CloudFileStorageException exception = null;

            try
            {
                LoadedMetaData = await CloudFileStorage.GetDirectoryMetaDataAsync(folderId).ConfigureAwait(false);
            }
            catch (System.Exception ex) when (ex.IsOrContainsExceptionOf<CloudFileStorageException>(out exception))
            {
                // The storage exception is stored for the waiting step instead of being raised
                // here.
                LoadedMetaDataException = exception;
            }
            finally
            {
                // Set in finally, so a waiter is released even when the fetch throws; any
                // exception outside the filter reaches the logging handler and leaves
                // LoadedMetaData null.
                LoadMetaDataMutex.Set();
            }
        }, ex => Park.Log(ex));
    }

    /// <summary>
    /// The zero-timeout check returns at once when the load is already done; otherwise it blocks
    /// with no timeout. A storage failure raises LoadFailed and returns false; a missing result
    /// without a stored exception also returns false, but raises nothing.
    /// </summary>
    private bool WaitAndCheckIfMetaDataLoaded()
    {
        if (!LoadMetaDataMutex.WaitOne(0))
        {
            LoadMetaDataMutex.WaitOne();
        }

        if (LoadedMetaDataException != null)
        {
            LoadFailed?.Execute(LoadedMetaDataException);

            return false;
        }

        if (LoadedMetaData == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The comparison is left to the storage provider rather than to plain string equality.
    /// </summary>
    private bool IsRootFolder(string relativeRootFolderFullPathAsId) => CloudFileStorage.IsEqualFullPathAsId(relativeRootFolderFullPathAsId, RootFolderFullPathAsId);

    #endregion

    #endregion
    
    /// <summary>
    /// Derived values: CloseButtonX = 600 − 4 − 100 = 496, FolderY = 44 + 50 = 94, and FolderHeight
    /// = 504 − 94 = 410.
    /// </summary>
    private static class Constants
    {
        public const int ModalWidth = 600;
        public const int ModalHeight = 504;

        public const int TopBarHeight = 44;

        public const int ButtonMargins = 4;
        public const int BackButtonWidth = 100;
        public const int CloseButtonWidth = 100;
        public const int ButtonHeight = 36;

        public const int CloseButtonX = ModalWidth - ButtonMargins - CloseButtonWidth;

        public const int TopCellBorderHeight = 20;
        public const string TopCellBorderImagePath = "Images/Gradient_Black_Transparent.png";

        public const float FolderY = TopBarHeight + 50;
        public const float FolderHeight = ModalHeight - FolderY;

        public const double ScrollAnimationDuration = 0.5;
        public const double FadeAnimationDuration = 0.25;

        public const string ActionQueueName = "AddAnimationQueue";
    }


    /// <summary>
    /// Selection mode where the user checks several documents in the current folder and confirms
    /// with the Add button.
    /// </summary>
    public class Multi : SelectByFolderController
    {
        #region Events

        /// <summary>
        /// Arguments: the metadata of the checked documents, then the keep-up-to-date flag, then
        /// the request-signature flag.
        /// </summary>
        public event Action<IEnumerable<IMetaData>, bool, bool> AddTapped;

        #endregion

        #region Properties

        private BasicButton AddButton { get; set; }
        private BasicButton KeepUpToDateButton { get; set; }
        private BasicButton RequestSignatureOnPdfChangeButton { get; set; }
        private Grid BottomBar { get; set; }
        /// <summary>
        /// The checked state lives only in the button's icon glyph; it reads false when the button
        /// does not exist. Setting it enables the signature option only while checked, and
        /// unchecking also clears that option.
        /// </summary>
        private bool IsKeepUpToDateChecked
        {
            get => KeepUpToDateButton?.Icon?.Glyph == Fa.Regular.Squarecheck.Glyph;
            set
            {
                if (KeepUpToDateButton == null)
                {
                    return;
                }

                KeepUpToDateButton.Icon = value ? Fa.Regular.Squarecheck : Fa.Regular.Square;

                RequestSignatureOnPdfChangeButton.IsEnabled = value;

                RequestSignatureOnPdfChangeButton.ForegroundColor = value ? Colors.White : Colors.Gray;

                if (!value)
                {
                    IsRequestSignatureOnPdfChangeChecked = false;
                }
            }
        }
        /// <summary>
        /// Also stored as the icon glyph; the setter does nothing when the button was never
        /// created.
        /// </summary>
        private bool IsRequestSignatureOnPdfChangeChecked
        {
            get => RequestSignatureOnPdfChangeButton?.Icon?.Glyph == Fa.Regular.Squarecheck.Glyph;
            set
            {
                if (RequestSignatureOnPdfChangeButton == null)
                {
                    return;
                }

                RequestSignatureOnPdfChangeButton.Icon = value ? Fa.Regular.Squarecheck : Fa.Regular.Square;
            }
        }
        #endregion

        #region Methods

        #region Constructors

        /// <summary>
        /// The Add button sits at the right of the top bar. The bottom bar with both option
        /// buttons, and the fourth grid row it needs, are added only when the current user's
        /// IsNestUser is false; otherwise both flags stay false.
        /// </summary>
        public Multi(string companyName, string title, string[] extensions)
            : base(companyName, title, extensions)
        {
            AddButton = new BasicButton
            {
                Margin = new Thickness(Constants.ButtonMargins),
                Element = { Width = Constants.BackButtonWidth },
                FontSize = 14,
                Icon = Fa.Solid.Plus,
                HorizontalAlignment = HorizontalAlignment.Right,
                Caption = Obberio.Properties.Resources.Add
            };
            // The selection is copied with ToArray when tapped and comes only from the folder
            // currently shown.
            AddButton.Tapped += _ => AddTapped.Execute(GetSelectedCellsMetaData(), IsKeepUpToDateChecked, IsRequestSignatureOnPdfChangeChecked);
            TopBar.Children.Add(AddButton.Element);

            if (!ApplicationProvider.Instance.CurrentWorkspaceManager.User.IsNestUser)
            {
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(Constants.TopBarHeight) });

                BottomBar = new Grid { Background = Brushes.Black, Height = Constants.TopBarHeight };
                this.AddChild(BottomBar, 3, 0);

                KeepUpToDateButton = new BasicButton(Obberio.Properties.Resources.KeepUpToDate)
                {
                    Icon = Fa.Regular.Square,
                    FontSize = 18,
                    IconSize = 25,
                    ForegroundColor = Colors.White,
                    BackgroundColor = Colors.Transparent,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(15, 0, 0, 0)
                };
                KeepUpToDateButton.Tapped += _ => IsKeepUpToDateChecked = !IsKeepUpToDateChecked;
                BottomBar.AddChild(KeepUpToDateButton.Element, 0, 0);

                // Starts disabled and gray; it becomes usable only after keep-up-to-date is
                // checked.
                RequestSignatureOnPdfChangeButton = new BasicButton(Obberio.Properties.Resources.RequestSignatureOnPdfChange)
                {
                    Icon = Fa.Regular.Square,
                    FontSize = 18,
                    IconSize = 25,
                    ForegroundColor = Colors.Gray,
                    BackgroundColor = Colors.Transparent,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    IsEnabled = false,
                    Margin = new Thickness(0, 0, 15, 0)
                };
                RequestSignatureOnPdfChangeButton.Tapped += _ => IsRequestSignatureOnPdfChangeChecked = !IsRequestSignatureOnPdfChangeChecked;
                BottomBar.AddChild(RequestSignatureOnPdfChangeButton.Element, 0, 0);
            }
        }

        #endregion

        protected override CellView CreateDocumentCell(FolderContainer folderContainer, CellView.Type cellType, IMetaData metaData, IMetaData parentMetaData, float offsetY)
        {
            var cell = new CellView.Multi(metaData);

            SetupCell(cell, folderContainer, cellType, offsetY);

            return cell;
        }

        /// <summary>
        /// Unchecks every document in the folder being left and refreshes each row's icon, so
        /// checks never carry over into another folder.
        /// </summary>
        protected override void CleanUpFolderBeforeChanging()
        {
            foreach (var cell in GetCellViewMulti())
            {
                cell.Checked = false;
            }
            foreach (var item in CurrentFolderContainer.ContentView.VisualChildren)
            {
                ((CellWithIcon)item).RefreshIcon();
            }
        }

        /// <summary>
        /// Only CellView.Multi items count, so the header and sub-folder cells are never returned.
        /// </summary>
        private IEnumerable<IMetaData> GetSelectedCellsMetaData() => GetCellViewMulti().Where(c => c.Checked).Select(c => c.MetaData).ToArray();

        private IEnumerable<CellView.Multi> GetCellViewMulti() => CurrentFolderContainer.SubFolderAndItemCells.Where(c => c is CellView.Multi).Cast<CellView.Multi>();

        #endregion
    }

    /// <summary>
    /// Selection mode where tapping one document selects it immediately.
    /// </summary>
    public class Single : SelectByFolderController
    {
        #region Events

        public event Action<IMetaData, IMetaData> ItemSelected;

        #endregion

        #region Methods

        #region Constructors

        public Single(string companyName, string title, string[] extensions)
            : base(companyName, title, extensions)
        {

        }

        #endregion

        protected override CellView CreateDocumentCell(FolderContainer folderContainer, CellView.Type cellType, IMetaData metaData, IMetaData parentMetaData, float offsetY)
        {
            var cell = CreateCellSingle(folderContainer, cellType, caption: null, metaData: metaData, offsetY: offsetY);

            // The handler captures the document and its folder at creation, so a tap reports both
            // without any lookup.
            cell.CellTapped += c => HandleDocumentCellTapped(metaData, parentMetaData);

            return cell;
        }

        /// <summary>
        /// The overlay is shown and the UI forced to redraw before the synchronous ItemSelected
        /// handlers run, then it is hidden once they return.
        /// </summary>
        private void HandleDocumentCellTapped(IMetaData selectedMetaData, IMetaData parentMetaData)
        {
            var activityOverlay = new ActivityOverlay();
            activityOverlay.Show(this);

            UIThreadHandler.ForceRefresh();

            ItemSelected.Execute(selectedMetaData, parentMetaData);

            activityOverlay.Hide();
        }

        protected override void CleanUpFolderBeforeChanging()
        {
            //nothing to do
        }

        #endregion
    }

    #region Subclasses

    /// <summary>
    /// State for one folder level: its metadata, its cells, its header, and the animated copy of
    /// the cell tapped to leave it.
    /// </summary>
    protected class FolderContainer
    {
        #region Properties

        public IMetaData MetaData { get; set; }

        /// <summary>
        /// Sub-folder and document cells only; the header cell is never included.
        /// </summary>
        public List<CellView> SubFolderAndItemCells { get; private set; }

        public CellWithIcon TopFolderCellView { get; set; }

        /// <summary>
        /// Copy of the tapped row, placed over the header row by the forward step and slid back on
        /// return.
        /// </summary>
        public CellWithIcon ClickedCellView { get; set; }

        /// <summary>
        /// Y offset of the tapped row when it was tapped, used as the back slide's target; zero for
        /// containers rebuilt by the back button.
        /// </summary>
        public double ClickedCellViewYPosition { get; set; }

        public ListController<CellView> ContentView { get; set; }

        #endregion

        #region Constructors

        public FolderContainer()
        {
            SubFolderAndItemCells = new List<CellView>();
        }

        #endregion
    }

    public class Folder
    {
        public int FolderId { get; set; }
        public int? ParentFolderId { get; set; }
    }

    #endregion
}
