namespace UIUtilities.Workspace
{
    public static class SectionConstants
    {
        /// <summary>
        /// The icon of the button that closes the opened item (drawn mirrored, pointing back to the list).
        /// </summary>
        public static FontAwesomeIcon CloseButtonIcon => Fa.Solid.Arrowrightfrombracket;
    }
}
