/*
 * Maps icon names to glyph strings: each property of the nested IconPack class has a getter that
 * passes one short string literal to CreateIcon and returns the FontAwesomeIcon it yields. There
 * is no shared state or caching in these members, so properties can be read in any order and any
 * number of times. Most literals are a single Unicode escape, while U and V pass a plain capital
 * letter. Grouping follows shared name prefixes such as Toiletpaper, Trashcan, Truck and User, so
 * related variants sit next to each other.
 */
namespace UIUtilities;

public partial class Fa
{
	/// <summary>
	/// Just a collection of all the Font Awesome icons
	/// </summary>
	public partial class IconPack
	{
		/// <summary>
		/// Because the property is expression-bodied, CreateIcon runs again on every read, and
		/// whether two reads return the same object depends on CreateIcon alone. A caller that
		/// reads the same icon in a loop or on every render can keep the result in a local or field
		/// to avoid repeated calls.
		/// </summary>
		public FontAwesomeIcon Tirepressurewarning => CreateIcon("\uf633");

		/// <summary>
		/// Names run the words of an icon together with only the first letter capitalized, as in
		/// Tirerugged rather than TireRugged. Any added entry should follow the same pattern so
		/// lookups by name stay predictable.
		/// </summary>
		public FontAwesomeIcon Tirerugged => CreateIcon("\uf634");

		public FontAwesomeIcon Togglelargeoff => CreateIcon("\ue5b0");

		public FontAwesomeIcon Togglelargeon => CreateIcon("\ue5b1");

		/// <summary>
		/// Each escape here has exactly four hex digits, so the literal is one UTF-16 char; a value
		/// above U+FFFF would need the eight-digit \U form and would become two chars.
		/// </summary>
		public FontAwesomeIcon Toggleoff => CreateIcon("\uf204");

		public FontAwesomeIcon Toggleon => CreateIcon("\uf205");

		public FontAwesomeIcon Toilet => CreateIcon("\uf7d8");

		public FontAwesomeIcon Toiletpaper => CreateIcon("\uf71e");

		public FontAwesomeIcon Toiletpaperblank => CreateIcon("\uf71f");

		public FontAwesomeIcon Toiletpaperblankunder => CreateIcon("\ue29f");

		public FontAwesomeIcon Toiletpapercheck => CreateIcon("\ue5b2");

		public FontAwesomeIcon Toiletpaperslash => CreateIcon("\ue072");

		public FontAwesomeIcon Toiletpaperunder => CreateIcon("\ue2a0");

		public FontAwesomeIcon Toiletpaperunderslash => CreateIcon("\ue2a1");

		public FontAwesomeIcon Toiletpaperxmark => CreateIcon("\ue5b3");

		public FontAwesomeIcon Toiletportable => CreateIcon("\ue583");

		public FontAwesomeIcon Toiletsportable => CreateIcon("\ue584");

		public FontAwesomeIcon Tomato => CreateIcon("\ue330");

		public FontAwesomeIcon Tombstone => CreateIcon("\uf720");

		public FontAwesomeIcon Tombstoneblank => CreateIcon("\uf721");

		public FontAwesomeIcon Toolbox => CreateIcon("\uf552");

		public FontAwesomeIcon Tooth => CreateIcon("\uf5c9");

		public FontAwesomeIcon Toothbrush => CreateIcon("\uf635");

		public FontAwesomeIcon Toriigate => CreateIcon("\uf6a1");

		public FontAwesomeIcon Tornado => CreateIcon("\uf76f");

		public FontAwesomeIcon Towerbroadcast => CreateIcon("\uf519");

		public FontAwesomeIcon Towercell => CreateIcon("\ue585");

		public FontAwesomeIcon Towercontrol => CreateIcon("\ue2a2");

		public FontAwesomeIcon Towerobservation => CreateIcon("\ue586");

		public FontAwesomeIcon Tractor => CreateIcon("\uf722");

		public FontAwesomeIcon Tradefederation => CreateIcon("\uf513");

		public FontAwesomeIcon Trademark => CreateIcon("\uf25c");

		public FontAwesomeIcon Trafficcone => CreateIcon("\uf636");

		public FontAwesomeIcon Trafficlight => CreateIcon("\uf637");

		public FontAwesomeIcon Trafficlightgo => CreateIcon("\uf638");

		public FontAwesomeIcon Trafficlightslow => CreateIcon("\uf639");

		public FontAwesomeIcon Trafficlightstop => CreateIcon("\uf63a");

		public FontAwesomeIcon Trailer => CreateIcon("\ue041");

		public FontAwesomeIcon Train => CreateIcon("\uf238");

		public FontAwesomeIcon Trainsubway => CreateIcon("\uf239");

		public FontAwesomeIcon Trainsubwaytunnel => CreateIcon("\ue2a3");

		public FontAwesomeIcon Traintrack => CreateIcon("\ue453");

		public FontAwesomeIcon Traintram => CreateIcon("\ue5b4");

		public FontAwesomeIcon Traintunnel => CreateIcon("\ue454");

		public FontAwesomeIcon Transformerbolt => CreateIcon("\ue2a4");

		public FontAwesomeIcon Transgender => CreateIcon("\uf225");

		public FontAwesomeIcon Transporter => CreateIcon("\ue042");

		public FontAwesomeIcon Transporter1 => CreateIcon("\ue043");

		public FontAwesomeIcon Transporter2 => CreateIcon("\ue044");

		public FontAwesomeIcon Transporter3 => CreateIcon("\ue045");

		public FontAwesomeIcon Transporter4 => CreateIcon("\ue2a5");

		public FontAwesomeIcon Transporter5 => CreateIcon("\ue2a6");

		public FontAwesomeIcon Transporter6 => CreateIcon("\ue2a7");

		public FontAwesomeIcon Transporter7 => CreateIcon("\ue2a8");

		public FontAwesomeIcon Transporterempty => CreateIcon("\ue046");

		public FontAwesomeIcon Trash => CreateIcon("\uf1f8");

		public FontAwesomeIcon Trasharrowup => CreateIcon("\uf829");

		public FontAwesomeIcon Trashcan => CreateIcon("\uf2ed");

		public FontAwesomeIcon Trashcanarrowup => CreateIcon("\uf82a");

		public FontAwesomeIcon Trashcancheck => CreateIcon("\ue2a9");

		public FontAwesomeIcon Trashcanclock => CreateIcon("\ue2aa");

		public FontAwesomeIcon Trashcanlist => CreateIcon("\ue2ab");

		public FontAwesomeIcon Trashcanplus => CreateIcon("\ue2ac");

		public FontAwesomeIcon Trashcanslash => CreateIcon("\ue2ad");

		public FontAwesomeIcon Trashcanundo => CreateIcon("\uf896");

		public FontAwesomeIcon Trashcanxmark => CreateIcon("\ue2ae");

		public FontAwesomeIcon Trashcheck => CreateIcon("\ue2af");

		public FontAwesomeIcon Trashclock => CreateIcon("\ue2b0");

		public FontAwesomeIcon Trashlist => CreateIcon("\ue2b1");

		public FontAwesomeIcon Trashplus => CreateIcon("\ue2b2");

		public FontAwesomeIcon Trashslash => CreateIcon("\ue2b3");

		public FontAwesomeIcon Trashundo => CreateIcon("\uf895");

		public FontAwesomeIcon Trashxmark => CreateIcon("\ue2b4");

		public FontAwesomeIcon Treasurechest => CreateIcon("\uf723");

		public FontAwesomeIcon Tree => CreateIcon("\uf1bb");

		public FontAwesomeIcon Treechristmas => CreateIcon("\uf7db");

		public FontAwesomeIcon Treecity => CreateIcon("\ue587");

		public FontAwesomeIcon Treedeciduous => CreateIcon("\uf400");

		public FontAwesomeIcon Treedecorated => CreateIcon("\uf7dc");

		public FontAwesomeIcon Treelarge => CreateIcon("\uf7dd");

		public FontAwesomeIcon Treepalm => CreateIcon("\uf82b");

		public FontAwesomeIcon Trees => CreateIcon("\uf724");

		public FontAwesomeIcon Trello => CreateIcon("\uf181");

		public FontAwesomeIcon Triangle => CreateIcon("\uf2ec");

		public FontAwesomeIcon Triangleexclamation => CreateIcon("\uf071");

		public FontAwesomeIcon Triangleinstrument => CreateIcon("\uf8e2");

		public FontAwesomeIcon Trianglepersondigging => CreateIcon("\uf85d");

		public FontAwesomeIcon Tricycle => CreateIcon("\ue5c3");

		public FontAwesomeIcon Tricycleadult => CreateIcon("\ue5c4");

		public FontAwesomeIcon Trillium => CreateIcon("\ue588");

		public FontAwesomeIcon Trophy => CreateIcon("\uf091");

		public FontAwesomeIcon Trophystar => CreateIcon("\uf2eb");

		public FontAwesomeIcon Trowel => CreateIcon("\ue589");

		public FontAwesomeIcon Trowelbricks => CreateIcon("\ue58a");

		public FontAwesomeIcon Truck => CreateIcon("\uf0d1");

		public FontAwesomeIcon Truckarrowright => CreateIcon("\ue58b");

		public FontAwesomeIcon Truckbolt => CreateIcon("\ue3d0");

		public FontAwesomeIcon Truckclock => CreateIcon("\uf48c");

		public FontAwesomeIcon Truckcontainer => CreateIcon("\uf4dc");

		public FontAwesomeIcon Truckcontainerempty => CreateIcon("\ue2b5");

		public FontAwesomeIcon Truckdroplet => CreateIcon("\ue58c");

		public FontAwesomeIcon Truckfast => CreateIcon("\uf48b");

		public FontAwesomeIcon Truckfield => CreateIcon("\ue58d");

		public FontAwesomeIcon Truckfieldun => CreateIcon("\ue58e");

		public FontAwesomeIcon Truckfire => CreateIcon("\ue65a");

		public FontAwesomeIcon Truckflatbed => CreateIcon("\ue2b6");

		public FontAwesomeIcon Truckfront => CreateIcon("\ue2b7");

		public FontAwesomeIcon Truckladder => CreateIcon("\ue657");

		public FontAwesomeIcon Truckmedical => CreateIcon("\uf0f9");

		public FontAwesomeIcon Truckmonster => CreateIcon("\uf63b");

		public FontAwesomeIcon Truckmoving => CreateIcon("\uf4df");

		public FontAwesomeIcon Truckpickup => CreateIcon("\uf63c");

		public FontAwesomeIcon Truckplane => CreateIcon("\ue58f");

		public FontAwesomeIcon Truckplow => CreateIcon("\uf7de");

		public FontAwesomeIcon Truckramp => CreateIcon("\uf4e0");

		public FontAwesomeIcon Truckrampbox => CreateIcon("\uf4de");

		public FontAwesomeIcon Truckrampcouch => CreateIcon("\uf4dd");

		public FontAwesomeIcon Trucktow => CreateIcon("\ue2b8");

		public FontAwesomeIcon Truckutensils => CreateIcon("\ue628");

		public FontAwesomeIcon Trumpet => CreateIcon("\uf8e3");

		public FontAwesomeIcon Tty => CreateIcon("\uf1e4");

		public FontAwesomeIcon Ttyanswer => CreateIcon("\ue2b9");

		/// <summary>
		/// The Tugriksign and Turkishlirasign escapes are glyph codes for this icon set, not the
		/// standard Unicode currency symbols. They only render with the matching icon font.
		/// </summary>
		public FontAwesomeIcon Tugriksign => CreateIcon("\ue2ba");

		public FontAwesomeIcon Tumblr => CreateIcon("\uf173");

		public FontAwesomeIcon Turkey => CreateIcon("\uf725");

		public FontAwesomeIcon Turkishlirasign => CreateIcon("\ue2bb");

		public FontAwesomeIcon Turndown => CreateIcon("\uf3be");

		public FontAwesomeIcon Turndownleft => CreateIcon("\ue331");

		public FontAwesomeIcon Turndownright => CreateIcon("\ue455");

		public FontAwesomeIcon Turnleft => CreateIcon("\ue636");

		public FontAwesomeIcon Turnleftdown => CreateIcon("\ue637");

		public FontAwesomeIcon Turnleftup => CreateIcon("\ue638");

		public FontAwesomeIcon Turnright => CreateIcon("\ue639");

		public FontAwesomeIcon Turnup => CreateIcon("\uf3bf");

		public FontAwesomeIcon Turntable => CreateIcon("\uf8e4");

		public FontAwesomeIcon Turtle => CreateIcon("\uf726");

		public FontAwesomeIcon Tv => CreateIcon("\uf26c");

		public FontAwesomeIcon Tvmusic => CreateIcon("\uf8e6");

		public FontAwesomeIcon Tvretro => CreateIcon("\uf401");

		public FontAwesomeIcon Twitch => CreateIcon("\uf1e8");

		public FontAwesomeIcon Twitter => CreateIcon("\uf099");

		public FontAwesomeIcon Typewriter => CreateIcon("\uf8e7");

		/// <summary>
		/// The digit in Typo3 stays part of the identifier, which is legal because it does not lead
		/// the name.
		/// </summary>
		public FontAwesomeIcon Typo3 => CreateIcon("\uf42b");

		/// <summary>
		/// Unlike almost every neighbour, this passes the plain letter "U" instead of an escape.
		/// CreateIcon therefore receives an ordinary ASCII character, code 0x55, as the glyph text.
		/// </summary>
		public FontAwesomeIcon U => CreateIcon("U");

		public FontAwesomeIcon Uber => CreateIcon("\uf402");

		public FontAwesomeIcon Ubuntu => CreateIcon("\uf7df");

		public FontAwesomeIcon Ufo => CreateIcon("\ue047");

		public FontAwesomeIcon Ufobeam => CreateIcon("\ue048");

		public FontAwesomeIcon Uikit => CreateIcon("\uf403");

		public FontAwesomeIcon Umbraco => CreateIcon("\uf8e8");

		public FontAwesomeIcon Umbrella => CreateIcon("\uf0e9");

		public FontAwesomeIcon Umbrellabeach => CreateIcon("\uf5ca");

		public FontAwesomeIcon Umbrellasimple => CreateIcon("\ue2bc");

		public FontAwesomeIcon Uncharted => CreateIcon("\ue084");

		public FontAwesomeIcon Underline => CreateIcon("\uf0cd");

		public FontAwesomeIcon Unicorn => CreateIcon("\uf727");

		public FontAwesomeIcon Uniformmartialarts => CreateIcon("\ue3d1");

		public FontAwesomeIcon Union => CreateIcon("\uf6a2");

		public FontAwesomeIcon Uniregistry => CreateIcon("\uf404");

		public FontAwesomeIcon Unity => CreateIcon("\ue049");

		public FontAwesomeIcon Universalaccess => CreateIcon("\uf29a");

		public FontAwesomeIcon Unlock => CreateIcon("\uf09c");

		public FontAwesomeIcon Unlockkeyhole => CreateIcon("\uf13e");

		public FontAwesomeIcon Unsplash => CreateIcon("\ue07c");

		public FontAwesomeIcon Untappd => CreateIcon("\uf405");

		public FontAwesomeIcon Up => CreateIcon("\uf357");

		public FontAwesomeIcon Updown => CreateIcon("\uf338");

		public FontAwesomeIcon Updownleftright => CreateIcon("\uf0b2");

		public FontAwesomeIcon Upfrombracket => CreateIcon("\ue590");

		public FontAwesomeIcon Upfromdottedline => CreateIcon("\ue456");

		public FontAwesomeIcon Upfromline => CreateIcon("\uf346");

		public FontAwesomeIcon Upleft => CreateIcon("\ue2bd");

		public FontAwesomeIcon Uplong => CreateIcon("\uf30c");

		public FontAwesomeIcon Upright => CreateIcon("\ue2be");

		public FontAwesomeIcon Uprightanddownleftfromcenter => CreateIcon("\uf424");

		public FontAwesomeIcon Uprightfromsquare => CreateIcon("\uf35d");

		public FontAwesomeIcon Uptobracket => CreateIcon("\ue66e");

		public FontAwesomeIcon Uptodottedline => CreateIcon("\ue457");

		public FontAwesomeIcon Uptoline => CreateIcon("\uf34d");

		/// <summary>
		/// Upload follows Uptoline rather than sitting between Uplong and Upright. Position here is
		/// not strict letter order, so members are best found by name search.
		/// </summary>
		public FontAwesomeIcon Upload => CreateIcon("\uf093");

		public FontAwesomeIcon Ups => CreateIcon("\uf7e0");

		public FontAwesomeIcon Upwork => CreateIcon("\ue641");

		public FontAwesomeIcon Usb => CreateIcon("\uf287");

		public FontAwesomeIcon Usbdrive => CreateIcon("\uf8e9");

		/// <summary>
		/// User opens the largest prefix group, which runs through Userxmark. The plural Users
		/// group follows it, so a search for Users also lands in the singular block first.
		/// </summary>
		public FontAwesomeIcon User => CreateIcon("\uf007");

		public FontAwesomeIcon Useralien => CreateIcon("\ue04a");

		public FontAwesomeIcon Userastronaut => CreateIcon("\uf4fb");

		public FontAwesomeIcon Userbeardbolt => CreateIcon("\ue689");

		public FontAwesomeIcon Userbountyhunter => CreateIcon("\ue2bf");

		public FontAwesomeIcon Usercheck => CreateIcon("\uf4fc");

		public FontAwesomeIcon Userchef => CreateIcon("\ue3d2");

		public FontAwesomeIcon Userclock => CreateIcon("\uf4fd");

		public FontAwesomeIcon Usercowboy => CreateIcon("\uf8ea");

		public FontAwesomeIcon Usercrown => CreateIcon("\uf6a4");

		public FontAwesomeIcon Userdoctor => CreateIcon("\uf0f0");

		public FontAwesomeIcon Userdoctorhair => CreateIcon("\ue458");

		public FontAwesomeIcon Userdoctorhairlong => CreateIcon("\ue459");

		public FontAwesomeIcon Userdoctormessage => CreateIcon("\uf82e");

		public FontAwesomeIcon Usergear => CreateIcon("\uf4fe");

		public FontAwesomeIcon Usergraduate => CreateIcon("\uf501");

		public FontAwesomeIcon Usergroup => CreateIcon("\uf500");

		public FontAwesomeIcon Usergroupcrown => CreateIcon("\uf6a5");

		public FontAwesomeIcon Usergroupsimple => CreateIcon("\ue603");

		public FontAwesomeIcon Userhair => CreateIcon("\ue45a");

		public FontAwesomeIcon Userhairbuns => CreateIcon("\ue3d3");

		public FontAwesomeIcon Userhairlong => CreateIcon("\ue45b");

		public FontAwesomeIcon Userhairmullet => CreateIcon("\ue45c");

		public FontAwesomeIcon Userheadset => CreateIcon("\uf82d");

		public FontAwesomeIcon Userhelmetsafety => CreateIcon("\uf82c");

		public FontAwesomeIcon Userhoodie => CreateIcon("\ue68a");

		public FontAwesomeIcon Userinjured => CreateIcon("\uf728");

		public FontAwesomeIcon Userlarge => CreateIcon("\uf406");

		public FontAwesomeIcon Userlargeslash => CreateIcon("\uf4fa");

		public FontAwesomeIcon Userlock => CreateIcon("\uf502");

		public FontAwesomeIcon Usermagnifyingglass => CreateIcon("\ue5c5");

		public FontAwesomeIcon Userminus => CreateIcon("\uf503");

		public FontAwesomeIcon Usermusic => CreateIcon("\uf8eb");

		public FontAwesomeIcon Userninja => CreateIcon("\uf504");

		public FontAwesomeIcon Usernurse => CreateIcon("\uf82f");

		public FontAwesomeIcon Usernursehair => CreateIcon("\ue45d");

		public FontAwesomeIcon Usernursehairlong => CreateIcon("\ue45e");

		public FontAwesomeIcon Userpen => CreateIcon("\uf4ff");

		public FontAwesomeIcon Userpilot => CreateIcon("\ue2c0");

		public FontAwesomeIcon Userpilottie => CreateIcon("\ue2c1");

		public FontAwesomeIcon Userplus => CreateIcon("\uf234");

		public FontAwesomeIcon Userpolice => CreateIcon("\ue333");

		public FontAwesomeIcon Userpolicetie => CreateIcon("\ue334");

		public FontAwesomeIcon Userrobot => CreateIcon("\ue04b");

		public FontAwesomeIcon Userrobotxmarks => CreateIcon("\ue4a7");

		public FontAwesomeIcon Usersecret => CreateIcon("\uf21b");

		public FontAwesomeIcon Usershakespeare => CreateIcon("\ue2c2");

		public FontAwesomeIcon Usershield => CreateIcon("\uf505");

		public FontAwesomeIcon Userslash => CreateIcon("\uf506");

		public FontAwesomeIcon Usertag => CreateIcon("\uf507");

		public FontAwesomeIcon Usertie => CreateIcon("\uf508");

		public FontAwesomeIcon Usertiehair => CreateIcon("\ue45f");

		public FontAwesomeIcon Usertiehairlong => CreateIcon("\ue460");

		public FontAwesomeIcon Userunlock => CreateIcon("\ue058");

		public FontAwesomeIcon Uservisor => CreateIcon("\ue04c");

		public FontAwesomeIcon Uservneck => CreateIcon("\ue461");

		public FontAwesomeIcon Uservneckhair => CreateIcon("\ue462");

		public FontAwesomeIcon Uservneckhairlong => CreateIcon("\ue463");

		public FontAwesomeIcon Userxmark => CreateIcon("\uf235");

		public FontAwesomeIcon Users => CreateIcon("\uf0c0");

		public FontAwesomeIcon Usersbetweenlines => CreateIcon("\ue591");

		public FontAwesomeIcon Usersgear => CreateIcon("\uf509");

		public FontAwesomeIcon Usersline => CreateIcon("\ue592");

		public FontAwesomeIcon Usersmedical => CreateIcon("\uf830");

		public FontAwesomeIcon Usersrays => CreateIcon("\ue593");

		public FontAwesomeIcon Usersrectangle => CreateIcon("\ue594");

		public FontAwesomeIcon Usersslash => CreateIcon("\ue073");

		public FontAwesomeIcon Usersviewfinder => CreateIcon("\ue595");

		public FontAwesomeIcon Usps => CreateIcon("\uf7e1");

		public FontAwesomeIcon Ussunnah => CreateIcon("\uf407");

		public FontAwesomeIcon Utensils => CreateIcon("\uf2e7");

		public FontAwesomeIcon Utensilsslash => CreateIcon("\ue464");

		public FontAwesomeIcon Utilitypole => CreateIcon("\ue2c3");

		public FontAwesomeIcon Utilitypoledouble => CreateIcon("\ue2c4");

		/// <summary>
		/// Like U, this passes the literal capital letter "V", code 0x56, rather than an escape.
		/// </summary>
		public FontAwesomeIcon V => CreateIcon("V");

		public FontAwesomeIcon Vaadin => CreateIcon("\uf408");

		public FontAwesomeIcon Vacuum => CreateIcon("\ue04d");

		public FontAwesomeIcon Vacuumrobot => CreateIcon("\ue04e");

		public FontAwesomeIcon Valueabsolute => CreateIcon("\uf6a6");

		public FontAwesomeIcon Vanshuttle => CreateIcon("\uf5b6");

		public FontAwesomeIcon Vault => CreateIcon("\ue2c5");

		public FontAwesomeIcon Vectorcircle => CreateIcon("\ue2c6");

		public FontAwesomeIcon Vectorpolygon => CreateIcon("\ue2c7");

		public FontAwesomeIcon Vectorsquare => CreateIcon("\uf5cb");

		public FontAwesomeIcon Ventdamper => CreateIcon("\ue465");

		public FontAwesomeIcon Venus => CreateIcon("\uf221");

		public FontAwesomeIcon Venusdouble => CreateIcon("\uf226");

		public FontAwesomeIcon Venusmars => CreateIcon("\uf228");

		public FontAwesomeIcon Vest => CreateIcon("\ue085");

		public FontAwesomeIcon Vestpatches => CreateIcon("\ue086");

		public FontAwesomeIcon Viacoin => CreateIcon("\uf237");

		public FontAwesomeIcon Viadeo => CreateIcon("\uf2a9");

		public FontAwesomeIcon Vial => CreateIcon("\uf492");

		public FontAwesomeIcon Vialcirclecheck => CreateIcon("\ue596");

		public FontAwesomeIcon Vialvirus => CreateIcon("\ue597");

		public FontAwesomeIcon Vials => CreateIcon("\uf493");

		public FontAwesomeIcon Viber => CreateIcon("\uf409");

		public FontAwesomeIcon Video => CreateIcon("\uf03d");

		public FontAwesomeIcon Videoarrowdownleft => CreateIcon("\ue2c8");

		public FontAwesomeIcon Videoarrowupright => CreateIcon("\ue2c9");
	}
}
