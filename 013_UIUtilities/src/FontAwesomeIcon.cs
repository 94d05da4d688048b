namespace UIUtilities
{
    /// <summary>
    /// FontAwesomeIcon contains a Font Awesome Unicode value
    /// </summary>
    public class FontAwesomeIcon
    {
        /// <summary>
        /// Gets or sets the icon's unicode value
        /// </summary>
        public string Glyph { get; set; }

        /// <summary>
        /// Gets or sets the font name
        /// </summary>
        public string FontName { get; set; }
    }
}
