/*
 * Exposes a long run of read-only FontAwesomeIcon properties on the nested Fa.IconPack class, each
 * built on demand by passing a one-character string literal to CreateIcon. No property stores
 * anything: every read, of Bell or Calendar say, runs its getter again and returns whatever
 * CreateIcon hands back for that literal. The properties share no state and call nothing but
 * CreateIcon, so they can be read in any order and any number of times. The only thing that sets
 * one property apart from another is the escaped literal it passes.
 */
namespace UIUtilities {
	
	public partial class Fa {
		 
		public partial class IconPack
		{
			/// <summary>
			/// Every property below has this shape: a get-only accessor on an IconPack instance,
			/// with no backing field, whose body is a single call to CreateIcon. CreateIcon is
			/// called unqualified from an instance getter, so C# resolves it to a method of
			/// IconPack or its base, or to a static one of the enclosing Fa. The literal is the
			/// call's only input, so renaming a property changes what callers write but not what
			/// CreateIcon receives.
			/// </summary>
			public FontAwesomeIcon Barcodescan
			{
				// There is no set accessor, so any assignment to one of these properties is a
				// compile error. Each read is a fresh call, not a value cached in this class.
				get
				{
					// A \U escape takes exactly eight hex digits. For a value below 0x10000, as in
					// every literal in this file, it yields one UTF-16 char, so the string passed
					// has Length 1. Writing fewer digits after \U does not compile, and a value of
					// 0x10000 or more would give a two-char surrogate pair instead.
					return CreateIcon("\U0000f465");
				}
			}

			public FontAwesomeIcon Bars
			{
				get
				{
					return CreateIcon("\U0000f0c9");
				}
			}

			public FontAwesomeIcon Barsfilter
			{
				get
				{
					return CreateIcon("\U0000e0ad");
				}
			}

			public FontAwesomeIcon Barsprogress
			{
				get
				{
					return CreateIcon("\U0000f828");
				}
			}

			public FontAwesomeIcon Barssort
			{
				get
				{
					return CreateIcon("\U0000e0ae");
				}
			}

			public FontAwesomeIcon Barsstaggered
			{
				get
				{
					return CreateIcon("\U0000f550");
				}
			}

			public FontAwesomeIcon Baseball
			{
				get
				{
					return CreateIcon("\U0000f433");
				}
			}

			public FontAwesomeIcon Baseballbatball
			{
				get
				{
					return CreateIcon("\U0000f432");
				}
			}

			public FontAwesomeIcon Basketshopping
			{
				get
				{
					return CreateIcon("\U0000f291");
				}
			}

			public FontAwesomeIcon Basketshoppingminus
			{
				get
				{
					return CreateIcon("\U0000e652");
				}
			}

			public FontAwesomeIcon Basketshoppingplus
			{
				get
				{
					return CreateIcon("\U0000e653");
				}
			}

			public FontAwesomeIcon Basketshoppingsimple
			{
				get
				{
					return CreateIcon("\U0000e0af");
				}
			}

			public FontAwesomeIcon Basketball
			{
				get
				{
					return CreateIcon("\U0000f434");
				}
			}

			public FontAwesomeIcon Basketballhoop
			{
				get
				{
					return CreateIcon("\U0000f435");
				}
			}

			public FontAwesomeIcon Bat
			{
				get
				{
					return CreateIcon("\U0000f6b5");
				}
			}

			public FontAwesomeIcon Bath
			{
				get
				{
					return CreateIcon("\U0000f2cd");
				}
			}

			public FontAwesomeIcon Batterybolt
			{
				get
				{
					return CreateIcon("\U0000f376");
				}
			}

			/// <summary>
			/// The Battery literals do not follow the order of the names. Batteryempty passes f244,
			/// while Batteryfull, two properties later, passes f240, and f241 to f243 are spread
			/// across Batterythreequarters, Batteryhalf and Batteryquarter. When editing an entry,
			/// take its literal by name rather than by its position in the list.
			/// </summary>
			public FontAwesomeIcon Batteryempty
			{
				get
				{
					return CreateIcon("\U0000f244");
				}
			}

			public FontAwesomeIcon Batteryexclamation
			{
				get
				{
					return CreateIcon("\U0000e0b0");
				}
			}

			public FontAwesomeIcon Batteryfull
			{
				get
				{
					return CreateIcon("\U0000f240");
				}
			}

			public FontAwesomeIcon Batteryhalf
			{
				get
				{
					return CreateIcon("\U0000f242");
				}
			}

			public FontAwesomeIcon Batterylow
			{
				get
				{
					return CreateIcon("\U0000e0b1");
				}
			}

			public FontAwesomeIcon Batteryquarter
			{
				get
				{
					return CreateIcon("\U0000f243");
				}
			}

			public FontAwesomeIcon Batteryslash
			{
				get
				{
					return CreateIcon("\U0000f377");
				}
			}

			public FontAwesomeIcon Batterythreequarters
			{
				get
				{
					return CreateIcon("\U0000f241");
				}
			}

			public FontAwesomeIcon Battlenet
			{
				get
				{
					return CreateIcon("\U0000f835");
				}
			}

			public FontAwesomeIcon Bed
			{
				get
				{
					return CreateIcon("\U0000f236");
				}
			}

			public FontAwesomeIcon Bedbunk
			{
				get
				{
					return CreateIcon("\U0000f8f8");
				}
			}

			public FontAwesomeIcon Bedempty
			{
				get
				{
					return CreateIcon("\U0000f8f9");
				}
			}

			public FontAwesomeIcon Bedfront
			{
				get
				{
					return CreateIcon("\U0000f8f7");
				}
			}

			public FontAwesomeIcon Bedpulse
			{
				get
				{
					return CreateIcon("\U0000f487");
				}
			}

			public FontAwesomeIcon Bee
			{
				get
				{
					return CreateIcon("\U0000e0b2");
				}
			}

			public FontAwesomeIcon Beermug
			{
				get
				{
					return CreateIcon("\U0000e0b3");
				}
			}

			/// <summary>
			/// Closely related names can use far-apart values: Beermug passes e0b3 while
			/// Beermugempty passes f0fc. Nothing in this class checks which range a literal falls
			/// in, and CreateIcon receives it as written.
			/// </summary>
			public FontAwesomeIcon Beermugempty
			{
				get
				{
					return CreateIcon("\U0000f0fc");
				}
			}

			public FontAwesomeIcon Behance
			{
				get
				{
					return CreateIcon("\U0000f1b4");
				}
			}

			public FontAwesomeIcon Bell
			{
				get
				{
					return CreateIcon("\U0000f0f3");
				}
			}

			public FontAwesomeIcon Bellconcierge
			{
				get
				{
					return CreateIcon("\U0000f562");
				}
			}

			public FontAwesomeIcon Bellexclamation
			{
				get
				{
					return CreateIcon("\U0000f848");
				}
			}

			public FontAwesomeIcon Bellon
			{
				get
				{
					return CreateIcon("\U0000f8fa");
				}
			}

			public FontAwesomeIcon Bellplus
			{
				get
				{
					return CreateIcon("\U0000f849");
				}
			}

			public FontAwesomeIcon Bellring
			{
				get
				{
					return CreateIcon("\U0000e62c");
				}
			}

			public FontAwesomeIcon Bellschool
			{
				get
				{
					return CreateIcon("\U0000f5d5");
				}
			}

			public FontAwesomeIcon Bellschoolslash
			{
				get
				{
					return CreateIcon("\U0000f5d6");
				}
			}

			public FontAwesomeIcon Bellslash
			{
				get
				{
					return CreateIcon("\U0000f1f6");
				}
			}

			public FontAwesomeIcon Bells
			{
				get
				{
					return CreateIcon("\U0000f77f");
				}
			}

			public FontAwesomeIcon Benchtree
			{
				get
				{
					return CreateIcon("\U0000e2e7");
				}
			}

			public FontAwesomeIcon Beziercurve
			{
				get
				{
					return CreateIcon("\U0000f55b");
				}
			}

			public FontAwesomeIcon Bicycle
			{
				get
				{
					return CreateIcon("\U0000f206");
				}
			}

			public FontAwesomeIcon Bilibili
			{
				get
				{
					return CreateIcon("\U0000e3d9");
				}
			}

			public FontAwesomeIcon Billboard
			{
				get
				{
					return CreateIcon("\U0000e5cd");
				}
			}

			public FontAwesomeIcon Bimobject
			{
				get
				{
					return CreateIcon("\U0000f378");
				}
			}

			public FontAwesomeIcon Binbottles
			{
				get
				{
					return CreateIcon("\U0000e5f5");
				}
			}

			public FontAwesomeIcon Binbottlesrecycle
			{
				get
				{
					return CreateIcon("\U0000e5f6");
				}
			}

			public FontAwesomeIcon Binrecycle
			{
				get
				{
					return CreateIcon("\U0000e5f7");
				}
			}

			public FontAwesomeIcon Binary
			{
				get
				{
					return CreateIcon("\U0000e33b");
				}
			}

			public FontAwesomeIcon Binarycirclecheck
			{
				get
				{
					return CreateIcon("\U0000e33c");
				}
			}

			public FontAwesomeIcon Binarylock
			{
				get
				{
					return CreateIcon("\U0000e33d");
				}
			}

			public FontAwesomeIcon Binaryslash
			{
				get
				{
					return CreateIcon("\U0000e33e");
				}
			}

			public FontAwesomeIcon Binoculars
			{
				get
				{
					return CreateIcon("\U0000f1e5");
				}
			}

			public FontAwesomeIcon Biohazard
			{
				get
				{
					return CreateIcon("\U0000f780");
				}
			}

			public FontAwesomeIcon Bird
			{
				get
				{
					return CreateIcon("\U0000e469");
				}
			}

			public FontAwesomeIcon Bitbucket
			{
				get
				{
					return CreateIcon("\U0000f171");
				}
			}

			public FontAwesomeIcon Bitcoin
			{
				get
				{
					return CreateIcon("\U0000f379");
				}
			}

			public FontAwesomeIcon Bitcoinsign
			{
				get
				{
					return CreateIcon("\U0000e0b4");
				}
			}

			public FontAwesomeIcon Bity
			{
				get
				{
					return CreateIcon("\U0000f37a");
				}
			}

			public FontAwesomeIcon Blacktie
			{
				get
				{
					return CreateIcon("\U0000f27e");
				}
			}

			public FontAwesomeIcon Blackberry
			{
				get
				{
					return CreateIcon("\U0000f37b");
				}
			}

			public FontAwesomeIcon Blanket
			{
				get
				{
					return CreateIcon("\U0000f498");
				}
			}

			public FontAwesomeIcon Blanketfire
			{
				get
				{
					return CreateIcon("\U0000e3da");
				}
			}

			public FontAwesomeIcon Blender
			{
				get
				{
					return CreateIcon("\U0000f517");
				}
			}

			public FontAwesomeIcon Blenderphone
			{
				get
				{
					return CreateIcon("\U0000f6b6");
				}
			}

			public FontAwesomeIcon Blinds
			{
				get
				{
					return CreateIcon("\U0000f8fb");
				}
			}

			public FontAwesomeIcon Blindsopen
			{
				get
				{
					return CreateIcon("\U0000f8fc");
				}
			}

			public FontAwesomeIcon Blindsraised
			{
				get
				{
					return CreateIcon("\U0000f8fd");
				}
			}

			public FontAwesomeIcon Block
			{
				get
				{
					return CreateIcon("\U0000e46a");
				}
			}

			public FontAwesomeIcon Blockbrick
			{
				get
				{
					return CreateIcon("\U0000e3db");
				}
			}

			public FontAwesomeIcon Blockbrickfire
			{
				get
				{
					return CreateIcon("\U0000e3dc");
				}
			}

			public FontAwesomeIcon Blockquestion
			{
				get
				{
					return CreateIcon("\U0000e3dd");
				}
			}

			public FontAwesomeIcon Blockquote
			{
				get
				{
					return CreateIcon("\U0000e0b5");
				}
			}

			public FontAwesomeIcon Blog
			{
				get
				{
					return CreateIcon("\U0000f781");
				}
			}

			public FontAwesomeIcon Blogger
			{
				get
				{
					return CreateIcon("\U0000f37c");
				}
			}

			public FontAwesomeIcon Bloggerb
			{
				get
				{
					return CreateIcon("\U0000f37d");
				}
			}

			public FontAwesomeIcon Blueberries
			{
				get
				{
					return CreateIcon("\U0000e2e8");
				}
			}

			public FontAwesomeIcon Bluesky
			{
				get
				{
					return CreateIcon("\U0000e671");
				}
			}

			public FontAwesomeIcon Bluetooth
			{
				get
				{
					return CreateIcon("\U0000f293");
				}
			}

			public FontAwesomeIcon Bluetoothb
			{
				get
				{
					return CreateIcon("\U0000f294");
				}
			}

			public FontAwesomeIcon Bold
			{
				get
				{
					return CreateIcon("\U0000f032");
				}
			}

			public FontAwesomeIcon Bolt
			{
				get
				{
					return CreateIcon("\U0000f0e7");
				}
			}

			public FontAwesomeIcon Boltauto
			{
				get
				{
					return CreateIcon("\U0000e0b6");
				}
			}

			public FontAwesomeIcon Boltlightning
			{
				get
				{
					return CreateIcon("\U0000e0b7");
				}
			}

			public FontAwesomeIcon Boltslash
			{
				get
				{
					return CreateIcon("\U0000e0b8");
				}
			}

			public FontAwesomeIcon Bomb
			{
				get
				{
					return CreateIcon("\U0000f1e2");
				}
			}

			public FontAwesomeIcon Bone
			{
				get
				{
					return CreateIcon("\U0000f5d7");
				}
			}

			public FontAwesomeIcon Bonebreak
			{
				get
				{
					return CreateIcon("\U0000f5d8");
				}
			}

			public FontAwesomeIcon Bong
			{
				get
				{
					return CreateIcon("\U0000f55c");
				}
			}

			public FontAwesomeIcon Book
			{
				get
				{
					return CreateIcon("\U0000f02d");
				}
			}

			/// <summary>
			/// From here the e0b9 to e0c1 literals climb through the Book group in name order, but
			/// f-range values such as Bookatlas's f558 and Bookbible's f647 are mixed in. The next
			/// literal cannot be inferred from its neighbour.
			/// </summary>
			public FontAwesomeIcon Bookarrowright
			{
				get
				{
					return CreateIcon("\U0000e0b9");
				}
			}

			public FontAwesomeIcon Bookarrowup
			{
				get
				{
					return CreateIcon("\U0000e0ba");
				}
			}

			public FontAwesomeIcon Bookatlas
			{
				get
				{
					return CreateIcon("\U0000f558");
				}
			}

			public FontAwesomeIcon Bookbible
			{
				get
				{
					return CreateIcon("\U0000f647");
				}
			}

			public FontAwesomeIcon Bookblank
			{
				get
				{
					return CreateIcon("\U0000f5d9");
				}
			}

			public FontAwesomeIcon Bookbookmark
			{
				get
				{
					return CreateIcon("\U0000e0bb");
				}
			}

			public FontAwesomeIcon Bookcirclearrowright
			{
				get
				{
					return CreateIcon("\U0000e0bc");
				}
			}

			public FontAwesomeIcon Bookcirclearrowup
			{
				get
				{
					return CreateIcon("\U0000e0bd");
				}
			}

			public FontAwesomeIcon Bookcopy
			{
				get
				{
					return CreateIcon("\U0000e0be");
				}
			}

			public FontAwesomeIcon Bookfont
			{
				get
				{
					return CreateIcon("\U0000e0bf");
				}
			}

			public FontAwesomeIcon Bookheart
			{
				get
				{
					return CreateIcon("\U0000f499");
				}
			}

			public FontAwesomeIcon Bookjournalwhills
			{
				get
				{
					return CreateIcon("\U0000f66a");
				}
			}

			public FontAwesomeIcon Bookmedical
			{
				get
				{
					return CreateIcon("\U0000f7e6");
				}
			}

			public FontAwesomeIcon Bookopen
			{
				get
				{
					return CreateIcon("\U0000f518");
				}
			}

			public FontAwesomeIcon Bookopencover
			{
				get
				{
					return CreateIcon("\U0000e0c0");
				}
			}

			public FontAwesomeIcon Bookopenreader
			{
				get
				{
					return CreateIcon("\U0000f5da");
				}
			}

			public FontAwesomeIcon Bookquran
			{
				get
				{
					return CreateIcon("\U0000f687");
				}
			}

			public FontAwesomeIcon Booksection
			{
				get
				{
					return CreateIcon("\U0000e0c1");
				}
			}

			public FontAwesomeIcon Bookskull
			{
				get
				{
					return CreateIcon("\U0000f6b7");
				}
			}

			public FontAwesomeIcon Booksparkles
			{
				get
				{
					return CreateIcon("\U0000f6b8");
				}
			}

			public FontAwesomeIcon Booktanakh
			{
				get
				{
					return CreateIcon("\U0000f827");
				}
			}

			public FontAwesomeIcon Bookuser
			{
				get
				{
					return CreateIcon("\U0000f7e7");
				}
			}

			/// <summary>
			/// Bookmark and Books come after Bookuser, so the listing is not sorted by the plain C#
			/// names. Scanning alphabetically for a property can miss it, and adding one means
			/// checking the whole class for a clash, since a duplicate property name does not
			/// compile.
			/// </summary>
			public FontAwesomeIcon Bookmark
			{
				get
				{
					return CreateIcon("\U0000f02e");
				}
			}

			public FontAwesomeIcon Bookmarkslash
			{
				get
				{
					return CreateIcon("\U0000e0c2");
				}
			}

			public FontAwesomeIcon Books
			{
				get
				{
					return CreateIcon("\U0000f5db");
				}
			}

			public FontAwesomeIcon Booksmedical
			{
				get
				{
					return CreateIcon("\U0000f7e8");
				}
			}

			public FontAwesomeIcon Boombox
			{
				get
				{
					return CreateIcon("\U0000f8a5");
				}
			}

			public FontAwesomeIcon Boot
			{
				get
				{
					return CreateIcon("\U0000f782");
				}
			}

			public FontAwesomeIcon Bootheeled
			{
				get
				{
					return CreateIcon("\U0000e33f");
				}
			}

			public FontAwesomeIcon Boothcurtain
			{
				get
				{
					return CreateIcon("\U0000f734");
				}
			}

			public FontAwesomeIcon Bootstrap
			{
				get
				{
					return CreateIcon("\U0000f836");
				}
			}

			/// <summary>
			/// The Border literals mostly climb from f84c, but Borderbottomright (f854), Bordertop
			/// (f855) and Bordertopleft (f853) break the run. The two center entries jump to f89c
			/// and f89d.
			/// </summary>
			public FontAwesomeIcon Borderall
			{
				get
				{
					return CreateIcon("\U0000f84c");
				}
			}

			public FontAwesomeIcon Borderbottom
			{
				get
				{
					return CreateIcon("\U0000f84d");
				}
			}

			public FontAwesomeIcon Borderbottomright
			{
				get
				{
					return CreateIcon("\U0000f854");
				}
			}

			public FontAwesomeIcon Bordercenterh
			{
				get
				{
					return CreateIcon("\U0000f89c");
				}
			}

			public FontAwesomeIcon Bordercenterv
			{
				get
				{
					return CreateIcon("\U0000f89d");
				}
			}

			public FontAwesomeIcon Borderinner
			{
				get
				{
					return CreateIcon("\U0000f84e");
				}
			}

			public FontAwesomeIcon Borderleft
			{
				get
				{
					return CreateIcon("\U0000f84f");
				}
			}

			public FontAwesomeIcon Bordernone
			{
				get
				{
					return CreateIcon("\U0000f850");
				}
			}

			public FontAwesomeIcon Borderouter
			{
				get
				{
					return CreateIcon("\U0000f851");
				}
			}

			public FontAwesomeIcon Borderright
			{
				get
				{
					return CreateIcon("\U0000f852");
				}
			}

			public FontAwesomeIcon Bordertop
			{
				get
				{
					return CreateIcon("\U0000f855");
				}
			}

			public FontAwesomeIcon Bordertopleft
			{
				get
				{
					return CreateIcon("\U0000f853");
				}
			}

			public FontAwesomeIcon Borehole
			{
				get
				{
					return CreateIcon("\U0000e4c3");
				}
			}

			public FontAwesomeIcon Bots
			{
				get
				{
					return CreateIcon("\U0000e340");
				}
			}

			public FontAwesomeIcon Bottlebaby
			{
				get
				{
					return CreateIcon("\U0000e673");
				}
			}

			public FontAwesomeIcon Bottledroplet
			{
				get
				{
					return CreateIcon("\U0000e4c4");
				}
			}

			public FontAwesomeIcon Bottlewater
			{
				get
				{
					return CreateIcon("\U0000e4c5");
				}
			}

			public FontAwesomeIcon Bowarrow
			{
				get
				{
					return CreateIcon("\U0000f6b9");
				}
			}

			public FontAwesomeIcon Bowlchopsticks
			{
				get
				{
					return CreateIcon("\U0000e2e9");
				}
			}

			public FontAwesomeIcon Bowlchopsticksnoodles
			{
				get
				{
					return CreateIcon("\U0000e2ea");
				}
			}

			public FontAwesomeIcon Bowlfood
			{
				get
				{
					return CreateIcon("\U0000e4c6");
				}
			}

			public FontAwesomeIcon Bowlhot
			{
				get
				{
					return CreateIcon("\U0000f823");
				}
			}

			public FontAwesomeIcon Bowlrice
			{
				get
				{
					return CreateIcon("\U0000e2eb");
				}
			}

			public FontAwesomeIcon Bowlscoop
			{
				get
				{
					return CreateIcon("\U0000e3de");
				}
			}

			public FontAwesomeIcon Bowlscoops
			{
				get
				{
					return CreateIcon("\U0000e3df");
				}
			}

			public FontAwesomeIcon Bowlsoftserve
			{
				get
				{
					return CreateIcon("\U0000e46b");
				}
			}

			public FontAwesomeIcon Bowlspoon
			{
				get
				{
					return CreateIcon("\U0000e3e0");
				}
			}

			public FontAwesomeIcon Bowlingball
			{
				get
				{
					return CreateIcon("\U0000f436");
				}
			}

			public FontAwesomeIcon Bowlingballpin
			{
				get
				{
					return CreateIcon("\U0000e0c3");
				}
			}

			public FontAwesomeIcon Bowlingpins
			{
				get
				{
					return CreateIcon("\U0000f437");
				}
			}

			public FontAwesomeIcon Box
			{
				get
				{
					return CreateIcon("\U0000f466");
				}
			}

			public FontAwesomeIcon Boxarchive
			{
				get
				{
					return CreateIcon("\U0000f187");
				}
			}

			public FontAwesomeIcon Boxballot
			{
				get
				{
					return CreateIcon("\U0000f735");
				}
			}

			public FontAwesomeIcon Boxcheck
			{
				get
				{
					return CreateIcon("\U0000f467");
				}
			}

			public FontAwesomeIcon Boxcirclecheck
			{
				get
				{
					return CreateIcon("\U0000e0c4");
				}
			}

			public FontAwesomeIcon Boxdollar
			{
				get
				{
					return CreateIcon("\U0000f4a0");
				}
			}

			public FontAwesomeIcon Boxheart
			{
				get
				{
					return CreateIcon("\U0000f49d");
				}
			}

			public FontAwesomeIcon Boxopen
			{
				get
				{
					return CreateIcon("\U0000f49e");
				}
			}

			public FontAwesomeIcon Boxopenfull
			{
				get
				{
					return CreateIcon("\U0000f49c");
				}
			}

			public FontAwesomeIcon Boxtaped
			{
				get
				{
					return CreateIcon("\U0000f49a");
				}
			}

			public FontAwesomeIcon Boxtissue
			{
				get
				{
					return CreateIcon("\U0000e05b");
				}
			}

			public FontAwesomeIcon Boxespacking
			{
				get
				{
					return CreateIcon("\U0000e4c7");
				}
			}

			public FontAwesomeIcon Boxesstacked
			{
				get
				{
					return CreateIcon("\U0000f468");
				}
			}

			public FontAwesomeIcon Boxingglove
			{
				get
				{
					return CreateIcon("\U0000f438");
				}
			}

			/// <summary>
			/// This run passes escapes with far lower values (007b, 007d, 0028, 0029, 005b, 005d)
			/// than the e- and f-range ones around it. Each is still one char and goes to
			/// CreateIcon unchanged. The plural Brackets entries that follow go back to f- and
			/// e-range values.
			/// </summary>
			public FontAwesomeIcon Bracketcurly
			{
				get
				{
					return CreateIcon("\U0000007b");
				}
			}

			public FontAwesomeIcon Bracketcurlyright
			{
				get
				{
					return CreateIcon("\U0000007d");
				}
			}

			public FontAwesomeIcon Bracketround
			{
				get
				{
					return CreateIcon("\U00000028");
				}
			}

			public FontAwesomeIcon Bracketroundright
			{
				get
				{
					return CreateIcon("\U00000029");
				}
			}

			public FontAwesomeIcon Bracketsquare
			{
				get
				{
					return CreateIcon("\U0000005b");
				}
			}

			public FontAwesomeIcon Bracketsquareright
			{
				get
				{
					return CreateIcon("\U0000005d");
				}
			}

			public FontAwesomeIcon Bracketscurly
			{
				get
				{
					return CreateIcon("\U0000f7ea");
				}
			}

			public FontAwesomeIcon Bracketsround
			{
				get
				{
					return CreateIcon("\U0000e0c5");
				}
			}

			public FontAwesomeIcon Bracketssquare
			{
				get
				{
					return CreateIcon("\U0000f7e9");
				}
			}

			public FontAwesomeIcon Braille
			{
				get
				{
					return CreateIcon("\U0000f2a1");
				}
			}

			public FontAwesomeIcon Brain
			{
				get
				{
					return CreateIcon("\U0000f5dc");
				}
			}

			public FontAwesomeIcon Brainarrowcurvedright
			{
				get
				{
					return CreateIcon("\U0000f677");
				}
			}

			public FontAwesomeIcon Braincircuit
			{
				get
				{
					return CreateIcon("\U0000e0c6");
				}
			}

			public FontAwesomeIcon Brakewarning
			{
				get
				{
					return CreateIcon("\U0000e0c7");
				}
			}

			public FontAwesomeIcon Brave
			{
				get
				{
					return CreateIcon("\U0000e63c");
				}
			}

			public FontAwesomeIcon Bravereverse
			{
				get
				{
					return CreateIcon("\U0000e63d");
				}
			}

			public FontAwesomeIcon Brazilianrealsign
			{
				get
				{
					return CreateIcon("\U0000e46c");
				}
			}

			public FontAwesomeIcon Breadloaf
			{
				get
				{
					return CreateIcon("\U0000f7eb");
				}
			}

			public FontAwesomeIcon Breadslice
			{
				get
				{
					return CreateIcon("\U0000f7ec");
				}
			}

			public FontAwesomeIcon Breadslicebutter
			{
				get
				{
					return CreateIcon("\U0000e3e1");
				}
			}

			/// <summary>
			/// The seven Bridge entries rise by exactly one per property, from e4c8 for Bridge to
			/// e4ce for Bridgewater, so their literals match their order in the list.
			/// </summary>
			public FontAwesomeIcon Bridge
			{
				get
				{
					return CreateIcon("\U0000e4c8");
				}
			}

			public FontAwesomeIcon Bridgecirclecheck
			{
				get
				{
					return CreateIcon("\U0000e4c9");
				}
			}

			public FontAwesomeIcon Bridgecircleexclamation
			{
				get
				{
					return CreateIcon("\U0000e4ca");
				}
			}

			public FontAwesomeIcon Bridgecirclexmark
			{
				get
				{
					return CreateIcon("\U0000e4cb");
				}
			}

			public FontAwesomeIcon Bridgelock
			{
				get
				{
					return CreateIcon("\U0000e4cc");
				}
			}

			public FontAwesomeIcon Bridgesuspension
			{
				get
				{
					return CreateIcon("\U0000e4cd");
				}
			}

			public FontAwesomeIcon Bridgewater
			{
				get
				{
					return CreateIcon("\U0000e4ce");
				}
			}

			public FontAwesomeIcon Briefcase
			{
				get
				{
					return CreateIcon("\U0000f0b1");
				}
			}

			public FontAwesomeIcon Briefcasearrowright
			{
				get
				{
					return CreateIcon("\U0000e2f2");
				}
			}

			public FontAwesomeIcon Briefcaseblank
			{
				get
				{
					return CreateIcon("\U0000e0c8");
				}
			}

			public FontAwesomeIcon Briefcasemedical
			{
				get
				{
					return CreateIcon("\U0000f469");
				}
			}

			public FontAwesomeIcon Brightness
			{
				get
				{
					return CreateIcon("\U0000e0c9");
				}
			}

			public FontAwesomeIcon Brightnesslow
			{
				get
				{
					return CreateIcon("\U0000e0ca");
				}
			}

			public FontAwesomeIcon Bringforward
			{
				get
				{
					return CreateIcon("\U0000f856");
				}
			}

			public FontAwesomeIcon Bringfront
			{
				get
				{
					return CreateIcon("\U0000f857");
				}
			}

			public FontAwesomeIcon Broccoli
			{
				get
				{
					return CreateIcon("\U0000e3e2");
				}
			}

			public FontAwesomeIcon Broom
			{
				get
				{
					return CreateIcon("\U0000f51a");
				}
			}

			public FontAwesomeIcon Broomball
			{
				get
				{
					return CreateIcon("\U0000f458");
				}
			}

			public FontAwesomeIcon Broomwide
			{
				get
				{
					return CreateIcon("\U0000e5d1");
				}
			}

			public FontAwesomeIcon Browser
			{
				get
				{
					return CreateIcon("\U0000f37e");
				}
			}

			public FontAwesomeIcon Browsers
			{
				get
				{
					return CreateIcon("\U0000e0cb");
				}
			}

			public FontAwesomeIcon Brush
			{
				get
				{
					return CreateIcon("\U0000f55d");
				}
			}

			public FontAwesomeIcon Btc
			{
				get
				{
					return CreateIcon("\U0000f15a");
				}
			}

			public FontAwesomeIcon Bucket
			{
				get
				{
					return CreateIcon("\U0000e4cf");
				}
			}

			public FontAwesomeIcon Buffer
			{
				get
				{
					return CreateIcon("\U0000f837");
				}
			}

			public FontAwesomeIcon Bug
			{
				get
				{
					return CreateIcon("\U0000f188");
				}
			}

			public FontAwesomeIcon Bugslash
			{
				get
				{
					return CreateIcon("\U0000e490");
				}
			}

			public FontAwesomeIcon Bugs
			{
				get
				{
					return CreateIcon("\U0000e4d0");
				}
			}

			/// <summary>
			/// Most Building literals run from e4d1 to e4db in name order, but Building itself is
			/// f1ad, Buildingcolumns is f19c, Buildingmagnifyingglass and Buildingmemo use e61c and
			/// e61e, and Buildings drops back to e0cc.
			/// </summary>
			public FontAwesomeIcon Building
			{
				get
				{
					return CreateIcon("\U0000f1ad");
				}
			}

			public FontAwesomeIcon Buildingcirclearrowright
			{
				get
				{
					return CreateIcon("\U0000e4d1");
				}
			}

			public FontAwesomeIcon Buildingcirclecheck
			{
				get
				{
					return CreateIcon("\U0000e4d2");
				}
			}

			public FontAwesomeIcon Buildingcircleexclamation
			{
				get
				{
					return CreateIcon("\U0000e4d3");
				}
			}

			public FontAwesomeIcon Buildingcirclexmark
			{
				get
				{
					return CreateIcon("\U0000e4d4");
				}
			}

			public FontAwesomeIcon Buildingcolumns
			{
				get
				{
					return CreateIcon("\U0000f19c");
				}
			}

			public FontAwesomeIcon Buildingflag
			{
				get
				{
					return CreateIcon("\U0000e4d5");
				}
			}

			public FontAwesomeIcon Buildinglock
			{
				get
				{
					return CreateIcon("\U0000e4d6");
				}
			}

			public FontAwesomeIcon Buildingmagnifyingglass
			{
				get
				{
					return CreateIcon("\U0000e61c");
				}
			}

			public FontAwesomeIcon Buildingmemo
			{
				get
				{
					return CreateIcon("\U0000e61e");
				}
			}

			public FontAwesomeIcon Buildingngo
			{
				get
				{
					return CreateIcon("\U0000e4d7");
				}
			}

			public FontAwesomeIcon Buildingshield
			{
				get
				{
					return CreateIcon("\U0000e4d8");
				}
			}

			public FontAwesomeIcon Buildingun
			{
				get
				{
					return CreateIcon("\U0000e4d9");
				}
			}

			public FontAwesomeIcon Buildinguser
			{
				get
				{
					return CreateIcon("\U0000e4da");
				}
			}

			public FontAwesomeIcon Buildingwheat
			{
				get
				{
					return CreateIcon("\U0000e4db");
				}
			}

			public FontAwesomeIcon Buildings
			{
				get
				{
					return CreateIcon("\U0000e0cc");
				}
			}

			public FontAwesomeIcon Bulldozer
			{
				get
				{
					return CreateIcon("\U0000e655");
				}
			}

			public FontAwesomeIcon Bullhorn
			{
				get
				{
					return CreateIcon("\U0000f0a1");
				}
			}

			public FontAwesomeIcon Bullseye
			{
				get
				{
					return CreateIcon("\U0000f140");
				}
			}

			public FontAwesomeIcon Bullseyearrow
			{
				get
				{
					return CreateIcon("\U0000f648");
				}
			}

			public FontAwesomeIcon Bullseyepointer
			{
				get
				{
					return CreateIcon("\U0000f649");
				}
			}

			public FontAwesomeIcon Buoy
			{
				get
				{
					return CreateIcon("\U0000e5b5");
				}
			}

			public FontAwesomeIcon Buoymooring
			{
				get
				{
					return CreateIcon("\U0000e5b6");
				}
			}

			public FontAwesomeIcon Burger
			{
				get
				{
					return CreateIcon("\U0000f805");
				}
			}

			public FontAwesomeIcon Burgercheese
			{
				get
				{
					return CreateIcon("\U0000f7f1");
				}
			}

			public FontAwesomeIcon Burgerfries
			{
				get
				{
					return CreateIcon("\U0000e0cd");
				}
			}

			public FontAwesomeIcon Burgerglass
			{
				get
				{
					return CreateIcon("\U0000e0ce");
				}
			}

			public FontAwesomeIcon Burgerlettuce
			{
				get
				{
					return CreateIcon("\U0000e3e3");
				}
			}

			public FontAwesomeIcon Burgersoda
			{
				get
				{
					return CreateIcon("\U0000f858");
				}
			}

			public FontAwesomeIcon Buromobelexperte
			{
				get
				{
					return CreateIcon("\U0000f37f");
				}
			}

			public FontAwesomeIcon Burrito
			{
				get
				{
					return CreateIcon("\U0000f7ed");
				}
			}

			public FontAwesomeIcon Burst
			{
				get
				{
					return CreateIcon("\U0000e4dc");
				}
			}

			public FontAwesomeIcon Bus
			{
				get
				{
					return CreateIcon("\U0000f207");
				}
			}

			public FontAwesomeIcon Busschool
			{
				get
				{
					return CreateIcon("\U0000f5dd");
				}
			}

			public FontAwesomeIcon Bussimple
			{
				get
				{
					return CreateIcon("\U0000f55e");
				}
			}

			public FontAwesomeIcon Businesstime
			{
				get
				{
					return CreateIcon("\U0000f64a");
				}
			}

			public FontAwesomeIcon Butter
			{
				get
				{
					return CreateIcon("\U0000e3e4");
				}
			}

			public FontAwesomeIcon Buynlarge
			{
				get
				{
					return CreateIcon("\U0000f8a6");
				}
			}

			public FontAwesomeIcon Buysellads
			{
				get
				{
					return CreateIcon("\U0000f20d");
				}
			}

			/// <summary>
			/// This one-letter property has the same body as the rest. Like the Bracket entries, it
			/// passes a low-valued escape (0043) rather than an e- or f-range one.
			/// </summary>
			public FontAwesomeIcon C
			{
				get
				{
					return CreateIcon("\U00000043");
				}
			}

			public FontAwesomeIcon Cabin
			{
				get
				{
					return CreateIcon("\U0000e46d");
				}
			}

			public FontAwesomeIcon Cabinetfiling
			{
				get
				{
					return CreateIcon("\U0000f64b");
				}
			}

			public FontAwesomeIcon Cablecar
			{
				get
				{
					return CreateIcon("\U0000f7da");
				}
			}

			public FontAwesomeIcon Cactus
			{
				get
				{
					return CreateIcon("\U0000f8a7");
				}
			}

			public FontAwesomeIcon Caduceus
			{
				get
				{
					return CreateIcon("\U0000e681");
				}
			}

			public FontAwesomeIcon Cakecandles
			{
				get
				{
					return CreateIcon("\U0000f1fd");
				}
			}

			public FontAwesomeIcon Cakeslice
			{
				get
				{
					return CreateIcon("\U0000e3e5");
				}
			}

			public FontAwesomeIcon Calculator
			{
				get
				{
					return CreateIcon("\U0000f1ec");
				}
			}

			public FontAwesomeIcon Calculatorsimple
			{
				get
				{
					return CreateIcon("\U0000f64c");
				}
			}

			public FontAwesomeIcon Calendar
			{
				get
				{
					return CreateIcon("\U0000f133");
				}
			}

			public FontAwesomeIcon Calendararrowdown
			{
				get
				{
					return CreateIcon("\U0000e0d0");
				}
			}

			public FontAwesomeIcon Calendararrowup
			{
				get
				{
					return CreateIcon("\U0000e0d1");
				}
			}

			public FontAwesomeIcon Calendarcheck
			{
				get
				{
					return CreateIcon("\U0000f274");
				}
			}

			public FontAwesomeIcon Calendarcircleexclamation
			{
				get
				{
					return CreateIcon("\U0000e46e");
				}
			}

			public FontAwesomeIcon Calendarcircleminus
			{
				get
				{
					return CreateIcon("\U0000e46f");
				}
			}

			public FontAwesomeIcon Calendarcircleplus
			{
				get
				{
					return CreateIcon("\U0000e470");
				}
			}

			public FontAwesomeIcon Calendarcircleuser
			{
				get
				{
					return CreateIcon("\U0000e471");
				}
			}

			public FontAwesomeIcon Calendarclock
			{
				get
				{
					return CreateIcon("\U0000e0d2");
				}
			}

			public FontAwesomeIcon Calendarday
			{
				get
				{
					return CreateIcon("\U0000f783");
				}
			}

			public FontAwesomeIcon Calendardays
			{
				get
				{
					return CreateIcon("\U0000f073");
				}
			}

			public FontAwesomeIcon Calendarexclamation
			{
				get
				{
					return CreateIcon("\U0000f334");
				}
			}

			public FontAwesomeIcon Calendarheart
			{
				get
				{
					return CreateIcon("\U0000e0d3");
				}
			}

			/// <summary>
			/// Calendarimage closes the class body. Its literal e0d4 follows Calendarheart's e0d3
			/// and ends the e0d0 to e0d4 run, which the Calendar entries share with f-range
			/// literals such as Calendarcheck's f274 and Calendardays's f073.
			/// </summary>
			public FontAwesomeIcon Calendarimage
			{
				get
				{
					return CreateIcon("\U0000e0d4");
				}
			}
		}

	}
}
