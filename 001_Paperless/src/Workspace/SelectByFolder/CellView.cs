namespace Obberio.Workspace.SelectByFolder
{
    using Peak.Tools;
    using Peak.Tools.CloudFileStorage;
    using System;
    using System.Windows;
    using System.Windows.Media;
    using UIUtilities;

    /// <summary>
    /// Base model for a folder-browse row. It holds the text, icon settings and metadata that
    /// CellWithIcon reads when the model is assigned.
    /// </summary>
    public abstract class CellView
    {
        protected CellView(IMetaData metaData, string text)
        {
            // IconSize and IconColor are getter-only, so every cell uses 25 and black. Subclasses
            // can change only Icon, IconMargins and TextBold.
            IconSize = 25;
            IconColor = Colors.Black;
            IconMargins = new Thickness(0);
            // A null text falls back to the metadata name. Multi always passes null, so its label
            // is always IMetaData.Name.
            Text = text ?? metaData.Name;
            MetaData = metaData;
        }

        // Define an event to allow elements within the cell to subscribe to a tap.
        public event Action CellTapped;

        public string Text { get; }

        public FontAwesomeIcon Icon { get; private set; }

        public int IconSize { get; }

        public Color IconColor { get; }

        public Thickness IconMargins { get; private set; }

        public bool TextBold { get; private set; }

        public IMetaData MetaData { get;  }

        /// <summary>
        /// Kind of item a cell represents,
        /// used to choose its icon.
        /// </summary>
        public enum Type
        {
            FolderOpen,
            FolderClosed,
            Document
        }

        /// <summary>
        /// Defines the layout sizes of a cell.
        /// </summary>
        public static class Constants
        {
            public const int LabelFontSize = 19;
            public const int CellHeight = 50;
        }

        /// <summary>
        /// Executes the cell tapped action.
        /// </summary>
        public virtual void OnCellTapped()
        {
            // This base Action event is what CellWithIcon subscribes to. Subclasses call this
            // after updating their own state.
            CellTapped.Execute();
        }

        /// <summary>
        /// Represents a folder or document cell with an icon for its type.
        /// </summary>
        public class Single : CellView
        {
            public Single(IMetaData metaData, string text, CellView.Type cellType) : base(metaData, text)
            {
                switch (cellType)
                {
                    case Type.FolderClosed:
                        Icon = Fa.Solid.Folder;
                        break;
                    case Type.FolderOpen:
                        Icon = Fa.Solid.Folderopen;
                        TextBold = true;
                        break;
                    case Type.Document:
                        Icon = Fa.Regular.Fileexcel;
                        break;
                    // An unknown type leaves Icon unset and the text at normal weight.
                    default:
                        break;
                }
            }
            /// <summary>
            /// This hides the base event rather than replacing it. Subscribers holding a CellView
            /// reference attach to the base Action event, so both events are raised, with this one
            /// first.
            /// </summary>
            public new event Action<CellView> CellTapped;
            public override void OnCellTapped()
            {
                CellTapped.Execute(this);
                base.OnCellTapped();
            }
        }

        /// <summary>
        /// Represents a document selection cell.
        /// When the cell is tapped, the status of the cell is toggled between checked and unchecked
        /// </summary>
        public class Multi : CellView
        {
            private bool _checked;
            public Multi(IMetaData metaData) : base(metaData, null)
            {
                Icon = Fa.Regular.Square;
                
            }
            public bool Checked
            {
                get => _checked;
                set
                {
                    // Icon and margins are reassigned only on an actual change.
                    if (value == _checked) return;
                    _checked = value;
                    Icon = value ? Fa.Regular.Squarecheck : Fa.Regular.Square;
                    // The 4-unit left margin applies only while checked and resets to 0 on
                    // uncheck.
                    IconMargins = value ? new Thickness(4, 0, 0, 0) : new Thickness(0);
                }
            }
            public override void OnCellTapped()
            {
                // Toggle before raising the base event, so handlers such as
                // CellWithIcon.RefreshIcon see the new icon.
                Checked = !Checked;
                base.OnCellTapped();
            }
        }
    }
}
