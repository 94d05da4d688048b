/*
 * Exposes a long run of named, read-only properties on the nested IconPack class. Each one turns a
 * fixed one-character string into a FontAwesomeIcon by calling CreateIcon. Nothing here holds
 * state or caches a result, so every read calls CreateIcon again with the same literal, and
 * whether two reads give equal objects depends only on CreateIcon. Fa and IconPack are both
 * partial, so these members join others declared under the same types, and every property name
 * must stay unique across all of those declarations or the build fails. None of these members is
 * static, so callers need an IconPack instance.
 */
namespace UIUtilities
{
    public partial class Fa
    {
        public partial class IconPack
        {
            public FontAwesomeIcon Rulercombined
            { get { return CreateIcon("\uF546"); } }
            /// <summary>
            /// Rulerhorizontal uses F547 and Rulervertical uses F548, one step apart, while
            /// Rulertriangle sits between them by name but uses F61C. The constants do not follow
            /// name order, so copy each one exactly rather than working it out from a neighbour.
            /// </summary>
            public FontAwesomeIcon Rulerhorizontal
            { get { return CreateIcon("\uF547"); } }
            public FontAwesomeIcon Rulertriangle
            { get { return CreateIcon("\uF61C"); } }
            public FontAwesomeIcon Rulervertical
            { get { return CreateIcon("\uF548"); } }
            public FontAwesomeIcon Rupeesign
            { get { return CreateIcon("\uF156"); } }
            public FontAwesomeIcon Rupiahsign
            { get { return CreateIcon("\uE23D"); } }
            public FontAwesomeIcon Rust
            { get { return CreateIcon("\uE07A"); } }
            public FontAwesomeIcon Rv
            { get { return CreateIcon("\uF7BE"); } }
            public FontAwesomeIcon S
            { get { return CreateIcon("S"); } }
            public FontAwesomeIcon Sack
            { get { return CreateIcon("\uF81C"); } }
            /// <summary>
            /// Sack is F81C and Sackdollar is F81D, one apart, but Sackxmark jumps to E56A. A
            /// shared name prefix does not imply neighbouring values anywhere in this class.
            /// </summary>
            public FontAwesomeIcon Sackdollar
            { get { return CreateIcon("\uF81D"); } }
            public FontAwesomeIcon Sackxmark
            { get { return CreateIcon("\uE56A"); } }
            public FontAwesomeIcon Safari
            { get { return CreateIcon("\uF267"); } }
            public FontAwesomeIcon Sailboat
            { get { return CreateIcon("\uE445"); } }
            public FontAwesomeIcon Salad
            { get { return CreateIcon("\uF81E"); } }
            public FontAwesomeIcon Salesforce
            { get { return CreateIcon("\uF83B"); } }
            public FontAwesomeIcon Saltshaker
            { get { return CreateIcon("\uE446"); } }
            public FontAwesomeIcon Sandwich
            { get { return CreateIcon("\uF81F"); } }
            public FontAwesomeIcon Sass
            { get { return CreateIcon("\uF41E"); } }
            public FontAwesomeIcon Satellite
            { get { return CreateIcon("\uF7BF"); } }
            public FontAwesomeIcon Satellitedish
            { get { return CreateIcon("\uF7C0"); } }
            public FontAwesomeIcon Sausage
            { get { return CreateIcon("\uF820"); } }
            public FontAwesomeIcon Saxophone
            { get { return CreateIcon("\uF8DC"); } }
            public FontAwesomeIcon Saxophonefire
            { get { return CreateIcon("\uF8DB"); } }
            /// <summary>
            /// Scaleunbalanced (F515) and Scaleunbalancedflip (F516) are consecutive, while
            /// Scalebalanced is F24E. The flip variant is one above its base here, but the class
            /// does not keep that as a general rule.
            /// </summary>
            public FontAwesomeIcon Scalebalanced
            { get { return CreateIcon("\uF24E"); } }
            public FontAwesomeIcon Scaleunbalanced
            { get { return CreateIcon("\uF515"); } }
            public FontAwesomeIcon Scaleunbalancedflip
            { get { return CreateIcon("\uF516"); } }
            public FontAwesomeIcon Scalpel
            { get { return CreateIcon("\uF61D"); } }
            public FontAwesomeIcon Scalpellinedashed
            { get { return CreateIcon("\uF61E"); } }
            public FontAwesomeIcon Scannergun
            { get { return CreateIcon("\uF488"); } }
            public FontAwesomeIcon Scannerimage
            { get { return CreateIcon("\uF8F3"); } }
            public FontAwesomeIcon Scannerkeyboard
            { get { return CreateIcon("\uF489"); } }
            public FontAwesomeIcon Scannertouchscreen
            { get { return CreateIcon("\uF48A"); } }
            public FontAwesomeIcon Scarecrow
            { get { return CreateIcon("\uF70D"); } }
            public FontAwesomeIcon Scarf
            { get { return CreateIcon("\uF7C1"); } }
            public FontAwesomeIcon Schlix
            { get { return CreateIcon("\uF3EA"); } }
            public FontAwesomeIcon School
            { get { return CreateIcon("\uF549"); } }
            /// <summary>
            /// The three Schoolcircle entries, then Schoolflag and Schoollock, run consecutively in
            /// name order. Counting from Schoolcirclecheck at E56B, adding 4 gives Schoollock at
            /// E56F, so the run can be checked by counting after an edit.
            /// </summary>
            public FontAwesomeIcon Schoolcirclecheck
            { get { return CreateIcon("\uE56B"); } }
            public FontAwesomeIcon Schoolcircleexclamation
            { get { return CreateIcon("\uE56C"); } }
            public FontAwesomeIcon Schoolcirclexmark
            { get { return CreateIcon("\uE56D"); } }
            public FontAwesomeIcon Schoolflag
            { get { return CreateIcon("\uE56E"); } }
            public FontAwesomeIcon Schoollock
            { get { return CreateIcon("\uE56F"); } }
            public FontAwesomeIcon Scissors
            { get { return CreateIcon("\uF0C4"); } }
            /// <summary>
            /// Screenusers comes before Screencast even though it sorts after it. Declaration order
            /// has no effect on behaviour, because each property is reached by its name. A new
            /// entry can go anywhere in this class body, or in another declaration of the partial
            /// class.
            /// </summary>
            public FontAwesomeIcon Screenusers
            { get { return CreateIcon("\uF63D"); } }
            public FontAwesomeIcon Screencast
            { get { return CreateIcon("\uE23E"); } }
            public FontAwesomeIcon Screenpal
            { get { return CreateIcon("\uE570"); } }
            public FontAwesomeIcon Screwdriver
            { get { return CreateIcon("\uF54A"); } }
            public FontAwesomeIcon Screwdriverwrench
            { get { return CreateIcon("\uF7D9"); } }
            public FontAwesomeIcon Scribble
            { get { return CreateIcon("\uE23F"); } }
            public FontAwesomeIcon Scribd
            { get { return CreateIcon("\uF28A"); } }
            public FontAwesomeIcon Scroll
            { get { return CreateIcon("\uF70E"); } }
            public FontAwesomeIcon Scrollold
            { get { return CreateIcon("\uF70F"); } }
            public FontAwesomeIcon Scrolltorah
            { get { return CreateIcon("\uF6A0"); } }
            public FontAwesomeIcon Scrubber
            { get { return CreateIcon("\uF2F8"); } }
            public FontAwesomeIcon Scythe
            { get { return CreateIcon("\uF710"); } }
            /// <summary>
            /// Sdcard and Sdcards differ by one trailing letter but use unrelated values (F7C2 and
            /// E240), as do Simcard and Simcards further down. Check which form a caller wants,
            /// because a slip between them still compiles and quietly passes a different string.
            /// </summary>
            public FontAwesomeIcon Sdcard
            { get { return CreateIcon("\uF7C2"); } }
            public FontAwesomeIcon Sdcards
            { get { return CreateIcon("\uE240"); } }
            public FontAwesomeIcon Seal
            { get { return CreateIcon("\uE241"); } }
            public FontAwesomeIcon Sealexclamation
            { get { return CreateIcon("\uE242"); } }
            public FontAwesomeIcon Sealquestion
            { get { return CreateIcon("\uE243"); } }
            public FontAwesomeIcon Searchengin
            { get { return CreateIcon("\uF3EB"); } }
            public FontAwesomeIcon Seatairline
            { get { return CreateIcon("\uE244"); } }
            public FontAwesomeIcon Section
            { get { return CreateIcon("\uE447"); } }
            public FontAwesomeIcon Seedling
            { get { return CreateIcon("\uF4D8"); } }
            public FontAwesomeIcon Sellcast
            { get { return CreateIcon("\uF2DA"); } }
            public FontAwesomeIcon Sellsy
            { get { return CreateIcon("\uF213"); } }
            /// <summary>
            /// Semicolon passes the literal ";" instead of an escape. Inside a string literal the
            /// semicolon is an ordinary character, so the string has length 1, and the
            /// statement-ending semicolon comes after the closing parenthesis.
            /// </summary>
            public FontAwesomeIcon Semicolon
            { get { return CreateIcon(";"); } }
            public FontAwesomeIcon Sendback
            { get { return CreateIcon("\uF87E"); } }
            public FontAwesomeIcon Sendbackward
            { get { return CreateIcon("\uF87F"); } }
            /// <summary>
            /// The Sensor family spans E028 to E02C but does not follow name order. Sensor is E028,
            /// Sensortriangleexclamation E029, Sensorfire E02A, Sensoron E02B and Sensorcloud E02C.
            /// A value cannot be found from a property's place in the list.
            /// </summary>
            public FontAwesomeIcon Sensor
            { get { return CreateIcon("\uE028"); } }
            public FontAwesomeIcon Sensorcloud
            { get { return CreateIcon("\uE02C"); } }
            public FontAwesomeIcon Sensorfire
            { get { return CreateIcon("\uE02A"); } }
            public FontAwesomeIcon Sensoron
            { get { return CreateIcon("\uE02B"); } }
            public FontAwesomeIcon Sensortriangleexclamation
            { get { return CreateIcon("\uE029"); } }
            public FontAwesomeIcon Server
            { get { return CreateIcon("\uF233"); } }
            public FontAwesomeIcon Servicestack
            { get { return CreateIcon("\uF3EC"); } }
            public FontAwesomeIcon Shapes
            { get { return CreateIcon("\uF61F"); } }
            public FontAwesomeIcon Share
            { get { return CreateIcon("\uF064"); } }
            public FontAwesomeIcon Shareall
            { get { return CreateIcon("\uF367"); } }
            public FontAwesomeIcon Sharefromsquare
            { get { return CreateIcon("\uF14D"); } }
            public FontAwesomeIcon Sharenodes
            { get { return CreateIcon("\uF1E0"); } }
            public FontAwesomeIcon Sheep
            { get { return CreateIcon("\uF711"); } }
            public FontAwesomeIcon Sheetplastic
            { get { return CreateIcon("\uE571"); } }
            public FontAwesomeIcon Shekelsign
            { get { return CreateIcon("\uF20B"); } }
            public FontAwesomeIcon Shelves
            { get { return CreateIcon("\uF480"); } }
            public FontAwesomeIcon Shelvesempty
            { get { return CreateIcon("\uE246"); } }
            /// <summary>
            /// Within the Shield group, Shieldexclamation, Shieldkeyhole, Shieldminus, Shieldplus,
            /// Shieldslash and Shieldxmark step by one from E247 to E24C in name order. Shieldcat,
            /// Shielddog, Shieldheart and Shieldquartered sit between them by name but take E572 to
            /// E575. Shield, Shieldcheck, Shieldcross, Shieldhalved and Shieldvirus use unrelated
            /// values.
            /// </summary>
            public FontAwesomeIcon Shield
            { get { return CreateIcon("\uF132"); } }
            public FontAwesomeIcon Shieldcat
            { get { return CreateIcon("\uE572"); } }
            public FontAwesomeIcon Shieldcheck
            { get { return CreateIcon("\uF2F7"); } }
            public FontAwesomeIcon Shieldcross
            { get { return CreateIcon("\uF712"); } }
            public FontAwesomeIcon Shielddog
            { get { return CreateIcon("\uE573"); } }
            public FontAwesomeIcon Shieldexclamation
            { get { return CreateIcon("\uE247"); } }
            public FontAwesomeIcon Shieldhalved
            { get { return CreateIcon("\uF3ED"); } }
            public FontAwesomeIcon Shieldheart
            { get { return CreateIcon("\uE574"); } }
            public FontAwesomeIcon Shieldkeyhole
            { get { return CreateIcon("\uE248"); } }
            public FontAwesomeIcon Shieldminus
            { get { return CreateIcon("\uE249"); } }
            public FontAwesomeIcon Shieldplus
            { get { return CreateIcon("\uE24A"); } }
            public FontAwesomeIcon Shieldquartered
            { get { return CreateIcon("\uE575"); } }
            public FontAwesomeIcon Shieldslash
            { get { return CreateIcon("\uE24B"); } }
            public FontAwesomeIcon Shieldvirus
            { get { return CreateIcon("\uE06C"); } }
            public FontAwesomeIcon Shieldxmark
            { get { return CreateIcon("\uE24C"); } }
            public FontAwesomeIcon Ship
            { get { return CreateIcon("\uF21A"); } }
            /// <summary>
            /// Shirtlongsleeve, Shirtrunning and Shirttanktop step by one from E3C7 to E3C9. Shirt
            /// and Shirtsinbulk (F553 and F214) stand apart, so the shared prefix is the only link
            /// between them.
            /// </summary>
            public FontAwesomeIcon Shirt
            { get { return CreateIcon("\uF553"); } }
            public FontAwesomeIcon Shirtlongsleeve
            { get { return CreateIcon("\uE3C7"); } }
            public FontAwesomeIcon Shirtrunning
            { get { return CreateIcon("\uE3C8"); } }
            public FontAwesomeIcon Shirttanktop
            { get { return CreateIcon("\uE3C9"); } }
            public FontAwesomeIcon Shirtsinbulk
            { get { return CreateIcon("\uF214"); } }
            public FontAwesomeIcon Shishkebab
            { get { return CreateIcon("\uF821"); } }
            public FontAwesomeIcon Shoeprints
            { get { return CreateIcon("\uF54B"); } }
            public FontAwesomeIcon Shoelace
            { get { return CreateIcon("\uE60C"); } }
            public FontAwesomeIcon Shop
            { get { return CreateIcon("\uF54F"); } }
            public FontAwesomeIcon Shoplock
            { get { return CreateIcon("\uE4A5"); } }
            public FontAwesomeIcon Shopslash
            { get { return CreateIcon("\uE070"); } }
            public FontAwesomeIcon Shopify
            { get { return CreateIcon("\uE057"); } }
            public FontAwesomeIcon Shopware
            { get { return CreateIcon("\uF5B5"); } }
            public FontAwesomeIcon Shovel
            { get { return CreateIcon("\uF713"); } }
            public FontAwesomeIcon Shovelsnow
            { get { return CreateIcon("\uF7C3"); } }
            public FontAwesomeIcon Shower
            { get { return CreateIcon("\uF2CC"); } }
            public FontAwesomeIcon Showerdown
            { get { return CreateIcon("\uE24D"); } }
            public FontAwesomeIcon Shredder
            { get { return CreateIcon("\uF68A"); } }
            public FontAwesomeIcon Shrimp
            { get { return CreateIcon("\uE448"); } }
            public FontAwesomeIcon Shuffle
            { get { return CreateIcon("\uF074"); } }
            public FontAwesomeIcon Shutters
            { get { return CreateIcon("\uE449"); } }
            /// <summary>
            /// Shuttlespace is declared before Shuttlecock although it sorts after it. As
            /// elsewhere, the order only affects reading the file, never what a property returns.
            /// </summary>
            public FontAwesomeIcon Shuttlespace
            { get { return CreateIcon("\uF197"); } }
            public FontAwesomeIcon Shuttlecock
            { get { return CreateIcon("\uF45B"); } }
            public FontAwesomeIcon Sickle
            { get { return CreateIcon("\uF822"); } }
            public FontAwesomeIcon Sidebar
            { get { return CreateIcon("\uE24E"); } }
            public FontAwesomeIcon Sidebarflip
            { get { return CreateIcon("\uE24F"); } }
            public FontAwesomeIcon Sigma
            { get { return CreateIcon("\uF68B"); } }
            public FontAwesomeIcon Signhanging
            { get { return CreateIcon("\uF4D9"); } }
            public FontAwesomeIcon Signpost
            { get { return CreateIcon("\uE624"); } }
            public FontAwesomeIcon Signposts
            { get { return CreateIcon("\uE625"); } }
            public FontAwesomeIcon Signpostswrench
            { get { return CreateIcon("\uE626"); } }
            /// <summary>
            /// Signal comes after the Signpost entries although it sorts before them. Within the
            /// Signal group that follows, names are in order but values are not.
            /// </summary>
            public FontAwesomeIcon Signal
            { get { return CreateIcon("\uF012"); } }
            /// <summary>
            /// The Signalbars entries are listed by name, but their values go F690, F692, F693,
            /// F694, F691. Signalbarsweak holds the value one above plain Signalbars even though it
            /// is listed last. Matching a value to a name by position in this run would pair the
            /// wrong entries.
            /// </summary>
            public FontAwesomeIcon Signalbars
            { get { return CreateIcon("\uF690"); } }
            public FontAwesomeIcon Signalbarsfair
            { get { return CreateIcon("\uF692"); } }
            public FontAwesomeIcon Signalbarsgood
            { get { return CreateIcon("\uF693"); } }
            public FontAwesomeIcon Signalbarsslash
            { get { return CreateIcon("\uF694"); } }
            public FontAwesomeIcon Signalbarsweak
            { get { return CreateIcon("\uF691"); } }
            /// <summary>
            /// Signalweak F68C, Signalfair F68D, Signalgood F68E and Signalstrong F68F rise by one
            /// each. Signalslash continues at F695, one past Signalbarsslash at F694, so the Signal
            /// and Signalbars groups together fill F68C to F695 without a gap.
            /// </summary>
            public FontAwesomeIcon Signalfair
            { get { return CreateIcon("\uF68D"); } }
            public FontAwesomeIcon Signalgood
            { get { return CreateIcon("\uF68E"); } }
            /// <summary>
            /// Signalmessenger sits inside the Signal group by name only. Its value, E663, lies
            /// outside the F68C to F695 range that the other Signal entries use.
            /// </summary>
            public FontAwesomeIcon Signalmessenger
            { get { return CreateIcon("\uE663"); } }
            public FontAwesomeIcon Signalslash
            { get { return CreateIcon("\uF695"); } }
            public FontAwesomeIcon Signalstream
            { get { return CreateIcon("\uF8DD"); } }
            public FontAwesomeIcon Signalstreamslash
            { get { return CreateIcon("\uE250"); } }
            public FontAwesomeIcon Signalstrong
            { get { return CreateIcon("\uF68F"); } }
            public FontAwesomeIcon Signalweak
            { get { return CreateIcon("\uF68C"); } }
            public FontAwesomeIcon Signature
            { get { return CreateIcon("\uF5B7"); } }
            public FontAwesomeIcon Signaturelock
            { get { return CreateIcon("\uE3CA"); } }
            public FontAwesomeIcon Signatureslash
            { get { return CreateIcon("\uE3CB"); } }
            public FontAwesomeIcon Signspost
            { get { return CreateIcon("\uF277"); } }
            public FontAwesomeIcon Simcard
            { get { return CreateIcon("\uF7C4"); } }
            public FontAwesomeIcon Simcards
            { get { return CreateIcon("\uE251"); } }
            public FontAwesomeIcon Simplybuilt
            { get { return CreateIcon("\uF215"); } }
            public FontAwesomeIcon Sink
            { get { return CreateIcon("\uE06D"); } }
            public FontAwesomeIcon Siren
            { get { return CreateIcon("\uE02D"); } }
            public FontAwesomeIcon Sirenon
            { get { return CreateIcon("\uE02E"); } }
            public FontAwesomeIcon Sistrix
            { get { return CreateIcon("\uF3EE"); } }
            public FontAwesomeIcon Sitemap
            { get { return CreateIcon("\uF0E8"); } }
            public FontAwesomeIcon Sith
            { get { return CreateIcon("\uF512"); } }
            public FontAwesomeIcon Sitrox
            { get { return CreateIcon("\uE44A"); } }
            public FontAwesomeIcon Skeleton
            { get { return CreateIcon("\uF620"); } }
            public FontAwesomeIcon Skeletonribs
            { get { return CreateIcon("\uE5CB"); } }
            public FontAwesomeIcon Sketch
            { get { return CreateIcon("\uF7C6"); } }
            public FontAwesomeIcon Skiboot
            { get { return CreateIcon("\uE3CC"); } }
            public FontAwesomeIcon Skibootski
            { get { return CreateIcon("\uE3CD"); } }
            public FontAwesomeIcon Skull
            { get { return CreateIcon("\uF54C"); } }
            public FontAwesomeIcon Skullcow
            { get { return CreateIcon("\uF8DE"); } }
            public FontAwesomeIcon Skullcrossbones
            { get { return CreateIcon("\uF714"); } }
            public FontAwesomeIcon Skyatlas
            { get { return CreateIcon("\uF216"); } }
            public FontAwesomeIcon Skype
            { get { return CreateIcon("\uF17E"); } }
            public FontAwesomeIcon Slack
            { get { return CreateIcon("\uF198"); } }
            public FontAwesomeIcon Slash
            { get { return CreateIcon("\uF715"); } }
            /// <summary>
            /// Slashback passes "\\", which the compiler reads as one backslash, so the string has
            /// length 1. A single backslash would escape the closing quote and leave the literal
            /// unterminated, so the file would not build.
            /// </summary>
            public FontAwesomeIcon Slashback
            { get { return CreateIcon("\\"); } }
            /// <summary>
            /// Slashforward passes "/" directly, because a forward slash needs no escape inside a
            /// C# string literal.
            /// </summary>
            public FontAwesomeIcon Slashforward
            { get { return CreateIcon("/"); } }
            public FontAwesomeIcon Sleigh
            { get { return CreateIcon("\uF7CC"); } }
            public FontAwesomeIcon Slider
            { get { return CreateIcon("\uE252"); } }
            public FontAwesomeIcon Sliders
            { get { return CreateIcon("\uF1DE"); } }
            public FontAwesomeIcon Sliderssimple
            { get { return CreateIcon("\uE253"); } }
            public FontAwesomeIcon Slidersup
            { get { return CreateIcon("\uF3F1"); } }
            public FontAwesomeIcon Slideshare
            { get { return CreateIcon("\uF1E7"); } }
            public FontAwesomeIcon Slotmachine
            { get { return CreateIcon("\uE3CE"); } }
            public FontAwesomeIcon Smog
            { get { return CreateIcon("\uF75F"); } }
            public FontAwesomeIcon Smoke
            { get { return CreateIcon("\uF760"); } }
            public FontAwesomeIcon Smoking
            { get { return CreateIcon("\uF48D"); } }
            public FontAwesomeIcon Snake
            { get { return CreateIcon("\uF716"); } }
            public FontAwesomeIcon Snapchat
            { get { return CreateIcon("\uF2AB"); } }
            public FontAwesomeIcon Snooze
            { get { return CreateIcon("\uF880"); } }
            public FontAwesomeIcon Snowblowing
            { get { return CreateIcon("\uF761"); } }
            /// <summary>
            /// Snowflake (F2DC), Snowflakedroplets (E5C1) and Snowflakes (F7CF) share a stem but
            /// not a numeric range. Snowflake and Snowflakes differ by one letter yet pass very
            /// different strings.
            /// </summary>
            public FontAwesomeIcon Snowflake
            { get { return CreateIcon("\uF2DC"); } }
            public FontAwesomeIcon Snowflakedroplets
            { get { return CreateIcon("\uE5C1"); } }
            public FontAwesomeIcon Snowflakes
            { get { return CreateIcon("\uF7CF"); } }
            public FontAwesomeIcon Snowman
            { get { return CreateIcon("\uF7D0"); } }
            public FontAwesomeIcon Snowmanhead
            { get { return CreateIcon("\uF79B"); } }
            public FontAwesomeIcon Snowplow
            { get { return CreateIcon("\uF7D2"); } }
            public FontAwesomeIcon Soap
            { get { return CreateIcon("\uE06E"); } }
            public FontAwesomeIcon Socks
            { get { return CreateIcon("\uF696"); } }
            public FontAwesomeIcon Softserve
            { get { return CreateIcon("\uE400"); } }
            public FontAwesomeIcon Solarpanel
            { get { return CreateIcon("\uF5BA"); } }
            public FontAwesomeIcon Solarsystem
            { get { return CreateIcon("\uE02F"); } }
            /// <summary>
            /// Sort, Sortdown and Sortup run F0DC, F0DD, F0DE. Unlike most groups here, their
            /// values follow the order in which the names are listed.
            /// </summary>
            public FontAwesomeIcon Sort
            { get { return CreateIcon("\uF0DC"); } }
            public FontAwesomeIcon Sortdown
            { get { return CreateIcon("\uF0DD"); } }
            public FontAwesomeIcon Sortup
            { get { return CreateIcon("\uF0DE"); } }
            public FontAwesomeIcon Soundcloud
            { get { return CreateIcon("\uF1BE"); } }
            public FontAwesomeIcon Sourcetree
            { get { return CreateIcon("\uF7D3"); } }
            public FontAwesomeIcon Spa
            { get { return CreateIcon("\uF5BB"); } }
            public FontAwesomeIcon Spaceawesome
            { get { return CreateIcon("\uE5AC"); } }
            public FontAwesomeIcon Spacestationmoon
            { get { return CreateIcon("\uE033"); } }
            public FontAwesomeIcon Spacestationmoonconstruction
            { get { return CreateIcon("\uE034"); } }
            public FontAwesomeIcon Spade
            { get { return CreateIcon("\uF2F4"); } }
            public FontAwesomeIcon Spaghettimonsterflying
            { get { return CreateIcon("\uF67B"); } }
            public FontAwesomeIcon Sparkle
            { get { return CreateIcon("\uE5D6"); } }
            public FontAwesomeIcon Sparkles
            { get { return CreateIcon("\uF890"); } }
            public FontAwesomeIcon Speakap
            { get { return CreateIcon("\uF3F3"); } }
            public FontAwesomeIcon Speaker
            { get { return CreateIcon("\uF8DF"); } }
            public FontAwesomeIcon Speakerdeck
            { get { return CreateIcon("\uF83C"); } }
            public FontAwesomeIcon Speakers
            { get { return CreateIcon("\uF8E0"); } }
            public FontAwesomeIcon Spellcheck
            { get { return CreateIcon("\uF891"); } }
            public FontAwesomeIcon Spider
            { get { return CreateIcon("\uF717"); } }
            public FontAwesomeIcon Spiderblackwidow
            { get { return CreateIcon("\uF718"); } }
            public FontAwesomeIcon Spiderweb
            { get { return CreateIcon("\uF719"); } }
            /// <summary>
            /// Spinner is F110, Spinnerscale E62A and Spinnerthird F3F4. The three share a prefix
            /// but no value pattern, so each one is its own constant.
            /// </summary>
            public FontAwesomeIcon Spinner
            { get { return CreateIcon("\uF110"); } }
            public FontAwesomeIcon Spinnerscale
            { get { return CreateIcon("\uE62A"); } }
            public FontAwesomeIcon Spinnerthird
            { get { return CreateIcon("\uF3F4"); } }
            public FontAwesomeIcon Split
            { get { return CreateIcon("\uE254"); } }
            public FontAwesomeIcon Splotch
            { get { return CreateIcon("\uF5BC"); } }
            public FontAwesomeIcon Spoon
            { get { return CreateIcon("\uF2E5"); } }
            public FontAwesomeIcon Sportsball
            { get { return CreateIcon("\uE44B"); } }
            public FontAwesomeIcon Spotify
            { get { return CreateIcon("\uF1BC"); } }
            public FontAwesomeIcon Spraycan
            { get { return CreateIcon("\uF5BD"); } }
            public FontAwesomeIcon Spraycansparkles
            { get { return CreateIcon("\uF5D0"); } }
            public FontAwesomeIcon Sprinkler
            { get { return CreateIcon("\uE035"); } }
            public FontAwesomeIcon Sprinklerceiling
            { get { return CreateIcon("\uE44C"); } }
            /// <summary>
            /// Square takes F0C8 and shares no numeric pattern with the Square-prefixed entries
            /// after it. The prefix groups names only.
            /// </summary>
            public FontAwesomeIcon Square
            { get { return CreateIcon("\uF0C8"); } }
            /// <summary>
            /// Square0 through Square9 are one contiguous run in which the digit in the name is the
            /// offset from E255. For example, Square7 is E255 plus 7, which gives E25C, as written
            /// two entries below.
            /// </summary>
            public FontAwesomeIcon Square0
            { get { return CreateIcon("\uE255"); } }
            public FontAwesomeIcon Square1
            { get { return CreateIcon("\uE256"); } }
            public FontAwesomeIcon Square2
            { get { return CreateIcon("\uE257"); } }
            public FontAwesomeIcon Square3
            { get { return CreateIcon("\uE258"); } }
            public FontAwesomeIcon Square4
            { get { return CreateIcon("\uE259"); } }
            public FontAwesomeIcon Square5
            { get { return CreateIcon("\uE25A"); } }
            public FontAwesomeIcon Square6
            { get { return CreateIcon("\uE25B"); } }
            public FontAwesomeIcon Square7
            { get { return CreateIcon("\uE25C"); } }
            public FontAwesomeIcon Square8
            { get { return CreateIcon("\uE25D"); } }
            public FontAwesomeIcon Square9
            { get { return CreateIcon("\uE25E"); } }
            /// <summary>
            /// Squarea continues the digit run at E25F, one past Square9 at E25E. The later
            /// single-letter entries do not keep this step.
            /// </summary>
            public FontAwesomeIcon Squarea
            { get { return CreateIcon("\uE25F"); } }
            public FontAwesomeIcon Squarealock
            { get { return CreateIcon("\uE44D"); } }
            public FontAwesomeIcon Squareampersand
            { get { return CreateIcon("\uE260"); } }
            /// <summary>
            /// Squarearrowdown, Squarearrowleft, Squarearrowright and Squarearrowup run F339 to
            /// F33C. The diagonal variants between them (E261, E262, E263 and F14C) come from other
            /// ranges, so only these four values can be counted.
            /// </summary>
            public FontAwesomeIcon Squarearrowdown
            { get { return CreateIcon("\uF339"); } }
            public FontAwesomeIcon Squarearrowdownleft
            { get { return CreateIcon("\uE261"); } }
            public FontAwesomeIcon Squarearrowdownright
            { get { return CreateIcon("\uE262"); } }
            public FontAwesomeIcon Squarearrowleft
            { get { return CreateIcon("\uF33A"); } }
            public FontAwesomeIcon Squarearrowright
            { get { return CreateIcon("\uF33B"); } }
            public FontAwesomeIcon Squarearrowup
            { get { return CreateIcon("\uF33C"); } }
            public FontAwesomeIcon Squarearrowupleft
            { get { return CreateIcon("\uE263"); } }
            public FontAwesomeIcon Squarearrowupright
            { get { return CreateIcon("\uF14C"); } }
            public FontAwesomeIcon Squareb
            { get { return CreateIcon("\uE264"); } }
            public FontAwesomeIcon Squarebehance
            { get { return CreateIcon("\uF1B5"); } }
            public FontAwesomeIcon Squarebinary
            { get { return CreateIcon("\uE69B"); } }
            public FontAwesomeIcon Squarebluesky
            { get { return CreateIcon("\uE6A3"); } }
            public FontAwesomeIcon Squarebolt
            { get { return CreateIcon("\uE265"); } }
            public FontAwesomeIcon Squarec
            { get { return CreateIcon("\uE266"); } }
            /// <summary>
            /// The caret entries are not in step. Down is F150, up F151 and right F152, but left
            /// jumps to F191, so left cannot be worked out from the other three.
            /// </summary>
            public FontAwesomeIcon Squarecaretdown
            { get { return CreateIcon("\uF150"); } }
            public FontAwesomeIcon Squarecaretleft
            { get { return CreateIcon("\uF191"); } }
            public FontAwesomeIcon Squarecaretright
            { get { return CreateIcon("\uF152"); } }
            public FontAwesomeIcon Squarecaretup
            { get { return CreateIcon("\uF151"); } }
            public FontAwesomeIcon Squarecheck
            { get { return CreateIcon("\uF14A"); } }
            /// <summary>
            /// The four Squarechevron entries run F329 to F32C in down, left, right, up order. Each
            /// one is one above the entry before it in name order.
            /// </summary>
            public FontAwesomeIcon Squarechevrondown
            { get { return CreateIcon("\uF329"); } }
            public FontAwesomeIcon Squarechevronleft
            { get { return CreateIcon("\uF32A"); } }
            public FontAwesomeIcon Squarechevronright
            { get { return CreateIcon("\uF32B"); } }
            public FontAwesomeIcon Squarechevronup
            { get { return CreateIcon("\uF32C"); } }
            public FontAwesomeIcon Squarecode
            { get { return CreateIcon("\uE267"); } }
            /// <summary>
            /// The single-letter Square entries after Squarea climb by two at first: b E264, c
            /// E266, d E268. Then the gaps grow, with e at E26D and f at E270, so a missing
            /// letter's value cannot be filled in by stepping.
            /// </summary>
            public FontAwesomeIcon Squared
            { get { return CreateIcon("\uE268"); } }
            public FontAwesomeIcon Squaredashed
            { get { return CreateIcon("\uE269"); } }
            public FontAwesomeIcon Squaredashedcircleplus
            { get { return CreateIcon("\uE5C2"); } }
            public FontAwesomeIcon Squaredivide
            { get { return CreateIcon("\uE26A"); } }
            public FontAwesomeIcon Squaredollar
            { get { return CreateIcon("\uF2E9"); } }
            public FontAwesomeIcon Squaredown
            { get { return CreateIcon("\uF350"); } }
            public FontAwesomeIcon Squaredownleft
            { get { return CreateIcon("\uE26B"); } }
            public FontAwesomeIcon Squaredownright
            { get { return CreateIcon("\uE26C"); } }
            public FontAwesomeIcon Squaredribbble
            { get { return CreateIcon("\uF397"); } }
            public FontAwesomeIcon Squaree
            { get { return CreateIcon("\uE26D"); } }
            public FontAwesomeIcon Squareellipsis
            { get { return CreateIcon("\uE26E"); } }
            public FontAwesomeIcon Squareellipsisvertical
            { get { return CreateIcon("\uE26F"); } }
            public FontAwesomeIcon Squareenvelope
            { get { return CreateIcon("\uF199"); } }
            public FontAwesomeIcon Squareexclamation
            { get { return CreateIcon("\uF321"); } }
            /// <summary>
            /// Squaref is the last entry in this declaration, at E270. Adding entries after it
            /// changes nothing about the existing ones, because each property stands alone.
            /// </summary>
            public FontAwesomeIcon Squaref
            { get { return CreateIcon("\uE270"); } }
        }
    }
}
