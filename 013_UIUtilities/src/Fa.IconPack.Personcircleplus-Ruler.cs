/*
 * Gives names to single-character strings and exposes each one as a read-only FontAwesomeIcon
 * property on the nested IconPack class. Each property is an expression-bodied getter that hands
 * its string to CreateIcon, so the string is the only data an entry carries, and every read of a
 * property runs CreateIcon again. Nothing is stored on the instance and nothing is shared between
 * properties, so no call order is needed once an IconPack instance exists. Most strings are
 * four-digit \x escapes in the Unicode Private Use Area, U+E000 to U+F8FF. Pipe, Plus, Q, Question
 * and R pass a plain printable character instead.
 */
namespace UIUtilities
{
    public partial class Fa
    {
        public partial class IconPack
        {
            /// <summary>
            /// The escape \xE541 uses four hex digits, which is the most a C# \x escape reads, so
            /// the literal is exactly one UTF-16 char. \x reads one to four digits greedily. If a
            /// code were written with fewer digits and followed by 0-9 or A-F, the escape would
            /// absorb that character, and CreateIcon would receive a different one-char string with
            /// no compile error.
            /// </summary>
            public FontAwesomeIcon Personcircleplus => CreateIcon("\xE541");

            public FontAwesomeIcon Personcirclequestion => CreateIcon("\xE542");

            /// <summary>
            /// The three Personcircle entries happen to have consecutive codes: E541, E542 and
            /// E543. This is a property of these values and not a rule. The next entry,
            /// Persondigging, jumps to F85E, so each code has to be copied exactly and can never be
            /// computed from the entry above it.
            /// </summary>
            public FontAwesomeIcon Personcirclexmark => CreateIcon("\xE543");

            public FontAwesomeIcon Persondigging => CreateIcon("\xF85E");

            /// <summary>
            /// Because the getter is expression-bodied, these properties have no setter and no
            /// backing field. Assigning to one is a compile error, and changing an icon means
            /// editing the escape in this line.
            /// </summary>
            public FontAwesomeIcon Persondolly => CreateIcon("\xF4D0");

            /// <summary>
            /// Persondolly and Persondollyempty differ by one (F4D0 and F4D1). Hex digits in a C#
            /// escape are case-insensitive, so \xf4d1 would give the same char. A case-sensitive
            /// search for a code can therefore miss an entry.
            /// </summary>
            public FontAwesomeIcon Persondollyempty => CreateIcon("\xF4D1");

            public FontAwesomeIcon Persondotsfromline => CreateIcon("\xF470");

            public FontAwesomeIcon Persondress => CreateIcon("\xF182");

            /// <summary>
            /// A shared name prefix does not mean a shared code block. Persondress uses F182, while
            /// Persondressburst, which is listed right after it, uses E544. Grouping in this list
            /// follows the names only.
            /// </summary>
            public FontAwesomeIcon Persondressburst => CreateIcon("\xE544");

            public FontAwesomeIcon Persondressfairy => CreateIcon("\xE607");

            public FontAwesomeIcon Persondresssimple => CreateIcon("\xE21C");

            public FontAwesomeIcon Persondrowning => CreateIcon("\xE545");

            public FontAwesomeIcon Personfairy => CreateIcon("\xE608");

            public FontAwesomeIcon Personfalling => CreateIcon("\xE546");

            public FontAwesomeIcon Personfallingburst => CreateIcon("\xE547");

            /// <summary>
            /// Personfromportal (E023) and Persontoportal (E022) are one code apart but far apart
            /// in the list. Position in the file says nothing about how close two codes are.
            /// </summary>
            public FontAwesomeIcon Personfromportal => CreateIcon("\xE023");

            public FontAwesomeIcon Personhalfdress => CreateIcon("\xE548");

            public FontAwesomeIcon Personharassing => CreateIcon("\xE549");

            public FontAwesomeIcon Personhiking => CreateIcon("\xF6EC");

            public FontAwesomeIcon Personmilitarypointing => CreateIcon("\xE54A");

            public FontAwesomeIcon Personmilitaryrifle => CreateIcon("\xE54B");

            public FontAwesomeIcon Personmilitarytoperson => CreateIcon("\xE54C");

            public FontAwesomeIcon Personpinball => CreateIcon("\xE21D");

            public FontAwesomeIcon Personpraying => CreateIcon("\xF683");

            public FontAwesomeIcon Personpregnant => CreateIcon("\xE31E");

            public FontAwesomeIcon Personrays => CreateIcon("\xE54D");

            public FontAwesomeIcon Personrifle => CreateIcon("\xE54E");

            public FontAwesomeIcon Personrunning => CreateIcon("\xF70C");

            /// <summary>
            /// Personrunningfast uses E5FF even though Personrunning above it uses F70C. Two
            /// properties that look like variants of each other can still sit in different parts of
            /// the code range.
            /// </summary>
            public FontAwesomeIcon Personrunningfast => CreateIcon("\xE5FF");

            public FontAwesomeIcon Personseat => CreateIcon("\xE21E");

            public FontAwesomeIcon Personseatreclined => CreateIcon("\xE21F");

            public FontAwesomeIcon Personshelter => CreateIcon("\xE54F");

            public FontAwesomeIcon Personsign => CreateIcon("\xF757");

            public FontAwesomeIcon Personsimple => CreateIcon("\xE220");

            public FontAwesomeIcon Personskating => CreateIcon("\xF7C5");

            public FontAwesomeIcon Personskijumping => CreateIcon("\xF7C7");

            public FontAwesomeIcon Personskilift => CreateIcon("\xF7C8");

            public FontAwesomeIcon Personskiing => CreateIcon("\xF7C9");

            public FontAwesomeIcon Personskiingnordic => CreateIcon("\xF7CA");

            public FontAwesomeIcon Personsledding => CreateIcon("\xF7CB");

            public FontAwesomeIcon Personsnowboarding => CreateIcon("\xF7CE");

            public FontAwesomeIcon Personsnowmobiling => CreateIcon("\xF7D1");

            public FontAwesomeIcon Personswimming => CreateIcon("\xF5C4");

            public FontAwesomeIcon Personthroughwindow => CreateIcon("\xE5A9");

            public FontAwesomeIcon Persontodoor => CreateIcon("\xE433");

            public FontAwesomeIcon Persontoportal => CreateIcon("\xE022");

            /// <summary>
            /// Personwalking uses F554, while the four Personwalking variants that follow run from
            /// E551 to E554. Their last two hex digits only look like the base entry's. Each value
            /// must be read as a whole four-digit code.
            /// </summary>
            public FontAwesomeIcon Personwalking => CreateIcon("\xF554");

            public FontAwesomeIcon Personwalkingarrowloopleft => CreateIcon("\xE551");

            public FontAwesomeIcon Personwalkingarrowright => CreateIcon("\xE552");

            public FontAwesomeIcon Personwalkingdashedlinearrowright => CreateIcon("\xE553");

            public FontAwesomeIcon Personwalkingluggage => CreateIcon("\xE554");

            /// <summary>
            /// This is the last Person entry. Like the others, it returns whatever CreateIcon
            /// builds for the string F29D, and nothing here checks or caches that result.
            /// </summary>
            public FontAwesomeIcon Personwalkingwithcane => CreateIcon("\xF29D");

            public FontAwesomeIcon Pesetasign => CreateIcon("\xE221");

            public FontAwesomeIcon Pesosign => CreateIcon("\xE222");

            public FontAwesomeIcon Phabricator => CreateIcon("\xF3DB");

            public FontAwesomeIcon Phoenixframework => CreateIcon("\xF3DC");

            public FontAwesomeIcon Phoenixsquadron => CreateIcon("\xF511");

            /// <summary>
            /// Phone's F095 contains a zero, but it is still written with all four digits. Dropping
            /// the zero would give \xF95, a different code that the compiler would accept without
            /// complaint.
            /// </summary>
            public FontAwesomeIcon Phone => CreateIcon("\xF095");

            public FontAwesomeIcon Phonearrowdownleft => CreateIcon("\xE223");

            public FontAwesomeIcon Phonearrowright => CreateIcon("\xE5BE");

            public FontAwesomeIcon Phonearrowupright => CreateIcon("\xE224");

            public FontAwesomeIcon Phoneflip => CreateIcon("\xF879");

            public FontAwesomeIcon Phonehangup => CreateIcon("\xE225");

            public FontAwesomeIcon Phoneintercom => CreateIcon("\xE434");

            public FontAwesomeIcon Phonemissed => CreateIcon("\xE226");

            public FontAwesomeIcon Phoneoffice => CreateIcon("\xF67D");

            public FontAwesomeIcon Phoneplus => CreateIcon("\xF4D2");

            public FontAwesomeIcon Phonerotary => CreateIcon("\xF8D3");

            public FontAwesomeIcon Phoneslash => CreateIcon("\xF3DD");

            public FontAwesomeIcon Phonevolume => CreateIcon("\xF2A0");

            public FontAwesomeIcon Phonexmark => CreateIcon("\xE227");

            public FontAwesomeIcon Photofilm => CreateIcon("\xF87C");

            public FontAwesomeIcon Photofilmmusic => CreateIcon("\xE228");

            public FontAwesomeIcon Php => CreateIcon("\xF457");

            public FontAwesomeIcon Pi => CreateIcon("\xF67E");

            public FontAwesomeIcon Piano => CreateIcon("\xF8D4");

            public FontAwesomeIcon Pianokeyboard => CreateIcon("\xF8D5");

            public FontAwesomeIcon Pickaxe => CreateIcon("\xE5BF");

            public FontAwesomeIcon Pickleball => CreateIcon("\xE435");

            public FontAwesomeIcon Pie => CreateIcon("\xF705");

            public FontAwesomeIcon Piedpiper => CreateIcon("\xF2AE");

            public FontAwesomeIcon Piedpiperalt => CreateIcon("\xF1A8");

            public FontAwesomeIcon Piedpiperhat => CreateIcon("\xF4E5");

            public FontAwesomeIcon Piedpiperpp => CreateIcon("\xF1A7");

            public FontAwesomeIcon Pig => CreateIcon("\xF706");

            public FontAwesomeIcon Piggybank => CreateIcon("\xF4D3");

            public FontAwesomeIcon Pills => CreateIcon("\xF484");

            public FontAwesomeIcon Pinata => CreateIcon("\xE3C3");

            public FontAwesomeIcon Pinball => CreateIcon("\xE229");

            public FontAwesomeIcon Pineapple => CreateIcon("\xE31F");

            public FontAwesomeIcon Pinterest => CreateIcon("\xF0D2");

            public FontAwesomeIcon Pinterestp => CreateIcon("\xF231");

            /// <summary>
            /// Pipe passes the printable '|' (U+007C) directly instead of an escape, so its string
            /// lies outside the Private Use Area. It is still exactly one char long, as every other
            /// entry is. Rewriting it as an escape with a different value would change what
            /// CreateIcon receives for every caller of Pipe.
            /// </summary>
            public FontAwesomeIcon Pipe => CreateIcon("|");

            public FontAwesomeIcon Pipecirclecheck => CreateIcon("\xE436");

            public FontAwesomeIcon Pipecollar => CreateIcon("\xE437");

            public FontAwesomeIcon Pipesection => CreateIcon("\xE438");

            public FontAwesomeIcon Pipesmoking => CreateIcon("\xE3C4");

            public FontAwesomeIcon Pipevalve => CreateIcon("\xE439");

            public FontAwesomeIcon Pix => CreateIcon("\xE43A");

            public FontAwesomeIcon Pixiv => CreateIcon("\xE640");

            public FontAwesomeIcon Pizza => CreateIcon("\xF817");

            public FontAwesomeIcon Pizzaslice => CreateIcon("\xF818");

            public FontAwesomeIcon Placeofworship => CreateIcon("\xF67F");

            public FontAwesomeIcon Plane => CreateIcon("\xF072");

            public FontAwesomeIcon Planearrival => CreateIcon("\xF5AF");

            public FontAwesomeIcon Planecirclecheck => CreateIcon("\xE555");

            public FontAwesomeIcon Planecircleexclamation => CreateIcon("\xE556");

            public FontAwesomeIcon Planecirclexmark => CreateIcon("\xE557");

            public FontAwesomeIcon Planedeparture => CreateIcon("\xF5B0");

            public FontAwesomeIcon Planeengines => CreateIcon("\xF3DE");

            public FontAwesomeIcon Planelock => CreateIcon("\xE558");

            public FontAwesomeIcon Planeprop => CreateIcon("\xE22B");

            public FontAwesomeIcon Planeslash => CreateIcon("\xE069");

            public FontAwesomeIcon Planetail => CreateIcon("\xE22C");

            public FontAwesomeIcon Planeup => CreateIcon("\xE22D");

            public FontAwesomeIcon Planeupslash => CreateIcon("\xE22E");

            /// <summary>
            /// The list is not in ordinal name order. Planetmoon comes after Planeupslash, although
            /// "Planet" sorts before "Planeu" because 't' (0x74) is less than 'u' (0x75). Code that
            /// needs sorted names must sort them itself and cannot rely on this declaration order.
            /// </summary>
            public FontAwesomeIcon Planetmoon => CreateIcon("\xE01F");

            public FontAwesomeIcon Planetringed => CreateIcon("\xE020");

            public FontAwesomeIcon Plantwilt => CreateIcon("\xE5AA");

            public FontAwesomeIcon Plateutensils => CreateIcon("\xE43B");

            public FontAwesomeIcon Platewheat => CreateIcon("\xE55A");

            public FontAwesomeIcon Play => CreateIcon("\xF04B");

            public FontAwesomeIcon Playpause => CreateIcon("\xE22F");

            public FontAwesomeIcon Playstation => CreateIcon("\xF3DF");

            public FontAwesomeIcon Plug => CreateIcon("\xF1E6");

            public FontAwesomeIcon Plugcirclebolt => CreateIcon("\xE55B");

            public FontAwesomeIcon Plugcirclecheck => CreateIcon("\xE55C");

            public FontAwesomeIcon Plugcircleexclamation => CreateIcon("\xE55D");

            public FontAwesomeIcon Plugcircleminus => CreateIcon("\xE55E");

            public FontAwesomeIcon Plugcircleplus => CreateIcon("\xE55F");

            public FontAwesomeIcon Plugcirclexmark => CreateIcon("\xE560");

            /// <summary>
            /// Plus passes the literal '+' (U+002B), which is a second plain ASCII string in this
            /// list. Its neighbours Pluslarge and Plusminus use escapes instead.
            /// </summary>
            public FontAwesomeIcon Plus => CreateIcon("+");

            public FontAwesomeIcon Pluslarge => CreateIcon("\xE59E");

            public FontAwesomeIcon Plusminus => CreateIcon("\xE43C");

            public FontAwesomeIcon Podcast => CreateIcon("\xF2CE");

            public FontAwesomeIcon Podium => CreateIcon("\xF680");

            public FontAwesomeIcon Podiumstar => CreateIcon("\xF758");

            public FontAwesomeIcon Policebox => CreateIcon("\xE021");

            public FontAwesomeIcon Pollpeople => CreateIcon("\xF759");

            public FontAwesomeIcon Pompebled => CreateIcon("\xE43D");

            public FontAwesomeIcon Poo => CreateIcon("\xF2FE");

            /// <summary>
            /// Poostorm is declared before Pool8ball, although "Pool" sorts before "Poos". This is
            /// another place where declaration order differs from ordinal order.
            /// </summary>
            public FontAwesomeIcon Poostorm => CreateIcon("\xF75A");

            /// <summary>
            /// The name Pool8ball is a legal identifier because its digit does not come first. A
            /// name that began with "8" would not compile, so a digit in an icon name only works
            /// after a letter.
            /// </summary>
            public FontAwesomeIcon Pool8ball => CreateIcon("\xE3C5");

            public FontAwesomeIcon Poop => CreateIcon("\xF619");

            public FontAwesomeIcon Popcorn => CreateIcon("\xF819");

            public FontAwesomeIcon Popsicle => CreateIcon("\xE43E");

            public FontAwesomeIcon Potfood => CreateIcon("\xE43F");

            public FontAwesomeIcon Potato => CreateIcon("\xE440");

            public FontAwesomeIcon Poweroff => CreateIcon("\xF011");

            public FontAwesomeIcon Prescription => CreateIcon("\xF5B1");

            public FontAwesomeIcon Prescriptionbottle => CreateIcon("\xF485");

            public FontAwesomeIcon Prescriptionbottlemedical => CreateIcon("\xF486");

            public FontAwesomeIcon Prescriptionbottlepill => CreateIcon("\xE5C0");

            public FontAwesomeIcon Presentationscreen => CreateIcon("\xF685");

            public FontAwesomeIcon Pretzel => CreateIcon("\xE441");

            public FontAwesomeIcon Print => CreateIcon("\xF02F");

            public FontAwesomeIcon Printmagnifyingglass => CreateIcon("\xF81A");

            public FontAwesomeIcon Printslash => CreateIcon("\xF686");

            public FontAwesomeIcon Producthunt => CreateIcon("\xF288");

            public FontAwesomeIcon Projector => CreateIcon("\xF8D6");

            public FontAwesomeIcon Pump => CreateIcon("\xE442");

            public FontAwesomeIcon Pumpmedical => CreateIcon("\xE06A");

            public FontAwesomeIcon Pumpsoap => CreateIcon("\xE06B");

            /// <summary>
            /// Pumpkin comes after Pumpsoap even though "Pumpk" sorts earlier. The name order is
            /// close to alphabetical but cannot be relied on for searching.
            /// </summary>
            public FontAwesomeIcon Pumpkin => CreateIcon("\xF707");

            public FontAwesomeIcon Pushed => CreateIcon("\xF3E1");

            public FontAwesomeIcon Puzzle => CreateIcon("\xE443");

            public FontAwesomeIcon Puzzlepiece => CreateIcon("\xF12E");

            public FontAwesomeIcon Puzzlepiecesimple => CreateIcon("\xE231");

            public FontAwesomeIcon Python => CreateIcon("\xF3E2");

            /// <summary>
            /// Q passes the letter 'Q' itself as its one-char string. It is one of three properties
            /// here, with Question and R, whose string is a printable ASCII character.
            /// </summary>
            public FontAwesomeIcon Q => CreateIcon("Q");

            public FontAwesomeIcon Qq => CreateIcon("\xF1D6");

            public FontAwesomeIcon Qrcode => CreateIcon("\xF029");

            /// <summary>
            /// Question passes the literal '?' (U+003F). This entry shows that a string here does
            /// not have to be a letter or an escape to be accepted by CreateIcon.
            /// </summary>
            public FontAwesomeIcon Question => CreateIcon("?");

            public FontAwesomeIcon Quinscape => CreateIcon("\xF459");

            public FontAwesomeIcon Quora => CreateIcon("\xF2C4");

            public FontAwesomeIcon Quoteleft => CreateIcon("\xF10D");

            public FontAwesomeIcon Quoteright => CreateIcon("\xF10E");

            public FontAwesomeIcon Quotes => CreateIcon("\xE234");

            /// <summary>
            /// R passes the letter 'R' directly. Rproject, declared next, uses the escape F4F7, so
            /// entries whose names share a first letter do not share a form of string.
            /// </summary>
            public FontAwesomeIcon R => CreateIcon("R");

            public FontAwesomeIcon Rproject => CreateIcon("\xF4F7");

            public FontAwesomeIcon Rabbit => CreateIcon("\xF708");

            public FontAwesomeIcon Rabbitrunning => CreateIcon("\xF709");

            public FontAwesomeIcon Raccoon => CreateIcon("\xE613");

            public FontAwesomeIcon Racquet => CreateIcon("\xF45A");

            public FontAwesomeIcon Radar => CreateIcon("\xE024");

            public FontAwesomeIcon Radiation => CreateIcon("\xF7B9");

            public FontAwesomeIcon Radio => CreateIcon("\xF8D7");

            /// <summary>
            /// Every escape in this list is at or below FFFF, so each fits in a single UTF-16 char.
            /// A code above FFFF cannot be written with \x and would need an eight-digit \U escape,
            /// which produces two chars, a surrogate pair, in the string.
            /// </summary>
            public FontAwesomeIcon Radiotuner => CreateIcon("\xF8D8");

            public FontAwesomeIcon Rainbow => CreateIcon("\xF75B");

            public FontAwesomeIcon Raindrops => CreateIcon("\xF75C");

            public FontAwesomeIcon Ram => CreateIcon("\xF70A");

            public FontAwesomeIcon Ramploading => CreateIcon("\xF4D4");

            public FontAwesomeIcon Rankingstar => CreateIcon("\xE561");

            public FontAwesomeIcon Raspberrypi => CreateIcon("\xF7BB");

            public FontAwesomeIcon Ravelry => CreateIcon("\xF2D9");

            public FontAwesomeIcon Raygun => CreateIcon("\xE025");

            public FontAwesomeIcon React => CreateIcon("\xF41B");

            public FontAwesomeIcon Reacteurope => CreateIcon("\xF75D");

            public FontAwesomeIcon Readme => CreateIcon("\xF4D5");

            public FontAwesomeIcon Rebel => CreateIcon("\xF1D0");

            public FontAwesomeIcon Receipt => CreateIcon("\xF543");

            public FontAwesomeIcon Recordvinyl => CreateIcon("\xF8D9");

            public FontAwesomeIcon Rectangle => CreateIcon("\xF2FA");

            public FontAwesomeIcon Rectanglead => CreateIcon("\xF641");

            public FontAwesomeIcon Rectanglebarcode => CreateIcon("\xF463");

            public FontAwesomeIcon Rectanglecode => CreateIcon("\xE322");

            public FontAwesomeIcon Rectanglehistory => CreateIcon("\xE4A2");

            /// <summary>
            /// Rectanglehistorycircleplus and Rectanglehistorycircleuser follow Rectanglehistory
            /// with consecutive codes E4A2, E4A3 and E4A4. This is another run that looks regular
            /// only by coincidence of the values.
            /// </summary>
            public FontAwesomeIcon Rectanglehistorycircleplus => CreateIcon("\xE4A3");

            public FontAwesomeIcon Rectanglehistorycircleuser => CreateIcon("\xE4A4");

            public FontAwesomeIcon Rectanglelist => CreateIcon("\xF022");

            public FontAwesomeIcon Rectanglepro => CreateIcon("\xE235");

            public FontAwesomeIcon Rectangleterminal => CreateIcon("\xE236");

            public FontAwesomeIcon Rectanglevertical => CreateIcon("\xF2FB");

            public FontAwesomeIcon Rectangleverticalhistory => CreateIcon("\xE237");

            public FontAwesomeIcon Rectanglewide => CreateIcon("\xF2FC");

            public FontAwesomeIcon Rectanglexmark => CreateIcon("\xF410");

            /// <summary>
            /// Rectanglesmixed comes after Rectanglexmark, although 's' sorts before 'x'. New
            /// entries cannot be placed by binary search over this list.
            /// </summary>
            public FontAwesomeIcon Rectanglesmixed => CreateIcon("\xE323");

            public FontAwesomeIcon Recycle => CreateIcon("\xF1B8");

            /// <summary>
            /// Redriver is declared before Reddit, but "Redd" sorts before "Redr" ordinally. This
            /// is one more case where declaration order breaks from name order.
            /// </summary>
            public FontAwesomeIcon Redriver => CreateIcon("\xF3E3");

            public FontAwesomeIcon Reddit => CreateIcon("\xF1A1");

            public FontAwesomeIcon Redditalien => CreateIcon("\xF281");

            public FontAwesomeIcon Redhat => CreateIcon("\xF7BC");

            public FontAwesomeIcon Reel => CreateIcon("\xE238");

            public FontAwesomeIcon Reflectboth => CreateIcon("\xE66F");

            public FontAwesomeIcon Reflecthorizontal => CreateIcon("\xE664");

            public FontAwesomeIcon Reflectvertical => CreateIcon("\xE665");

            public FontAwesomeIcon Refrigerator => CreateIcon("\xE026");

            public FontAwesomeIcon Registered => CreateIcon("\xF25D");

            public FontAwesomeIcon Renren => CreateIcon("\xF18B");

            public FontAwesomeIcon Repeat => CreateIcon("\xF363");

            /// <summary>
            /// The trailing digit in Repeat1 is a legal part of the identifier. Its code, F365, is
            /// two above Repeat's F363, not one, so the gap is real and must be kept.
            /// </summary>
            public FontAwesomeIcon Repeat1 => CreateIcon("\xF365");

            public FontAwesomeIcon Reply => CreateIcon("\xF3E5");

            public FontAwesomeIcon Replyall => CreateIcon("\xF122");

            public FontAwesomeIcon Replyclock => CreateIcon("\xE239");

            public FontAwesomeIcon Replyd => CreateIcon("\xF3E6");

            public FontAwesomeIcon Republican => CreateIcon("\xF75E");

            public FontAwesomeIcon Researchgate => CreateIcon("\xF4F8");

            public FontAwesomeIcon Resolving => CreateIcon("\xF3E7");

            public FontAwesomeIcon Restroom => CreateIcon("\xF7BD");

            public FontAwesomeIcon Restroomsimple => CreateIcon("\xE23A");

            public FontAwesomeIcon Retweet => CreateIcon("\xF079");

            public FontAwesomeIcon Rev => CreateIcon("\xF5B2");

            public FontAwesomeIcon Rhombus => CreateIcon("\xE23B");

            public FontAwesomeIcon Ribbon => CreateIcon("\xF4D6");

            /// <summary>
            /// Right uses F356, while its variants below are spread across F2F5, F347, F362, F30B,
            /// E444, E5E1, F2F6 and F34C. Each variant's code has to be checked on its own.
            /// </summary>
            public FontAwesomeIcon Right => CreateIcon("\xF356");

            public FontAwesomeIcon Rightfrombracket => CreateIcon("\xF2F5");

            public FontAwesomeIcon Rightfromline => CreateIcon("\xF347");

            public FontAwesomeIcon Rightleft => CreateIcon("\xF362");

            public FontAwesomeIcon Rightleftlarge => CreateIcon("\xE5E1");

            public FontAwesomeIcon Rightlong => CreateIcon("\xF30B");

            public FontAwesomeIcon Rightlongtoline => CreateIcon("\xE444");

            public FontAwesomeIcon Righttobracket => CreateIcon("\xF2F6");

            public FontAwesomeIcon Righttoline => CreateIcon("\xF34C");

            public FontAwesomeIcon Ring => CreateIcon("\xF70B");

            public FontAwesomeIcon Ringdiamond => CreateIcon("\xE5AB");

            public FontAwesomeIcon Ringswedding => CreateIcon("\xF81B");

            public FontAwesomeIcon Road => CreateIcon("\xF018");

            public FontAwesomeIcon Roadbarrier => CreateIcon("\xE562");

            public FontAwesomeIcon Roadbridge => CreateIcon("\xE563");

            /// <summary>
            /// The Roadcircle entries and the Road entries after them use consecutive codes from
            /// E564 to E568. Inserting a new name between them does not shift any existing code.
            /// </summary>
            public FontAwesomeIcon Roadcirclecheck => CreateIcon("\xE564");

            public FontAwesomeIcon Roadcircleexclamation => CreateIcon("\xE565");

            public FontAwesomeIcon Roadcirclexmark => CreateIcon("\xE566");

            public FontAwesomeIcon Roadlock => CreateIcon("\xE567");

            public FontAwesomeIcon Roadspikes => CreateIcon("\xE568");

            public FontAwesomeIcon Robot => CreateIcon("\xF544");

            public FontAwesomeIcon Robotastromech => CreateIcon("\xE2D2");

            public FontAwesomeIcon Rocket => CreateIcon("\xF135");

            /// <summary>
            /// Rocketlaunch is declared before Rocketchat, although 'c' sorts before 'l'. Anything
            /// that lists these properties by reflection gets them in whatever order the runtime
            /// reports, not sorted by name.
            /// </summary>
            public FontAwesomeIcon Rocketlaunch => CreateIcon("\xE027");

            public FontAwesomeIcon Rocketchat => CreateIcon("\xF3E8");

            public FontAwesomeIcon Rockrms => CreateIcon("\xF3E9");

            public FontAwesomeIcon Rollercoaster => CreateIcon("\xE324");

            public FontAwesomeIcon Rotate => CreateIcon("\xF2F1");

            public FontAwesomeIcon Rotateexclamation => CreateIcon("\xE23C");

            public FontAwesomeIcon Rotateleft => CreateIcon("\xF2EA");

            /// <summary>
            /// Rotatereverse uses E631 while its neighbours use F2EA and F2F9. The value sits well
            /// apart from theirs, but it is still a single char in the same range.
            /// </summary>
            public FontAwesomeIcon Rotatereverse => CreateIcon("\xE631");

            public FontAwesomeIcon Rotateright => CreateIcon("\xF2F9");

            public FontAwesomeIcon Route => CreateIcon("\xF4D7");

            public FontAwesomeIcon Routehighway => CreateIcon("\xF61A");

            public FontAwesomeIcon Routeinterstate => CreateIcon("\xF61B");

            public FontAwesomeIcon Router => CreateIcon("\xF8DA");

            public FontAwesomeIcon Rss => CreateIcon("\xF09E");

            public FontAwesomeIcon Rublesign => CreateIcon("\xF158");

            public FontAwesomeIcon Rug => CreateIcon("\xE569");

            public FontAwesomeIcon Rugbyball => CreateIcon("\xE3C6");

            /// <summary>
            /// Ruler is the last property declared here. The compiler ignores file names, so other
            /// declarations of the partial IconPack merge with this one wherever they live. A
            /// property name repeated in any part of IconPack is a compile error.
            /// </summary>
            public FontAwesomeIcon Ruler => CreateIcon("\xF545");
        }

    }

}
