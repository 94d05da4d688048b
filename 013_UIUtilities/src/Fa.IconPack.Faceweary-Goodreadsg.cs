#nullable disable

namespace UIUtilities
{
    public partial class Fa
    {
        public partial class IconPack
        {
            /// <summary>
            /// This shape repeats down the file: a public get-only property with no setter and no
            /// backing field. The returned value can change only by editing the literal in the
            /// getter, and callers cannot substitute a value of their own.
            /// </summary>
            public FontAwesomeIcon Faceweary
            {
                get
                {
                    return CreateIcon("\uE3A1");
                }
            }
            /// <summary>
            /// Its code 0xE3A2 is one above the previous entry's, and the next three entries
            /// continue up to 0xE3A5. That step of one per property does not hold across the file,
            /// so a new entry's code has to come from its own source rather than from its
            /// neighbour.
            /// </summary>
            public FontAwesomeIcon Facewoozy
            {
                get
                {
                    return CreateIcon("\uE3A2");
                }
            }
            public FontAwesomeIcon Faceworried
            {
                get
                {
                    return CreateIcon("\uE3A3");
                }
            }
            public FontAwesomeIcon Facezany
            {
                get
                {
                    return CreateIcon("\uE3A4");
                }
            }
            public FontAwesomeIcon Facezipper
            {
                get
                {
                    return CreateIcon("\uE3A5");
                }
            }
            /// <summary>
            /// From here the codes jump from 0xE3A5 to 0xF09A, a rise of 0xCF5 (3317). This shows
            /// that two properties next to each other by name can be far apart by code.
            /// </summary>
            public FontAwesomeIcon Facebook
            {
                get
                {
                    return CreateIcon("\uF09A");
                }
            }
            /// <summary>
            /// Each of the next two properties differs from the one above only by a trailing
            /// suffix, yet each is a separate public member with its own literal (0xF39E and
            /// 0xF39F). Renaming or removing any of them breaks every caller that binds to that
            /// exact name.
            /// </summary>
            public FontAwesomeIcon Facebookf
            {
                get
                {
                    return CreateIcon("\uF39E");
                }
            }
            public FontAwesomeIcon Facebookmessenger
            {
                get
                {
                    return CreateIcon("\uF39F");
                }
            }
            /// <summary>
            /// The code here falls back to 0xE40A after 0xF39F. Flatbread, Flatbreadstuffed,
            /// Fonduepot and Garlic take 0xE40B through 0xE40E further down, spread far apart by
            /// name.
            /// </summary>
            public FontAwesomeIcon Falafel
            {
                get
                {
                    return CreateIcon("\uE40A");
                }
            }
            /// <summary>
            /// Family, Familydress and Familypants pass 0xE300, 0xE301 and 0xE302, consecutive
            /// values for a base name and its suffixed variants. That grouping happens to hold
            /// here, but it is not a rule the file keeps.
            /// </summary>
            public FontAwesomeIcon Family
            {
                get
                {
                    return CreateIcon("\uE300");
                }
            }
            public FontAwesomeIcon Familydress
            {
                get
                {
                    return CreateIcon("\uE301");
                }
            }
            public FontAwesomeIcon Familypants
            {
                get
                {
                    return CreateIcon("\uE302");
                }
            }
            public FontAwesomeIcon Fan
            {
                get
                {
                    return CreateIcon("\uF863");
                }
            }
            /// <summary>
            /// A longer name need not have a larger code. Fantable passes 0xE004, which is 0x185F
            /// (6239) below Fan's 0xF863.
            /// </summary>
            public FontAwesomeIcon Fantable
            {
                get
                {
                    return CreateIcon("\uE004");
                }
            }
            public FontAwesomeIcon Fantasyflightgames
            {
                get
                {
                    return CreateIcon("\uF6DC");
                }
            }
            public FontAwesomeIcon Farm
            {
                get
                {
                    return CreateIcon("\uF864");
                }
            }
            /// <summary>
            /// Faucet and Faucetdrip pass 0xE005 and 0xE006, directly after Fantable's 0xE004, so
            /// these three adjacent codes sit only a few properties apart here.
            /// </summary>
            public FontAwesomeIcon Faucet
            {
                get
                {
                    return CreateIcon("\uE005");
                }
            }
            public FontAwesomeIcon Faucetdrip
            {
                get
                {
                    return CreateIcon("\uE006");
                }
            }
            public FontAwesomeIcon Fax
            {
                get
                {
                    return CreateIcon("\uF1AC");
                }
            }
            /// <summary>
            /// Feather passes 0xF52D and Featherpointed 0xF56B, a gap of 0x3E (62). The two share a
            /// name prefix but not a code range.
            /// </summary>
            public FontAwesomeIcon Feather
            {
                get
                {
                    return CreateIcon("\uF52D");
                }
            }
            public FontAwesomeIcon Featherpointed
            {
                get
                {
                    return CreateIcon("\uF56B");
                }
            }
            public FontAwesomeIcon Fedex
            {
                get
                {
                    return CreateIcon("\uF797");
                }
            }
            public FontAwesomeIcon Fedora
            {
                get
                {
                    return CreateIcon("\uF798");
                }
            }
            /// <summary>
            /// Fence's 0xE303 follows Familypants' 0xE302 even though eleven properties sit between
            /// them. A search by code value has to scan the whole file rather than one name group.
            /// </summary>
            public FontAwesomeIcon Fence
            {
                get
                {
                    return CreateIcon("\uE303");
                }
            }
            public FontAwesomeIcon Ferriswheel
            {
                get
                {
                    return CreateIcon("\uE174");
                }
            }
            public FontAwesomeIcon Ferry
            {
                get
                {
                    return CreateIcon("\uE4EA");
                }
            }
            public FontAwesomeIcon Fieldhockeystickball
            {
                get
                {
                    return CreateIcon("\uF44C");
                }
            }
            public FontAwesomeIcon Figma
            {
                get
                {
                    return CreateIcon("\uF799");
                }
            }
            /// <summary>
            /// File begins the largest run of properties sharing a prefix. Every member in it still
            /// builds its result alone with a single literal; none concatenates a base string with
            /// a suffix or calls another property.
            /// </summary>
            public FontAwesomeIcon File
            {
                get
                {
                    return CreateIcon("\uF15B");
                }
            }
            /// <summary>
            /// Filearrowdown passes 0xF56D and Filearrowup 0xF574, seven apart. Fill and Filldrip
            /// later take 0xF575 and 0xF576, right after this pair's upper value.
            /// </summary>
            public FontAwesomeIcon Filearrowdown
            {
                get
                {
                    return CreateIcon("\uF56D");
                }
            }
            public FontAwesomeIcon Filearrowup
            {
                get
                {
                    return CreateIcon("\uF574");
                }
            }
            public FontAwesomeIcon Fileaudio
            {
                get
                {
                    return CreateIcon("\uF1C7");
                }
            }
            public FontAwesomeIcon Filebinary
            {
                get
                {
                    return CreateIcon("\uE175");
                }
            }
            /// <summary>
            /// Filecad's 0xE672 is higher than any other Filexxx code in the 0xE6xx range except
            /// Filefragment (0xE697), Filehalfdashed (0xE698) and Filespinwheel (0xE69F).
            /// </summary>
            public FontAwesomeIcon Filecad
            {
                get
                {
                    return CreateIcon("\uE672");
                }
            }
            public FontAwesomeIcon Filecertificate
            {
                get
                {
                    return CreateIcon("\uF5F3");
                }
            }
            /// <summary>
            /// Filechartcolumn and Filechartpie pass 0xF659 and 0xF65A. Filespreadsheet, Fileuser,
            /// Folderminus, Folderplus, Folderxmark, Folders, Function, Filtercircledollar and
            /// Giftcard continue the same run one by one up to 0xF663.
            /// </summary>
            public FontAwesomeIcon Filechartcolumn
            {
                get
                {
                    return CreateIcon("\uF659");
                }
            }
            public FontAwesomeIcon Filechartpie
            {
                get
                {
                    return CreateIcon("\uF65A");
                }
            }
            public FontAwesomeIcon Filecheck
            {
                get
                {
                    return CreateIcon("\uF316");
                }
            }
            /// <summary>
            /// The Filecircle entries are not in code order. Filecircleinfo is 0xE493 and
            /// Filecircleplus 0xE494, while Filecircleexclamation is 0xE4EB and Filecirclecheck
            /// 0xE5A0, so sorting these members by code would interleave them differently from
            /// their names.
            /// </summary>
            public FontAwesomeIcon Filecirclecheck
            {
                get
                {
                    return CreateIcon("\uE5A0");
                }
            }
            public FontAwesomeIcon Filecircleexclamation
            {
                get
                {
                    return CreateIcon("\uE4EB");
                }
            }
            public FontAwesomeIcon Filecircleinfo
            {
                get
                {
                    return CreateIcon("\uE493");
                }
            }
            public FontAwesomeIcon Filecircleminus
            {
                get
                {
                    return CreateIcon("\uE4ED");
                }
            }
            public FontAwesomeIcon Filecircleplus
            {
                get
                {
                    return CreateIcon("\uE494");
                }
            }
            public FontAwesomeIcon Filecirclequestion
            {
                get
                {
                    return CreateIcon("\uE4EF");
                }
            }
            public FontAwesomeIcon Filecirclexmark
            {
                get
                {
                    return CreateIcon("\uE5A1");
                }
            }
            public FontAwesomeIcon Filecode
            {
                get
                {
                    return CreateIcon("\uF1C9");
                }
            }
            public FontAwesomeIcon Filecontract
            {
                get
                {
                    return CreateIcon("\uF56C");
                }
            }
            public FontAwesomeIcon Filecsv
            {
                get
                {
                    return CreateIcon("\uF6DD");
                }
            }
            public FontAwesomeIcon Filedashedline
            {
                get
                {
                    return CreateIcon("\uF877");
                }
            }
            /// <summary>
            /// Filedoc passes 0xE5ED, and Filezip further down takes the next value, 0xE5EE.
            /// </summary>
            public FontAwesomeIcon Filedoc
            {
                get
                {
                    return CreateIcon("\uE5ED");
                }
            }
            /// <summary>
            /// A run of format-named entries rises by one, from 0xE644 here to 0xE64D at Filexls.
            /// Filepng breaks it with 0xE666 and Filexml with 0xE654, so a format's code cannot be
            /// read off from its place in the list.
            /// </summary>
            public FontAwesomeIcon Fileeps
            {
                get
                {
                    return CreateIcon("\uE644");
                }
            }
            public FontAwesomeIcon Fileexcel
            {
                get
                {
                    return CreateIcon("\uF1C3");
                }
            }
            public FontAwesomeIcon Fileexclamation
            {
                get
                {
                    return CreateIcon("\uF31A");
                }
            }
            public FontAwesomeIcon Fileexport
            {
                get
                {
                    return CreateIcon("\uF56E");
                }
            }
            /// <summary>
            /// Filefragment passes 0xE697 and Filehalfdashed 0xE698, consecutive values separated
            /// by one property in the listing.
            /// </summary>
            public FontAwesomeIcon Filefragment
            {
                get
                {
                    return CreateIcon("\uE697");
                }
            }
            public FontAwesomeIcon Filegif
            {
                get
                {
                    return CreateIcon("\uE645");
                }
            }
            public FontAwesomeIcon Filehalfdashed
            {
                get
                {
                    return CreateIcon("\uE698");
                }
            }
            /// <summary>
            /// Fileheart's 0xE176 sits between Filebinary (0xE175) and Fileplusminus (0xE177),
            /// while Files takes 0xE178. Four consecutive codes are spread over the File group in
            /// name order.
            /// </summary>
            public FontAwesomeIcon Fileheart
            {
                get
                {
                    return CreateIcon("\uE176");
                }
            }
            public FontAwesomeIcon Fileimage
            {
                get
                {
                    return CreateIcon("\uF1C5");
                }
            }
            public FontAwesomeIcon Fileimport
            {
                get
                {
                    return CreateIcon("\uF56F");
                }
            }
            public FontAwesomeIcon Fileinvoice
            {
                get
                {
                    return CreateIcon("\uF570");
                }
            }
            public FontAwesomeIcon Fileinvoicedollar
            {
                get
                {
                    return CreateIcon("\uF571");
                }
            }
            public FontAwesomeIcon Filejpg
            {
                get
                {
                    return CreateIcon("\uE646");
                }
            }
            /// <summary>
            /// Filelines passes 0xF15C, one above File's 0xF15B at the head of this group.
            /// </summary>
            public FontAwesomeIcon Filelines
            {
                get
                {
                    return CreateIcon("\uF15C");
                }
            }
            /// <summary>
            /// Filelock's 0xE3A6 is one past 0xE3A5 near the top of the file. Fileslash takes
            /// 0xE3A7 and Fishingrod 0xE3A8, so values adjacent in code can lie far apart by name.
            /// </summary>
            public FontAwesomeIcon Filelock
            {
                get
                {
                    return CreateIcon("\uE3A6");
                }
            }
            public FontAwesomeIcon Filemagnifyingglass
            {
                get
                {
                    return CreateIcon("\uF865");
                }
            }
            public FontAwesomeIcon Filemedical
            {
                get
                {
                    return CreateIcon("\uF477");
                }
            }
            /// <summary>
            /// Fileminus passes 0xF318 within a run where Filecheck is 0xF316, Filexmark 0xF317,
            /// Fileplus 0xF319, Fileexclamation 0xF31A and Filepen 0xF31C. The run skips 0xF31B.
            /// </summary>
            public FontAwesomeIcon Fileminus
            {
                get
                {
                    return CreateIcon("\uF318");
                }
            }
            public FontAwesomeIcon Filemov
            {
                get
                {
                    return CreateIcon("\uE647");
                }
            }
            public FontAwesomeIcon Filemp3
            {
                get
                {
                    return CreateIcon("\uE648");
                }
            }
            public FontAwesomeIcon Filemp4
            {
                get
                {
                    return CreateIcon("\uE649");
                }
            }
            public FontAwesomeIcon Filemusic
            {
                get
                {
                    return CreateIcon("\uF8B6");
                }
            }
            /// <summary>
            /// Filepdf starts a run of type-named entries at 0xF1C1 that climbs by one through
            /// Filecode at 0xF1C9. Their declaration order follows names, so the codes here appear
            /// out of sequence.
            /// </summary>
            public FontAwesomeIcon Filepdf
            {
                get
                {
                    return CreateIcon("\uF1C1");
                }
            }
            public FontAwesomeIcon Filepen
            {
                get
                {
                    return CreateIcon("\uF31C");
                }
            }
            public FontAwesomeIcon Fileplus
            {
                get
                {
                    return CreateIcon("\uF319");
                }
            }
            public FontAwesomeIcon Fileplusminus
            {
                get
                {
                    return CreateIcon("\uE177");
                }
            }
            public FontAwesomeIcon Filepng
            {
                get
                {
                    return CreateIcon("\uE666");
                }
            }
            public FontAwesomeIcon Filepowerpoint
            {
                get
                {
                    return CreateIcon("\uF1C4");
                }
            }
            public FontAwesomeIcon Fileppt
            {
                get
                {
                    return CreateIcon("\uE64A");
                }
            }
            public FontAwesomeIcon Fileprescription
            {
                get
                {
                    return CreateIcon("\uF572");
                }
            }
            public FontAwesomeIcon Fileshield
            {
                get
                {
                    return CreateIcon("\uE4F0");
                }
            }
            public FontAwesomeIcon Filesignature
            {
                get
                {
                    return CreateIcon("\uF573");
                }
            }
            public FontAwesomeIcon Fileslash
            {
                get
                {
                    return CreateIcon("\uE3A7");
                }
            }
            public FontAwesomeIcon Filespreadsheet
            {
                get
                {
                    return CreateIcon("\uF65B");
                }
            }
            public FontAwesomeIcon Filesvg
            {
                get
                {
                    return CreateIcon("\uE64B");
                }
            }
            public FontAwesomeIcon Fileuser
            {
                get
                {
                    return CreateIcon("\uF65C");
                }
            }
            public FontAwesomeIcon Filevector
            {
                get
                {
                    return CreateIcon("\uE64C");
                }
            }
            public FontAwesomeIcon Filevideo
            {
                get
                {
                    return CreateIcon("\uF1C8");
                }
            }
            public FontAwesomeIcon Filewaveform
            {
                get
                {
                    return CreateIcon("\uF478");
                }
            }
            public FontAwesomeIcon Fileword
            {
                get
                {
                    return CreateIcon("\uF1C2");
                }
            }
            public FontAwesomeIcon Filexls
            {
                get
                {
                    return CreateIcon("\uE64D");
                }
            }
            public FontAwesomeIcon Filexmark
            {
                get
                {
                    return CreateIcon("\uF317");
                }
            }
            public FontAwesomeIcon Filexml
            {
                get
                {
                    return CreateIcon("\uE654");
                }
            }
            /// <summary>
            /// Filezip (0xE5EE) and Filezipper (0xF1C6) are separate members with different
            /// literals despite near-identical names. Swapping one for the other at a call site
            /// changes the character passed to CreateIcon, and the compiler cannot catch it.
            /// </summary>
            public FontAwesomeIcon Filezip
            {
                get
                {
                    return CreateIcon("\uE5EE");
                }
            }
            public FontAwesomeIcon Filezipper
            {
                get
                {
                    return CreateIcon("\uF1C6");
                }
            }
            /// <summary>
            /// Files comes after Filezipper although "Files" sorts before "Filezip". Member order
            /// carries no meaning to the compiler, so a new property can be placed anywhere in the
            /// class without changing behaviour.
            /// </summary>
            public FontAwesomeIcon Files
            {
                get
                {
                    return CreateIcon("\uE178");
                }
            }
            public FontAwesomeIcon Filesmedical
            {
                get
                {
                    return CreateIcon("\uF7FD");
                }
            }
            public FontAwesomeIcon Filespinwheel
            {
                get
                {
                    return CreateIcon("\uE69F");
                }
            }
            public FontAwesomeIcon Fill
            {
                get
                {
                    return CreateIcon("\uF575");
                }
            }
            public FontAwesomeIcon Filldrip
            {
                get
                {
                    return CreateIcon("\uF576");
                }
            }
            /// <summary>
            /// Film passes 0xF008. Filmsimple (0xF3A0), Filmslash (0xE179) and Films (0xE17A) show
            /// that the variants of one base name can fall in different ranges.
            /// </summary>
            public FontAwesomeIcon Film
            {
                get
                {
                    return CreateIcon("\uF008");
                }
            }
            public FontAwesomeIcon Filmcanister
            {
                get
                {
                    return CreateIcon("\uF8B7");
                }
            }
            public FontAwesomeIcon Filmsimple
            {
                get
                {
                    return CreateIcon("\uF3A0");
                }
            }
            public FontAwesomeIcon Filmslash
            {
                get
                {
                    return CreateIcon("\uE179");
                }
            }
            public FontAwesomeIcon Films
            {
                get
                {
                    return CreateIcon("\uE17A");
                }
            }
            /// <summary>
            /// Filter is 0xF0B0, while Filtercirclexmark, Filterlist, Filterslash and Filters take
            /// 0xE17B through 0xE17E in order. Filtercircledollar is the exception, at 0xF662.
            /// </summary>
            public FontAwesomeIcon Filter
            {
                get
                {
                    return CreateIcon("\uF0B0");
                }
            }
            public FontAwesomeIcon Filtercircledollar
            {
                get
                {
                    return CreateIcon("\uF662");
                }
            }
            public FontAwesomeIcon Filtercirclexmark
            {
                get
                {
                    return CreateIcon("\uE17B");
                }
            }
            public FontAwesomeIcon Filterlist
            {
                get
                {
                    return CreateIcon("\uE17C");
                }
            }
            public FontAwesomeIcon Filterslash
            {
                get
                {
                    return CreateIcon("\uE17D");
                }
            }
            public FontAwesomeIcon Filters
            {
                get
                {
                    return CreateIcon("\uE17E");
                }
            }
            public FontAwesomeIcon Fingerprint
            {
                get
                {
                    return CreateIcon("\uF577");
                }
            }
            /// <summary>
            /// Fire passes 0xF06D. Its six Firexxx variants range from 0xE17F at Firehydrant to
            /// 0xF7E4 at Fireflamecurved.
            /// </summary>
            public FontAwesomeIcon Fire
            {
                get
                {
                    return CreateIcon("\uF06D");
                }
            }
            public FontAwesomeIcon Fireburner
            {
                get
                {
                    return CreateIcon("\uE4F1");
                }
            }
            public FontAwesomeIcon Fireextinguisher
            {
                get
                {
                    return CreateIcon("\uF134");
                }
            }
            public FontAwesomeIcon Fireflame
            {
                get
                {
                    return CreateIcon("\uF6DF");
                }
            }
            public FontAwesomeIcon Fireflamecurved
            {
                get
                {
                    return CreateIcon("\uF7E4");
                }
            }
            public FontAwesomeIcon Fireflamesimple
            {
                get
                {
                    return CreateIcon("\uF46A");
                }
            }
            public FontAwesomeIcon Firehydrant
            {
                get
                {
                    return CreateIcon("\uE17F");
                }
            }
            /// <summary>
            /// Firesmoke's 0xF74B is followed in code by Flagswallowtail at 0xF74C and Flagusa at
            /// 0xF74D, which sit about a dozen properties further on.
            /// </summary>
            public FontAwesomeIcon Firesmoke
            {
                get
                {
                    return CreateIcon("\uF74B");
                }
            }
            public FontAwesomeIcon Firefox
            {
                get
                {
                    return CreateIcon("\uF269");
                }
            }
            public FontAwesomeIcon Firefoxbrowser
            {
                get
                {
                    return CreateIcon("\uE007");
                }
            }
            public FontAwesomeIcon Fireplace
            {
                get
                {
                    return CreateIcon("\uF79A");
                }
            }
            public FontAwesomeIcon Firstorder
            {
                get
                {
                    return CreateIcon("\uF2B0");
                }
            }
            public FontAwesomeIcon Firstorderalt
            {
                get
                {
                    return CreateIcon("\uF50A");
                }
            }
            public FontAwesomeIcon Firstdraft
            {
                get
                {
                    return CreateIcon("\uF3A1");
                }
            }
            public FontAwesomeIcon Fish
            {
                get
                {
                    return CreateIcon("\uF578");
                }
            }
            public FontAwesomeIcon Fishbones
            {
                get
                {
                    return CreateIcon("\uE304");
                }
            }
            public FontAwesomeIcon Fishcooked
            {
                get
                {
                    return CreateIcon("\uF7FE");
                }
            }
            public FontAwesomeIcon Fishfins
            {
                get
                {
                    return CreateIcon("\uE4F2");
                }
            }
            public FontAwesomeIcon Fishingrod
            {
                get
                {
                    return CreateIcon("\uE3A8");
                }
            }
            /// <summary>
            /// Flag passes 0xF024, well below its variants: Flagcheckered is 0xF11E and Flagpennant
            /// 0xF456.
            /// </summary>
            public FontAwesomeIcon Flag
            {
                get
                {
                    return CreateIcon("\uF024");
                }
            }
            public FontAwesomeIcon Flagcheckered
            {
                get
                {
                    return CreateIcon("\uF11E");
                }
            }
            public FontAwesomeIcon Flagpennant
            {
                get
                {
                    return CreateIcon("\uF456");
                }
            }
            public FontAwesomeIcon Flagswallowtail
            {
                get
                {
                    return CreateIcon("\uF74C");
                }
            }
            public FontAwesomeIcon Flagusa
            {
                get
                {
                    return CreateIcon("\uF74D");
                }
            }
            /// <summary>
            /// Flashlight's 0xF8B8 belongs to a run with Filemusic (0xF8B6), Filmcanister (0xF8B7),
            /// Flute (0xF8B9), Fluxcapacitor (0xF8BA) and Gameconsolehandheld (0xF8BB).
            /// </summary>
            public FontAwesomeIcon Flashlight
            {
                get
                {
                    return CreateIcon("\uF8B8");
                }
            }
            public FontAwesomeIcon Flask
            {
                get
                {
                    return CreateIcon("\uF0C3");
                }
            }
            public FontAwesomeIcon Flaskgear
            {
                get
                {
                    return CreateIcon("\uE5F1");
                }
            }
            public FontAwesomeIcon Flaskroundpoison
            {
                get
                {
                    return CreateIcon("\uF6E0");
                }
            }
            public FontAwesomeIcon Flaskroundpotion
            {
                get
                {
                    return CreateIcon("\uF6E1");
                }
            }
            public FontAwesomeIcon Flaskvial
            {
                get
                {
                    return CreateIcon("\uE4F3");
                }
            }
            public FontAwesomeIcon Flatbread
            {
                get
                {
                    return CreateIcon("\uE40B");
                }
            }
            public FontAwesomeIcon Flatbreadstuffed
            {
                get
                {
                    return CreateIcon("\uE40C");
                }
            }
            public FontAwesomeIcon Flickr
            {
                get
                {
                    return CreateIcon("\uF16E");
                }
            }
            public FontAwesomeIcon Flipboard
            {
                get
                {
                    return CreateIcon("\uF44D");
                }
            }
            /// <summary>
            /// Floppydisk passes 0xF0C7, and its four variants below take 0xE180 through 0xE183 in
            /// declaration order.
            /// </summary>
            public FontAwesomeIcon Floppydisk
            {
                get
                {
                    return CreateIcon("\uF0C7");
                }
            }
            public FontAwesomeIcon Floppydiskcirclearrowright
            {
                get
                {
                    return CreateIcon("\uE180");
                }
            }
            public FontAwesomeIcon Floppydiskcirclexmark
            {
                get
                {
                    return CreateIcon("\uE181");
                }
            }
            public FontAwesomeIcon Floppydiskpen
            {
                get
                {
                    return CreateIcon("\uE182");
                }
            }
            public FontAwesomeIcon Floppydisks
            {
                get
                {
                    return CreateIcon("\uE183");
                }
            }
            /// <summary>
            /// Florinsign passes 0xE184, continuing the run from Floppydisks' 0xE183.
            /// Folderclosed's 0xE185 and Folderbookmark's 0xE186 follow it.
            /// </summary>
            public FontAwesomeIcon Florinsign
            {
                get
                {
                    return CreateIcon("\uE184");
                }
            }
            /// <summary>
            /// Flower passes 0xF7FF, and Flowerdaffodil and Flowertulip take 0xF800 and 0xF801.
            /// Adding one to 0xF7FF carries into the next hex digit, which is why the literals look
            /// unrelated even though they are consecutive.
            /// </summary>
            public FontAwesomeIcon Flower
            {
                get
                {
                    return CreateIcon("\uF7FF");
                }
            }
            public FontAwesomeIcon Flowerdaffodil
            {
                get
                {
                    return CreateIcon("\uF800");
                }
            }
            public FontAwesomeIcon Flowertulip
            {
                get
                {
                    return CreateIcon("\uF801");
                }
            }
            public FontAwesomeIcon Flute
            {
                get
                {
                    return CreateIcon("\uF8B9");
                }
            }
            public FontAwesomeIcon Flutter
            {
                get
                {
                    return CreateIcon("\uE694");
                }
            }
            public FontAwesomeIcon Fluxcapacitor
            {
                get
                {
                    return CreateIcon("\uF8BA");
                }
            }
            public FontAwesomeIcon Fly
            {
                get
                {
                    return CreateIcon("\uF417");
                }
            }
            public FontAwesomeIcon Flyingdisc
            {
                get
                {
                    return CreateIcon("\uE3A9");
                }
            }
            /// <summary>
            /// Folder is 0xF07B and Folderopen is the next value, 0xF07C, although twelve
            /// properties separate them by name.
            /// </summary>
            public FontAwesomeIcon Folder
            {
                get
                {
                    return CreateIcon("\uF07B");
                }
            }
            public FontAwesomeIcon Folderarrowdown
            {
                get
                {
                    return CreateIcon("\uE053");
                }
            }
            public FontAwesomeIcon Folderarrowup
            {
                get
                {
                    return CreateIcon("\uE054");
                }
            }
            /// <summary>
            /// Folderbookmark (0xE186) is declared before Folderclosed (0xE185), the reverse of
            /// their code order. This is harmless, since nothing in the class depends on the order
            /// of declarations.
            /// </summary>
            public FontAwesomeIcon Folderbookmark
            {
                get
                {
                    return CreateIcon("\uE186");
                }
            }
            public FontAwesomeIcon Foldercheck
            {
                get
                {
                    return CreateIcon("\uE64E");
                }
            }
            public FontAwesomeIcon Folderclosed
            {
                get
                {
                    return CreateIcon("\uE185");
                }
            }
            public FontAwesomeIcon Foldergear
            {
                get
                {
                    return CreateIcon("\uE187");
                }
            }
            public FontAwesomeIcon Foldergrid
            {
                get
                {
                    return CreateIcon("\uE188");
                }
            }
            public FontAwesomeIcon Folderheart
            {
                get
                {
                    return CreateIcon("\uE189");
                }
            }
            public FontAwesomeIcon Folderimage
            {
                get
                {
                    return CreateIcon("\uE18A");
                }
            }
            public FontAwesomeIcon Foldermagnifyingglass
            {
                get
                {
                    return CreateIcon("\uE18B");
                }
            }
            public FontAwesomeIcon Foldermedical
            {
                get
                {
                    return CreateIcon("\uE18C");
                }
            }
            public FontAwesomeIcon Folderminus
            {
                get
                {
                    return CreateIcon("\uF65D");
                }
            }
            public FontAwesomeIcon Foldermusic
            {
                get
                {
                    return CreateIcon("\uE18D");
                }
            }
            public FontAwesomeIcon Folderopen
            {
                get
                {
                    return CreateIcon("\uF07C");
                }
            }
            public FontAwesomeIcon Folderplus
            {
                get
                {
                    return CreateIcon("\uF65E");
                }
            }
            public FontAwesomeIcon Foldertree
            {
                get
                {
                    return CreateIcon("\uF802");
                }
            }
            public FontAwesomeIcon Folderuser
            {
                get
                {
                    return CreateIcon("\uE18E");
                }
            }
            public FontAwesomeIcon Folderxmark
            {
                get
                {
                    return CreateIcon("\uF65F");
                }
            }
            /// <summary>
            /// Folders is placed after Folderxmark although "Folders" sorts before "Folderx". Its
            /// code, 0xF660, is one above Folderxmark's 0xF65F.
            /// </summary>
            public FontAwesomeIcon Folders
            {
                get
                {
                    return CreateIcon("\uF660");
                }
            }
            public FontAwesomeIcon Fonduepot
            {
                get
                {
                    return CreateIcon("\uE40D");
                }
            }
            /// <summary>
            /// Font passes 0xF031, the second-lowest code among these properties after Gear's
            /// 0xF013.
            /// </summary>
            public FontAwesomeIcon Font
            {
                get
                {
                    return CreateIcon("\uF031");
                }
            }
            public FontAwesomeIcon Fontawesome
            {
                get
                {
                    return CreateIcon("\uF2B4");
                }
            }
            public FontAwesomeIcon Fontcase
            {
                get
                {
                    return CreateIcon("\uF866");
                }
            }
            public FontAwesomeIcon Fonticons
            {
                get
                {
                    return CreateIcon("\uF280");
                }
            }
            public FontAwesomeIcon Fonticonsfi
            {
                get
                {
                    return CreateIcon("\uF3A2");
                }
            }
            public FontAwesomeIcon Football
            {
                get
                {
                    return CreateIcon("\uF44E");
                }
            }
            public FontAwesomeIcon Footballhelmet
            {
                get
                {
                    return CreateIcon("\uF44F");
                }
            }
            /// <summary>
            /// Fork passes 0xF2E3 and Forkknife 0xF2E6, three apart, while Forklift at 0xF47A is
            /// not near either.
            /// </summary>
            public FontAwesomeIcon Fork
            {
                get
                {
                    return CreateIcon("\uF2E3");
                }
            }
            public FontAwesomeIcon Forkknife
            {
                get
                {
                    return CreateIcon("\uF2E6");
                }
            }
            public FontAwesomeIcon Forklift
            {
                get
                {
                    return CreateIcon("\uF47A");
                }
            }
            public FontAwesomeIcon Fort
            {
                get
                {
                    return CreateIcon("\uE486");
                }
            }
            public FontAwesomeIcon Fortawesome
            {
                get
                {
                    return CreateIcon("\uF286");
                }
            }
            public FontAwesomeIcon Fortawesomealt
            {
                get
                {
                    return CreateIcon("\uF3A3");
                }
            }
            public FontAwesomeIcon Forumbee
            {
                get
                {
                    return CreateIcon("\uF211");
                }
            }
            /// <summary>
            /// Forward is 0xF04E, and Forwardfast and Forwardstep take 0xF050 and 0xF051. The value
            /// 0xF04F between them is not used by any property here.
            /// </summary>
            public FontAwesomeIcon Forward
            {
                get
                {
                    return CreateIcon("\uF04E");
                }
            }
            public FontAwesomeIcon Forwardfast
            {
                get
                {
                    return CreateIcon("\uF050");
                }
            }
            public FontAwesomeIcon Forwardstep
            {
                get
                {
                    return CreateIcon("\uF051");
                }
            }
            public FontAwesomeIcon Foursquare
            {
                get
                {
                    return CreateIcon("\uF180");
                }
            }
            public FontAwesomeIcon Frame
            {
                get
                {
                    return CreateIcon("\uE495");
                }
            }
            /// <summary>
            /// Francsign's 0xE18F sits between Folderuser's 0xE18E and Gif's 0xE190, so this run of
            /// single steps is spread across the Folder, Franc and Gif names.
            /// </summary>
            public FontAwesomeIcon Francsign
            {
                get
                {
                    return CreateIcon("\uE18F");
                }
            }
            public FontAwesomeIcon Freecodecamp
            {
                get
                {
                    return CreateIcon("\uF2C5");
                }
            }
            public FontAwesomeIcon Freebsd
            {
                get
                {
                    return CreateIcon("\uF3A4");
                }
            }
            public FontAwesomeIcon Frenchfries
            {
                get
                {
                    return CreateIcon("\uF803");
                }
            }
            public FontAwesomeIcon Frog
            {
                get
                {
                    return CreateIcon("\uF52E");
                }
            }
            public FontAwesomeIcon Fulcrum
            {
                get
                {
                    return CreateIcon("\uF50B");
                }
            }
            /// <summary>
            /// Function passes 0xF661, one above Folders' 0xF660.
            /// </summary>
            public FontAwesomeIcon Function
            {
                get
                {
                    return CreateIcon("\uF661");
                }
            }
            public FontAwesomeIcon Futbol
            {
                get
                {
                    return CreateIcon("\uF1E3");
                }
            }
            /// <summary>
            /// G is the only property whose literal is an ordinary character. CreateIcon receives
            /// the one-char string "G" (char value 71), which still has Length 1 like every escaped
            /// literal.
            /// </summary>
            public FontAwesomeIcon G
            {
                get
                {
                    return CreateIcon("G");
                }
            }

            public FontAwesomeIcon Galacticrepublic
            {
                get
                {
                    return CreateIcon("\uF50C");
                }
            }
            public FontAwesomeIcon Galacticsenate
            {
                get
                {
                    return CreateIcon("\uF50D");
                }
            }
            public FontAwesomeIcon Galaxy
            {
                get
                {
                    return CreateIcon("\uE008");
                }
            }
            public FontAwesomeIcon Gallerythumbnails
            {
                get
                {
                    return CreateIcon("\uE3AA");
                }
            }
            public FontAwesomeIcon Gameboard
            {
                get
                {
                    return CreateIcon("\uF867");
                }
            }
            public FontAwesomeIcon Gameboardsimple
            {
                get
                {
                    return CreateIcon("\uF868");
                }
            }
            public FontAwesomeIcon Gameconsolehandheld
            {
                get
                {
                    return CreateIcon("\uF8BB");
                }
            }
            public FontAwesomeIcon Gameconsolehandheldcrank
            {
                get
                {
                    return CreateIcon("\uE5B9");
                }
            }
            public FontAwesomeIcon Gamepad
            {
                get
                {
                    return CreateIcon("\uF11B");
                }
            }
            public FontAwesomeIcon Gamepadmodern
            {
                get
                {
                    return CreateIcon("\uE5A2");
                }
            }
            public FontAwesomeIcon Garage
            {
                get
                {
                    return CreateIcon("\uE009");
                }
            }
            public FontAwesomeIcon Garagecar
            {
                get
                {
                    return CreateIcon("\uE00A");
                }
            }
            public FontAwesomeIcon Garageopen
            {
                get
                {
                    return CreateIcon("\uE00B");
                }
            }
            public FontAwesomeIcon Garlic
            {
                get
                {
                    return CreateIcon("\uE40E");
                }
            }
            public FontAwesomeIcon Gaspump
            {
                get
                {
                    return CreateIcon("\uF52F");
                }
            }
            public FontAwesomeIcon Gaspumpslash
            {
                get
                {
                    return CreateIcon("\uF5F4");
                }
            }
            /// <summary>
            /// Gauge passes 0xF624 and heads a run of variants that fills 0xF625 through 0xF62D.
            /// </summary>
            public FontAwesomeIcon Gauge
            {
                get
                {
                    return CreateIcon("\uF624");
                }
            }
            public FontAwesomeIcon Gaugecirclebolt
            {
                get
                {
                    return CreateIcon("\uE496");
                }
            }
            public FontAwesomeIcon Gaugecircleminus
            {
                get
                {
                    return CreateIcon("\uE497");
                }
            }
            public FontAwesomeIcon Gaugecircleplus
            {
                get
                {
                    return CreateIcon("\uE498");
                }
            }
            /// <summary>
            /// The Gauge variants are declared in the order high, low, max, min, with codes 0xF625,
            /// 0xF627, 0xF626 and 0xF628. The Gaugesimple set repeats the swap with 0xF62A, 0xF62C,
            /// 0xF62B and 0xF62D. Do not derive one code from another by position.
            /// </summary>
            public FontAwesomeIcon Gaugehigh
            {
                get
                {
                    return CreateIcon("\uF625");
                }
            }
            public FontAwesomeIcon Gaugelow
            {
                get
                {
                    return CreateIcon("\uF627");
                }
            }
            public FontAwesomeIcon Gaugemax
            {
                get
                {
                    return CreateIcon("\uF626");
                }
            }
            public FontAwesomeIcon Gaugemin
            {
                get
                {
                    return CreateIcon("\uF628");
                }
            }
            public FontAwesomeIcon Gaugesimple
            {
                get
                {
                    return CreateIcon("\uF629");
                }
            }
            public FontAwesomeIcon Gaugesimplehigh
            {
                get
                {
                    return CreateIcon("\uF62A");
                }
            }
            public FontAwesomeIcon Gaugesimplelow
            {
                get
                {
                    return CreateIcon("\uF62C");
                }
            }
            public FontAwesomeIcon Gaugesimplemax
            {
                get
                {
                    return CreateIcon("\uF62B");
                }
            }
            public FontAwesomeIcon Gaugesimplemin
            {
                get
                {
                    return CreateIcon("\uF62D");
                }
            }
            public FontAwesomeIcon Gavel
            {
                get
                {
                    return CreateIcon("\uF0E3");
                }
            }
            /// <summary>
            /// Gear passes 0xF013, the lowest code among these properties. Gearcode is 0xE5E8,
            /// Gearcomplex 0xE5E9 and Gearcomplexcode 0xE5EB, skipping 0xE5EA, while Gears is
            /// 0xF085.
            /// </summary>
            public FontAwesomeIcon Gear
            {
                get
                {
                    return CreateIcon("\uF013");
                }
            }
            public FontAwesomeIcon Gearcode
            {
                get
                {
                    return CreateIcon("\uE5E8");
                }
            }
            public FontAwesomeIcon Gearcomplex
            {
                get
                {
                    return CreateIcon("\uE5E9");
                }
            }
            public FontAwesomeIcon Gearcomplexcode
            {
                get
                {
                    return CreateIcon("\uE5EB");
                }
            }
            public FontAwesomeIcon Gears
            {
                get
                {
                    return CreateIcon("\uF085");
                }
            }
            public FontAwesomeIcon Gem
            {
                get
                {
                    return CreateIcon("\uF3A5");
                }
            }
            public FontAwesomeIcon Genderless
            {
                get
                {
                    return CreateIcon("\uF22D");
                }
            }
            public FontAwesomeIcon Getpocket
            {
                get
                {
                    return CreateIcon("\uF265");
                }
            }
            /// <summary>
            /// Gg passes 0xF260 and Ggcircle the next value, 0xF261. Because Gg and G differ only
            /// by one letter, a slip between them compiles and yields a different icon.
            /// </summary>
            public FontAwesomeIcon Gg
            {
                get
                {
                    return CreateIcon("\uF260");
                }
            }
            public FontAwesomeIcon Ggcircle
            {
                get
                {
                    return CreateIcon("\uF261");
                }
            }
            public FontAwesomeIcon Ghost
            {
                get
                {
                    return CreateIcon("\uF6E2");
                }
            }
            /// <summary>
            /// Gif's 0xE190 is unrelated to Filegif's 0xE645.
            /// </summary>
            public FontAwesomeIcon Gif
            {
                get
                {
                    return CreateIcon("\uE190");
                }
            }
            /// <summary>
            /// Gift is 0xF06B, Giftcard 0xF663 and Gifts 0xF79C, three codes far apart for one base
            /// name.
            /// </summary>
            public FontAwesomeIcon Gift
            {
                get
                {
                    return CreateIcon("\uF06B");
                }
            }
            public FontAwesomeIcon Giftcard
            {
                get
                {
                    return CreateIcon("\uF663");
                }
            }
            public FontAwesomeIcon Gifts
            {
                get
                {
                    return CreateIcon("\uF79C");
                }
            }
            public FontAwesomeIcon Gingerbreadman
            {
                get
                {
                    return CreateIcon("\uF79D");
                }
            }
            public FontAwesomeIcon Git
            {
                get
                {
                    return CreateIcon("\uF1D3");
                }
            }
            public FontAwesomeIcon Gitalt
            {
                get
                {
                    return CreateIcon("\uF841");
                }
            }
            public FontAwesomeIcon Github
            {
                get
                {
                    return CreateIcon("\uF09B");
                }
            }
            public FontAwesomeIcon Githubalt
            {
                get
                {
                    return CreateIcon("\uF113");
                }
            }
            public FontAwesomeIcon Gitkraken
            {
                get
                {
                    return CreateIcon("\uF3A6");
                }
            }
            public FontAwesomeIcon Gitlab
            {
                get
                {
                    return CreateIcon("\uF296");
                }
            }
            public FontAwesomeIcon Gitter
            {
                get
                {
                    return CreateIcon("\uF426");
                }
            }
            /// <summary>
            /// Glass passes 0xF804, continuing the run that Flower starts at 0xF7FF. Glassempty and
            /// Glasshalf take 0xE191 and 0xE192, just after Gif's 0xE190.
            /// </summary>
            public FontAwesomeIcon Glass
            {
                get
                {
                    return CreateIcon("\uF804");
                }
            }
            public FontAwesomeIcon Glasscitrus
            {
                get
                {
                    return CreateIcon("\uF869");
                }
            }
            public FontAwesomeIcon Glassempty
            {
                get
                {
                    return CreateIcon("\uE191");
                }
            }
            public FontAwesomeIcon Glasshalf
            {
                get
                {
                    return CreateIcon("\uE192");
                }
            }
            public FontAwesomeIcon Glasswater
            {
                get
                {
                    return CreateIcon("\uE4F4");
                }
            }
            public FontAwesomeIcon Glasswaterdroplet
            {
                get
                {
                    return CreateIcon("\uE4F5");
                }
            }
            /// <summary>
            /// Glasses is placed after Glasswaterdroplet although "Glasses" sorts before "Glassw".
            /// </summary>
            public FontAwesomeIcon Glasses
            {
                get
                {
                    return CreateIcon("\uF530");
                }
            }
            public FontAwesomeIcon Glassesround
            {
                get
                {
                    return CreateIcon("\uF5F5");
                }
            }
            public FontAwesomeIcon Glide
            {
                get
                {
                    return CreateIcon("\uF2A5");
                }
            }
            public FontAwesomeIcon Glideg
            {
                get
                {
                    return CreateIcon("\uF2A6");
                }
            }
            /// <summary>
            /// Globe passes 0xF0AC, while its variants range from 0xE60E at Globepointer to 0xF7A3
            /// at Globesnow.
            /// </summary>
            public FontAwesomeIcon Globe
            {
                get
                {
                    return CreateIcon("\uF0AC");
                }
            }
            public FontAwesomeIcon Globepointer
            {
                get
                {
                    return CreateIcon("\uE60E");
                }
            }
            public FontAwesomeIcon Globesnow
            {
                get
                {
                    return CreateIcon("\uF7A3");
                }
            }
            public FontAwesomeIcon Globestand
            {
                get
                {
                    return CreateIcon("\uF5F6");
                }
            }
            public FontAwesomeIcon Globewifi
            {
                get
                {
                    return CreateIcon("\uE685");
                }
            }
            public FontAwesomeIcon Goalnet
            {
                get
                {
                    return CreateIcon("\uE3AB");
                }
            }
            public FontAwesomeIcon Gofore
            {
                get
                {
                    return CreateIcon("\uF3A7");
                }
            }
            public FontAwesomeIcon Golang
            {
                get
                {
                    return CreateIcon("\uE40F");
                }
            }
            public FontAwesomeIcon Golfballtee
            {
                get
                {
                    return CreateIcon("\uF450");
                }
            }
            public FontAwesomeIcon Golfclub
            {
                get
                {
                    return CreateIcon("\uF451");
                }
            }
            public FontAwesomeIcon Golfflaghole
            {
                get
                {
                    return CreateIcon("\uE3AC");
                }
            }
            /// <summary>
            /// The last two properties pass 0xF3A8 and 0xF3A9. This completes the 0xF3A_ run that
            /// also holds Filmsimple (0xF3A0) and Gem (0xF3A5), each declared many properties away
            /// from the others.
            /// </summary>
            public FontAwesomeIcon Goodreads
            {
                get
                {
                    return CreateIcon("\uF3A8");
                }
            }
            public FontAwesomeIcon Goodreadsg
            {
                get
                {
                    return CreateIcon("\uF3A9");
                }
            }
        }
    }
}
