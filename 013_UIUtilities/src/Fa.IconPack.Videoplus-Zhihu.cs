/*
 * Gives each icon in this range of the pack a read-only property that returns a FontAwesomeIcon
 * for one fixed glyph string. Every property goes through CreateIcon, which looks the string up in
 * _iconCache and builds a new icon, carrying the pack's FontName, only when none is stored yet.
 * Repeated reads of a property therefore hand back one shared instance. Since FontAwesomeIcon
 * exposes public setters, changing Glyph or FontName on a returned icon changes it for every later
 * caller of that property.
 */
using System.Collections.Concurrent;

namespace UIUtilities
{
    public partial class Fa
    {
        public partial class IconPack
        {
            /// <summary>
            /// Returns the cached icon for a glyph string, creating it on first use. The unicode
            /// argument is the cache key exactly as given, so two properties passing the same
            /// string would return the same object, while any difference in the string gives a
            /// separate entry.
            /// </summary>
            private FontAwesomeIcon CreateIcon(string unicode)
            {
                // The factory receives the key and copies it into Glyph. FontName is read only at
                // that moment, so an entry already in the cache keeps the font name it was built
                // with even if FontName later returns a different value. The cache is not keyed by
                // font, so one glyph string maps to one icon whatever FontName is.
                return _iconCache.GetOrAdd(unicode, glyph => new FontAwesomeIcon
                {
                    Glyph = glyph,
                    FontName = FontName
                });
            }

            /// <summary>
            /// Expression-bodied, so the lookup runs on every read rather than once. A caller that
            /// reads the same property twice gets the cached object both times, not two new icons.
            /// </summary>
            public FontAwesomeIcon Videoplus => CreateIcon("\uF4E1");
            public FontAwesomeIcon Videoslash => CreateIcon("\uF4E2");
            public FontAwesomeIcon Vihara => CreateIcon("\uF6A7");
            public FontAwesomeIcon Vimeo => CreateIcon("\uF40A");
            public FontAwesomeIcon Vimeov => CreateIcon("\uF27D");
            public FontAwesomeIcon Vine => CreateIcon("\uF1CA");
            public FontAwesomeIcon Violin => CreateIcon("\uF8ED");
            public FontAwesomeIcon Virus => CreateIcon("\uE074");
            public FontAwesomeIcon Viruscovid => CreateIcon("\uE4A8");
            public FontAwesomeIcon Viruscovidslash => CreateIcon("\uE4A9");
            public FontAwesomeIcon Virusslash => CreateIcon("\uE075");
            public FontAwesomeIcon Viruses => CreateIcon("\uE076");
            public FontAwesomeIcon Vk => CreateIcon("\uF189");
            public FontAwesomeIcon Vnv => CreateIcon("\uF40B");
            public FontAwesomeIcon Voicemail => CreateIcon("\uF897");
            public FontAwesomeIcon Volcano => CreateIcon("\uF770");
            public FontAwesomeIcon Volleyball => CreateIcon("\uF45F");
            /// <summary>
            /// Each property stands alone. Renaming or removing one leaves every other entry's
            /// cache slot untouched, since the key is the glyph string and not the property name.
            /// </summary>
            public FontAwesomeIcon Volume => CreateIcon("\uF6A8");
            public FontAwesomeIcon Volumehigh => CreateIcon("\uF028");
            public FontAwesomeIcon Volumelow => CreateIcon("\uF027");
            public FontAwesomeIcon Volumeoff => CreateIcon("\uF026");
            public FontAwesomeIcon Volumeslash => CreateIcon("\uF2E2");
            public FontAwesomeIcon Volumexmark => CreateIcon("\uF6A9");
            public FontAwesomeIcon Vrcardboard => CreateIcon("\uF729");
            public FontAwesomeIcon Vuejs => CreateIcon("\uF41F");
            /// <summary>
            /// Unlike most entries, this glyph is the plain letter itself rather than an escaped
            /// code point, so the icon shows whatever the pack's font draws for that ordinary
            /// character.
            /// </summary>
            public FontAwesomeIcon W => CreateIcon("W");
            public FontAwesomeIcon Waffle => CreateIcon("\uE466");
            public FontAwesomeIcon Wagoncovered => CreateIcon("\uF8EE");
            public FontAwesomeIcon Walker => CreateIcon("\uF831");
            public FontAwesomeIcon Walkietalkie => CreateIcon("\uF8EF");
            public FontAwesomeIcon Wallet => CreateIcon("\uF555");
            public FontAwesomeIcon Wand => CreateIcon("\uF72A");
            public FontAwesomeIcon Wandmagic => CreateIcon("\uF0D0");
            public FontAwesomeIcon Wandmagicsparkles => CreateIcon("\uE2CA");
            public FontAwesomeIcon Wandsparkles => CreateIcon("\uF72B");
            public FontAwesomeIcon Warehouse => CreateIcon("\uF494");
            public FontAwesomeIcon Warehousefull => CreateIcon("\uF495");
            public FontAwesomeIcon Washingmachine => CreateIcon("\uF898");
            public FontAwesomeIcon Watch => CreateIcon("\uF2E1");
            public FontAwesomeIcon Watchapple => CreateIcon("\uE2CB");
            public FontAwesomeIcon Watchcalculator => CreateIcon("\uF8F0");
            public FontAwesomeIcon Watchfitness => CreateIcon("\uF63E");
            public FontAwesomeIcon Watchsmart => CreateIcon("\uE2CC");
            /// <summary>
            /// Entries here are not in strict alphabetical order (this one follows Watchsmart), so
            /// search by name rather than by position when adding or checking for an icon.
            /// </summary>
            public FontAwesomeIcon Watchmanmonitoring => CreateIcon("\uE087");
            public FontAwesomeIcon Water => CreateIcon("\uF773");
            public FontAwesomeIcon Waterarrowdown => CreateIcon("\uF774");
            public FontAwesomeIcon Waterarrowup => CreateIcon("\uF775");
            public FontAwesomeIcon Waterladder => CreateIcon("\uF5C5");
            public FontAwesomeIcon Watermelonslice => CreateIcon("\uE337");
            public FontAwesomeIcon Wave => CreateIcon("\uE65B");
            public FontAwesomeIcon Wavepulse => CreateIcon("\uF5F8");
            public FontAwesomeIcon Wavesine => CreateIcon("\uF899");
            public FontAwesomeIcon Wavesquare => CreateIcon("\uF83E");
            public FontAwesomeIcon Wavetriangle => CreateIcon("\uF89A");
            public FontAwesomeIcon Waveform => CreateIcon("\uF8F1");
            public FontAwesomeIcon Waveformlines => CreateIcon("\uF8F2");
            public FontAwesomeIcon Wavessine => CreateIcon("\uE65D");
            public FontAwesomeIcon Waze => CreateIcon("\uF83F");
            public FontAwesomeIcon Webawesome => CreateIcon("\uE682");
            public FontAwesomeIcon Webflow => CreateIcon("\uE65C");
            public FontAwesomeIcon Webhook => CreateIcon("\uE5D5");
            public FontAwesomeIcon Weebly => CreateIcon("\uF5CC");
            public FontAwesomeIcon Weibo => CreateIcon("\uF18A");
            public FontAwesomeIcon Weighthanging => CreateIcon("\uF5CD");
            public FontAwesomeIcon Weightscale => CreateIcon("\uF496");
            public FontAwesomeIcon Weixin => CreateIcon("\uF1D7");
            public FontAwesomeIcon Whale => CreateIcon("\uF72C");
            public FontAwesomeIcon Whatsapp => CreateIcon("\uF232");
            public FontAwesomeIcon Wheat => CreateIcon("\uF72D");
            public FontAwesomeIcon Wheatawn => CreateIcon("\uE2CD");
            public FontAwesomeIcon Wheatawncircleexclamation => CreateIcon("\uE598");
            public FontAwesomeIcon Wheatawnslash => CreateIcon("\uE338");
            public FontAwesomeIcon Wheatslash => CreateIcon("\uE339");
            public FontAwesomeIcon Wheelchair => CreateIcon("\uF193");
            public FontAwesomeIcon Wheelchairmove => CreateIcon("\uE2CE");
            public FontAwesomeIcon Whiskeyglass => CreateIcon("\uF7A0");
            public FontAwesomeIcon Whiskeyglassice => CreateIcon("\uF7A1");
            public FontAwesomeIcon Whistle => CreateIcon("\uF460");
            public FontAwesomeIcon Whmcs => CreateIcon("\uF40D");
            public FontAwesomeIcon Wifi => CreateIcon("\uF1EB");
            public FontAwesomeIcon Wifiexclamation => CreateIcon("\uE2CF");
            public FontAwesomeIcon Wififair => CreateIcon("\uF6AB");
            public FontAwesomeIcon Wifislash => CreateIcon("\uF6AC");
            public FontAwesomeIcon Wifiweak => CreateIcon("\uF6AA");
            public FontAwesomeIcon Wikipediaw => CreateIcon("\uF266");
            public FontAwesomeIcon Wind => CreateIcon("\uF72E");
            public FontAwesomeIcon Windturbine => CreateIcon("\uF89B");
            public FontAwesomeIcon Windwarning => CreateIcon("\uF776");
            public FontAwesomeIcon Window => CreateIcon("\uF40E");
            public FontAwesomeIcon Windowflip => CreateIcon("\uF40F");
            public FontAwesomeIcon Windowframe => CreateIcon("\uE04F");
            public FontAwesomeIcon Windowframeopen => CreateIcon("\uE050");
            public FontAwesomeIcon Windowmaximize => CreateIcon("\uF2D0");
            public FontAwesomeIcon Windowminimize => CreateIcon("\uF2D1");
            public FontAwesomeIcon Windowrestore => CreateIcon("\uF2D2");
            public FontAwesomeIcon Windows => CreateIcon("\uF17A");
            public FontAwesomeIcon Windsock => CreateIcon("\uF777");
            public FontAwesomeIcon Winebottle => CreateIcon("\uF72F");
            public FontAwesomeIcon Wineglass => CreateIcon("\uF4E3");
            public FontAwesomeIcon Wineglasscrack => CreateIcon("\uF4BB");
            public FontAwesomeIcon Wineglassempty => CreateIcon("\uF5CE");
            public FontAwesomeIcon Wirsindhandwerk => CreateIcon("\uE2D0");
            public FontAwesomeIcon Wix => CreateIcon("\uF5CF");
            public FontAwesomeIcon Wizardsofthecoast => CreateIcon("\uF730");
            public FontAwesomeIcon Wodu => CreateIcon("\uE088");
            public FontAwesomeIcon Wolfpackbattalion => CreateIcon("\uF514");
            public FontAwesomeIcon Wonsign => CreateIcon("\uF159");
            public FontAwesomeIcon Wordpress => CreateIcon("\uF19A");
            public FontAwesomeIcon Wordpresssimple => CreateIcon("\uF411");
            public FontAwesomeIcon Worm => CreateIcon("\uE599");
            public FontAwesomeIcon Wpbeginner => CreateIcon("\uF297");
            public FontAwesomeIcon Wpexplorer => CreateIcon("\uF2DE");
            public FontAwesomeIcon Wpforms => CreateIcon("\uF298");
            public FontAwesomeIcon Wpressr => CreateIcon("\uF3E4");
            public FontAwesomeIcon Wreath => CreateIcon("\uF7E2");
            public FontAwesomeIcon Wreathlaurel => CreateIcon("\uE5D2");
            public FontAwesomeIcon Wrench => CreateIcon("\uF0AD");
            public FontAwesomeIcon Wrenchsimple => CreateIcon("\uE2D1");
            /// <summary>
            /// Another plain-letter glyph. It is distinct from the neighbouring Xmark and Xtwitter
            /// entries, which use escaped code points.
            /// </summary>
            public FontAwesomeIcon X => CreateIcon("X");
            public FontAwesomeIcon Xray => CreateIcon("\uF497");
            public FontAwesomeIcon Xtwitter => CreateIcon("\uE61B");
            public FontAwesomeIcon Xbox => CreateIcon("\uF412");
            public FontAwesomeIcon Xing => CreateIcon("\uF168");
            public FontAwesomeIcon Xmark => CreateIcon("\uF00D");
            public FontAwesomeIcon Xmarklarge => CreateIcon("\uE59B");
            public FontAwesomeIcon Xmarktoslot => CreateIcon("\uF771");
            public FontAwesomeIcon Xmarkslines => CreateIcon("\uE59A");
            /// <summary>
            /// Plain letter, stored under its own one-character key like W, X and Z.
            /// </summary>
            public FontAwesomeIcon Y => CreateIcon("Y");
            public FontAwesomeIcon Ycombinator => CreateIcon("\uF23B");
            public FontAwesomeIcon Yahoo => CreateIcon("\uF19E");
            public FontAwesomeIcon Yammer => CreateIcon("\uF840");
            public FontAwesomeIcon Yandex => CreateIcon("\uF413");
            public FontAwesomeIcon Yandexinternational => CreateIcon("\uF414");
            public FontAwesomeIcon Yarn => CreateIcon("\uF7E3");
            public FontAwesomeIcon Yelp => CreateIcon("\uF1E9");
            public FontAwesomeIcon Yensign => CreateIcon("\uF157");
            public FontAwesomeIcon Yinyang => CreateIcon("\uF6AD");
            public FontAwesomeIcon Yoast => CreateIcon("\uF2B1");
            public FontAwesomeIcon Youtube => CreateIcon("\uF167");
            /// <summary>
            /// Plain letter, cached under the single character as with W, X and Y.
            /// </summary>
            public FontAwesomeIcon Z => CreateIcon("Z");
            /// <summary>
            /// Last entry of this range. A new icon needs only another property of the same form,
            /// since CreateIcon takes care of the caching.
            /// </summary>
            public FontAwesomeIcon Zhihu => CreateIcon("\uF63F");
        }
    }
}
