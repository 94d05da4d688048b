/*
 * A text block that shows an icon glyph. Setting Icon runs OnIconChanged, which writes the glyph
 * into Text and, when the icon names a font, sets FontFamily to a font loaded from the assembly's
 * Fonts resource folder. Font families are cached by name in a static thread-safe dictionary and
 * reused across all instances, and GetFontFamily is public so other code can use the same fonts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Peak.Tools;

namespace UIUtilities {
    public class FontAwesomeIconElement : System.Windows.Controls.TextBlock {
        
        /// <summary>
        /// The default is null. The callback runs only when the value actually changes, so
        /// assigning the same icon again does not reapply it.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IconProperty =
            System.Windows.DependencyProperty.Register(nameof(Icon),
                                                       typeof(FontAwesomeIcon),
                                                       typeof(FontAwesomeIconElement),
                                                       new System.Windows.PropertyMetadata(null, new System.Windows.PropertyChangedCallback(OnIconChanged)));
        private static readonly ConcurrentDictionary<string, System.Windows.Media.FontFamily> FontFamilyCache = new();
        private static readonly System.Uri FontsBaseUri = new System.Uri("Fonts/".ToResourceUri(typeof(FontAwesomeIconElement).Assembly.GetName().Name));
        /// <summary>
        /// Maps short font names to the family names inside the font resources; a name missing from
        /// the map is used as the family name unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> FontFamilyNames = new() {
            {"FontAwesome6Pro-Solid", "Font Awesome 6 Pro Solid"},
            {"FontAwesome6Pro-Regular", "Font Awesome 6 Pro Regular"},
            {"FontAwesome6Pro-Light","Font Awesome 6 Pro Light"},
            {"FontAwesome6Pro-Thin", "Font Awesome 6 Pro Thin"},
            {"FontAwesome6Sharp-Solid", "Font Awesome 6 Sharp Solid"},
            {"FontAwesome6Sharp-Regular", "Font Awesome 6 Sharp Regular"},
            {"FontAwesome6Sharp-Light", "Font Awesome 6 Sharp Light"},
            {"FontAwesome6Sharp-Thin", "Font Awesome 6 Sharp Thin"}
        };
        public FontAwesomeIconElement() { }

        public FontAwesomeIcon Icon {
            get => (FontAwesomeIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        private static void OnIconChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
            ((FontAwesomeIconElement)d).ApplyIcon((FontAwesomeIcon)e.NewValue);
        }

        /// <summary>
        /// A null or empty name returns a new default FontFamily, which is not cached. Any other
        /// name is resolved once per name and built as "./#" plus the family name, relative to the
        /// Fonts folder.
        /// </summary>
        public static System.Windows.Media.FontFamily GetFontFamily(string fontName) {
            if (string.IsNullOrEmpty(fontName)) {
                return new System.Windows.Media.FontFamily();
            }
            return FontFamilyCache.GetOrAdd(fontName, name => {
                var resourceName = FontFamilyNames.GetValueOrDefault(name, name);
                return new System.Windows.Media.FontFamily(FontsBaseUri, $"./#{resourceName}");
            });
        }

        private void ApplyIcon(FontAwesomeIcon icon) {
            // A null icon clears the text and leaves the current font in place.
            if (icon == null) {
                Text = string.Empty;
                return;
            }

            Text = icon.Glyph;
            // With an empty FontName the glyph is shown in whatever FontFamily the element already
            // has.
            if (!string.IsNullOrEmpty(icon.FontName)) {
                FontFamily = GetFontFamily(icon.FontName);
            }
        }
    }
}
