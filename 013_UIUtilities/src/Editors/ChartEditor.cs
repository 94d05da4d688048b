/*
 * Shows a chart-type icon and, when opened, loads the chart image from the file path held in Value
 * into an image viewer. ShowPopover first asks ChartEditorOpened whether to proceed.
 * ShowPictureViewer then reads and deletes the file on a background task and hands the image to
 * the viewer on the UI thread. An activity overlay appears only if loading outlasts half a second,
 * and HideActivityIndicatorCalled lets a finished load cancel it. Tapped is empty, so opening goes
 * through ShowPopover.
 */
using System.IO;
using Peak.Tools;
using Obberio.Models.EditorElements;
using UIUtilities.Alerts;
using UIUtilities.Properties;
using UIUtilities.Containers;

namespace UIUtilities.Editors;

public class ChartEditor : EditorBase<string>
{
    private TextAlignment _textAlignment;

    public override FrameworkElement ContentView => Container; 
    private Grid Container { get; set; } 
    private Border ImageIcon { get; set; }
    
    public override TextAlignment TextAlignment 
    {
        get => _textAlignment;
        set
        {
            if (_textAlignment == value) return;
            if (value is TextAlignment.Right or TextAlignment.Center)
            {
                _textAlignment = value;
                ImageIcon.HorizontalAlignment = _textAlignment.ToHorizontalAlignment();
            }
            // A rejected Left or Justify value still reaches this call, which redraws the icon
            // without changing its alignment.
            RefreshValueInUI();
        }
    }

    public override double FontSize { get; set; }
    
    public ChartEditor()
    {
        Viewer = new ImageViewer();
        ActivityOverlay = UIUtilities.Containers.ActivityOverlay.CreateClearAndBlackActivity();
        InitChartEditor();
        Viewer.InitPhotoViewer();
    }
    
    public void InitChartEditor()
    {
        Container = new Grid()
        {
            Margin = UIConstants.EditorThickness,
            Background = Brushes.Transparent
        };
        ImageIcon = new Border()
        {
            Height = 68,
            Cursor = Cursors.Hand
        };
        Container.AddChild(ImageIcon);
        EditorBaseBuilt();
    }

    public override void OnTapped(MouseButtonEventArgs e)
    {
        OnTapped(e, false);
    }

    protected override void Tapped(MouseButtonEventArgs e)
    {
    }

    public override void ShowPopover()
    {
        // The callback decides whether to open; a false result leaves the viewer closed.
        if (ChartEditorOpened.Execute())
        {
            ShowPictureViewer(ReadOnly);
        }
    }

    private void ShowActivityOverlay()
    {
        Task.Run(() =>
        {
            // The delay keeps the overlay from flashing on quick loads: if HideActivityOverlay has
            // already run, the posted check returns without showing it.
            Thread.Sleep(500);
            UIThreadHandler.Post(() =>
            {
                if (HideActivityIndicatorCalled) return;
                
                if (TextAlignment == TextAlignment.Right)
                {
                    ActivityOverlay.HorizontalAlignment = HorizontalAlignment.Right;
                }
                
                ActivityOverlay.Show(Container);
                // The icon is removed while the overlay is up; HideActivityOverlay brings it back
                // through RefreshValueInUI.
                ImageIcon.RemoveIconAndText();
            });
        });
    }

    private static class Constants
    {
        public const float IconSize = 36;
    }

    protected override void OnForegroundColorChanged() => RefreshValueInUI();
    public override void RefreshValueInUI(bool animated = true)
    {
        ImageIcon.SetIcon(ChartIcon,36, ForegroundColor);
    }

    public override void OnResign(bool closeKeyboard)
    {
        Viewer?.Hide();
    }
    
    public Func<bool> ChartEditorOpened { get; set; }
    public ChartType ChartType { get; set; }
    protected FontAwesomeIcon ChartIcon => ChartType switch
    {
        ChartType.PieChart => Fa.Solid.Chartpie,
        ChartType.BarChart => Fa.Solid.Chartcolumn,
        _ => Fa.Solid.Chartline
    };
    private ImageViewer Viewer { get; set; }
    private bool HideActivityIndicatorCalled { get; set; }
    private ActivityOverlay ActivityOverlay  { get; set; }
    public override string ShownValue => null;
    protected override void OnPlaceholderChanged() { }

    private void HideActivityOverlay()
    {
        HideActivityIndicatorCalled = true;
        ActivityOverlay.Hide();
        RefreshValueInUI();
    }
    
    private void ShowPictureViewer(bool readOnly)
    {
        // This is reset before the overlay is scheduled, so a flag left true by an earlier load
        // does not suppress it.
        HideActivityIndicatorCalled = false;
        ShowActivityOverlay();
        Task.Run(() =>
        {
            try
            {
                IMediaData image = new ImageData(File.ReadAllBytes(Value).ToImage());
                // The file is deleted right after reading. Opening again with the same Value
                // therefore fails to read and ends in the catch branch with the error alert.
                File.Delete(Value);
                UIThreadHandler.Post(() =>
                {
                    Viewer.ShowMedia(image, readOnly);
                    if (ModelLinker.HasAiDiscussion)
                    {
                        Viewer.ShowDiscussionsViewer(ModelLinker.AiDiscussions);
                    }
                    HideActivityOverlay();
                });
            }
            catch
            {
                // Any failure in reading, converting or deleting hides the overlay and shows a
                // generic error.
                UIThreadHandler.Post(() =>
                {
                    HideActivityOverlay();
                    Alert.ShowOk(Resources.Error, Resources.UnexpectedErrorTryAgain);
                });
            }
        });
    }
}
