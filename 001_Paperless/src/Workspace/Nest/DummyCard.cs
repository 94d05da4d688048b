using UIUtilities.Workspace;

namespace Obberio.Workspace.Nest {
    /// <summary>
    ///     A dummy card that just holds the opened/closed state and title for loaded workspaces that we do not have UI plugin
    ///     support for.
    /// </summary>
    public class DummyCard : Card {
        /// <summary>
        ///     Initialize this instance.
        /// </summary>
        public DummyCard()
            : base(false) {
        }

        /// <summary>
        ///     Refresh data on this card.
        /// </summary>
        public override void Refresh() { }
    }
}
