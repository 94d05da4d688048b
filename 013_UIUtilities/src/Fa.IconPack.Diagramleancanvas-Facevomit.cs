namespace UIUtilities
{
	public partial class Fa
	{
		public partial class IconPack
		{
            /// <summary>
            /// A get-only instance property with no backing field. It needs an IconPack instance to
            /// be read and cannot be assigned. Every read evaluates CreateIcon afresh, so any
            /// caching or reuse of FontAwesomeIcon objects is up to CreateIcon itself.
            /// </summary>
            public FontAwesomeIcon Diagramleancanvas
            {
                get
                {
                    return CreateIcon("\ue156");
                }
            }
            /// <summary>
            /// Diagramnested's 0xE157 is one above Diagramleancanvas's 0xE156, but nothing derives
            /// it from that neighbour. Each literal stands alone, so changing one value never
            /// shifts another.
            /// </summary>
            public FontAwesomeIcon Diagramnested
            {
                get
                {
                    // Identical string literals in an assembly are interned by the runtime, so
                    // repeated reads of this property pass the same string instance to CreateIcon
                    // each time.
                    return CreateIcon("\ue157");
                }
            }
            /// <summary>
            /// Diagramnext, Diagrampredecessor and Diagramprevious use 0xE476, 0xE477 and 0xE478 in
            /// the order they are declared. Declaration order has no runtime effect, because the
            /// properties never reference each other.
            /// </summary>
            public FontAwesomeIcon Diagramnext
            {
                get
                {
                    return CreateIcon("\ue476");
                }
            }
            public FontAwesomeIcon Diagrampredecessor
            {
                get
                {
                    return CreateIcon("\ue477");
                }
            }
            public FontAwesomeIcon Diagramprevious
            {
                get
                {
                    return CreateIcon("\ue478");
                }
            }
            /// <summary>
            /// Diagramproject's 0xF542 breaks away from the 0xE1xx and 0xE4xx values around it, so
            /// the literals do not follow the order of the names. An added icon needs its own code
            /// point copied in; it cannot be inferred from the neighbours.
            /// </summary>
            public FontAwesomeIcon Diagramproject
            {
                get
                {
                    return CreateIcon("\uf542");
                }
            }
            /// <summary>
            /// Diagramsankey's 0xE158 continues the 0xE156–0xE158 run that Diagramleancanvas
            /// starts. The 0xE47x values of Diagramnext and its siblings are interleaved with this
            /// run in the declarations.
            /// </summary>
            public FontAwesomeIcon Diagramsankey
            {
                get
                {
                    return CreateIcon("\ue158");
                }
            }
            /// <summary>
            /// Diagramsubtask and Diagramsuccessor take 0xE479 and 0xE47A, picking up right after
            /// Diagramprevious's 0xE478 even though Diagramproject and Diagramsankey are declared
            /// in between.
            /// </summary>
            public FontAwesomeIcon Diagramsubtask
            {
                get
                {
                    return CreateIcon("\ue479");
                }
            }
            public FontAwesomeIcon Diagramsuccessor
            {
                get
                {
                    return CreateIcon("\ue47a");
                }
            }
            /// <summary>
            /// Diagramvenn's 0xE15A follows Diagramsankey's 0xE158, and 0xE159 is not used by any
            /// property here. Dial then continues at 0xE15B, so runs of values need not be gapless.
            /// </summary>
            public FontAwesomeIcon Diagramvenn
            {
                get
                {
                    return CreateIcon("\ue15a");
                }
            }
            /// <summary>
            /// Dial through Dialoff occupy the unbroken run 0xE15B to 0xE162, eight consecutive
            /// code units. Each is written out literally rather than computed from a base plus an
            /// offset, so there is no loop or table to keep in step when one of them changes.
            /// </summary>
            public FontAwesomeIcon Dial
            {
                get
                {
                    return CreateIcon("\ue15b");
                }
            }
            public FontAwesomeIcon Dialhigh
            {
                get
                {
                    return CreateIcon("\ue15c");
                }
            }
            public FontAwesomeIcon Diallow
            {
                get
                {
                    return CreateIcon("\ue15d");
                }
            }
            public FontAwesomeIcon Dialmax
            {
                get
                {
                    // Dialmax's 0xE15E sits between Diallow's 0xE15D and Dialmed's 0xE15F, so the
                    // code points do not rise with the level the names suggest. The getter carries
                    // no dial position, only the one fixed character.
                    return CreateIcon("\ue15e");
                }
            }
            public FontAwesomeIcon Dialmed
            {
                get
                {
                    return CreateIcon("\ue15f");
                }
            }
            public FontAwesomeIcon Dialmedlow
            {
                get
                {
                    return CreateIcon("\ue160");
                }
            }
            public FontAwesomeIcon Dialmin
            {
                get
                {
                    return CreateIcon("\ue161");
                }
            }
            /// <summary>
            /// Dialoff's 0xE162 ends the Dial run. The next declaration, Diamond, jumps to 0xF219,
            /// and the Dial run itself picks up again at 0xE163 with Display, far below.
            /// </summary>
            public FontAwesomeIcon Dialoff
            {
                get
                {
                    return CreateIcon("\ue162");
                }
            }
            public FontAwesomeIcon Diamond
            {
                get
                {
                    return CreateIcon("\uf219");
                }
            }
            public FontAwesomeIcon Diamondexclamation
            {
                get
                {
                    return CreateIcon("\ue405");
                }
            }
            /// <summary>
            /// Diamondhalf and Diamondhalfstroke use the adjacent codes 0xE5B7 and 0xE5B8. The
            /// literals differ only in their last hex digit, so a one-digit slip would swap the two
            /// icons without any compiler error.
            /// </summary>
            public FontAwesomeIcon Diamondhalf
            {
                get
                {
                    return CreateIcon("\ue5b7");
                }
            }
            public FontAwesomeIcon Diamondhalfstroke
            {
                get
                {
                    return CreateIcon("\ue5b8");
                }
            }
            public FontAwesomeIcon Diamondturnright
            {
                get
                {
                    return CreateIcon("\uf5eb");
                }
            }
            /// <summary>
            /// The trailing 4 in Diamonds4 is only part of the identifier; C# allows digits after
            /// the first character. The getter takes no argument, so the digit plays no part in the
            /// value returned, which is the fixed 0xE68B.
            /// </summary>
            public FontAwesomeIcon Diamonds4
            {
                get
                {
                    return CreateIcon("\ue68b");
                }
            }
            public FontAwesomeIcon Diaspora
            {
                get
                {
                    return CreateIcon("\uf791");
                }
            }
            /// <summary>
            /// Dice uses 0xF522, one below Dicefive's 0xF523, which begins the run of the six
            /// spelled-out dice faces declared further down.
            /// </summary>
            public FontAwesomeIcon Dice
            {
                get
                {
                    return CreateIcon("\uf522");
                }
            }
            /// <summary>
            /// Diced10, Diced12, Diced20, Diced4, Diced6 and Diced8 are declared in that order and
            /// hold 0xF6CD through 0xF6D2 in the same order. The code points follow declaration
            /// order, not the numbers in the names: Diced4 gets 0xF6D0, which is higher than
            /// Diced10's 0xF6CD.
            /// </summary>
            public FontAwesomeIcon Diced10
            {
                get
                {
                    return CreateIcon("\uf6cd");
                }
            }
            public FontAwesomeIcon Diced12
            {
                get
                {
                    return CreateIcon("\uf6ce");
                }
            }
            public FontAwesomeIcon Diced20
            {
                get
                {
                    return CreateIcon("\uf6cf");
                }
            }
            public FontAwesomeIcon Diced4
            {
                get
                {
                    return CreateIcon("\uf6d0");
                }
            }
            public FontAwesomeIcon Diced6
            {
                get
                {
                    return CreateIcon("\uf6d1");
                }
            }
            public FontAwesomeIcon Diced8
            {
                get
                {
                    return CreateIcon("\uf6d2");
                }
            }
            /// <summary>
            /// Dicefive, Dicefour, Diceone, Dicesix, Dicethree and Dicetwo take 0xF523 to 0xF528 in
            /// declaration order. Because that order follows the spelled-out names, Diceone gets
            /// 0xF525 and Dicetwo gets the highest value, 0xF528.
            /// </summary>
            public FontAwesomeIcon Dicefive
            {
                get
                {
                    return CreateIcon("\uf523");
                }
            }
            public FontAwesomeIcon Dicefour
            {
                get
                {
                    return CreateIcon("\uf524");
                }
            }
            public FontAwesomeIcon Diceone
            {
                get
                {
                    return CreateIcon("\uf525");
                }
            }
            public FontAwesomeIcon Dicesix
            {
                get
                {
                    return CreateIcon("\uf526");
                }
            }
            public FontAwesomeIcon Dicethree
            {
                get
                {
                    return CreateIcon("\uf527");
                }
            }
            public FontAwesomeIcon Dicetwo
            {
                get
                {
                    return CreateIcon("\uf528");
                }
            }
            public FontAwesomeIcon Digg
            {
                get
                {
                    return CreateIcon("\uf1a6");
                }
            }
            public FontAwesomeIcon Digitalocean
            {
                get
                {
                    return CreateIcon("\uf391");
                }
            }
            /// <summary>
            /// The getter has no branch or guard. Whatever CreateIcon does with 0xE5FE, including
            /// throwing, passes straight to the code that reads Dinosaur.
            /// </summary>
            public FontAwesomeIcon Dinosaur
            {
                get
                {
                    return CreateIcon("\ue5fe");
                }
            }
            /// <summary>
            /// Diploma's 0xF5EA, Diamondturnright's 0xF5EB and Donotenter's 0xF5EC are consecutive
            /// codes spread across separate declarations. The run goes on through the Draw
            /// properties at 0xF5ED–0xF5EF and then Ear, Ello and Enginewarning at 0xF5F0–0xF5F2.
            /// </summary>
            public FontAwesomeIcon Diploma
            {
                get
                {
                    return CreateIcon("\uf5ea");
                }
            }
            public FontAwesomeIcon Discdrive
            {
                get
                {
                    return CreateIcon("\uf8b5");
                }
            }
            public FontAwesomeIcon Discord
            {
                get
                {
                    return CreateIcon("\uf392");
                }
            }
            public FontAwesomeIcon Discourse
            {
                get
                {
                    return CreateIcon("\uf393");
                }
            }
            public FontAwesomeIcon Disease
            {
                get
                {
                    return CreateIcon("\uf7fa");
                }
            }
            /// <summary>
            /// Display and Displayarrowdown take 0xE163 and 0xE164, just after Dialoff's 0xE162.
            /// The Display run reaches 0xE166 with Displaymedical, and Dolphin resumes it at
            /// 0xE168.
            /// </summary>
            public FontAwesomeIcon Display
            {
                get
                {
                    return CreateIcon("\ue163");
                }
            }
            public FontAwesomeIcon Displayarrowdown
            {
                get
                {
                    return CreateIcon("\ue164");
                }
            }
            /// <summary>
            /// Displaychartup uses 0xE5E3, and the two circle variants after it use 0xE5E5 and
            /// 0xE5E6. No property here uses 0xE5E4, so a missing value inside a run is normal.
            /// </summary>
            public FontAwesomeIcon Displaychartup
            {
                get
                {
                    return CreateIcon("\ue5e3");
                }
            }
            public FontAwesomeIcon Displaychartupcirclecurrency
            {
                get
                {
                    return CreateIcon("\ue5e5");
                }
            }
            public FontAwesomeIcon Displaychartupcircledollar
            {
                get
                {
                    return CreateIcon("\ue5e6");
                }
            }
            public FontAwesomeIcon Displaycode
            {
                get
                {
                    return CreateIcon("\ue165");
                }
            }
            public FontAwesomeIcon Displaymedical
            {
                get
                {
                    return CreateIcon("\ue166");
                }
            }
            /// <summary>
            /// Displayslash's 0xE2FA shares the 0xE2Fx block with Faceexplode's 0xE2FE and
            /// Faceviewfinder's 0xE2FF, which are declared hundreds of lines later.
            /// </summary>
            public FontAwesomeIcon Displayslash
            {
                get
                {
                    return CreateIcon("\ue2fa");
                }
            }
            /// <summary>
            /// Distributespacinghorizontal at 0xE365 and Distributespacingvertical at 0xE366 are
            /// followed, in code-point order, by Eyes at 0xE367 and Faceangryhorns at 0xE368 far
            /// below. Adding a property never requires renumbering these.
            /// </summary>
            public FontAwesomeIcon Distributespacinghorizontal
            {
                get
                {
                    return CreateIcon("\ue365");
                }
            }
            public FontAwesomeIcon Distributespacingvertical
            {
                get
                {
                    return CreateIcon("\ue366");
                }
            }
            public FontAwesomeIcon Ditto
            {
                get
                {
                    return CreateIcon("\"");
                }
            }
            public FontAwesomeIcon Divide
            {
                get
                {
                    return CreateIcon("\uf529");
                }
            }
            /// <summary>
            /// Dna, Dolly and Dollyempty take the consecutive codes 0xF471, 0xF472 and 0xF473,
            /// although other declarations sit between Dna and the two Dolly properties.
            /// </summary>
            public FontAwesomeIcon Dna
            {
                get
                {
                    return CreateIcon("\uf471");
                }
            }
            public FontAwesomeIcon Donotenter
            {
                get
                {
                    return CreateIcon("\uf5ec");
                }
            }
            public FontAwesomeIcon Dochub
            {
                get
                {
                    return CreateIcon("\uf394");
                }
            }
            public FontAwesomeIcon Docker
            {
                get
                {
                    return CreateIcon("\uf395");
                }
            }
            /// <summary>
            /// Dog at 0xF6D3 continues the run that the Diced properties end at 0xF6D2. Dogleashed,
            /// Dragon, Drumstick, Drumstickbite, Duck, Dungeon, Elephant and Eyeevil carry it on to
            /// 0xF6DB, one code each.
            /// </summary>
            public FontAwesomeIcon Dog
            {
                get
                {
                    return CreateIcon("\uf6d3");
                }
            }
            public FontAwesomeIcon Dogleashed
            {
                get
                {
                    return CreateIcon("\uf6d4");
                }
            }
            public FontAwesomeIcon Dollarsign
            {
                get
                {
                    // In a regular string literal $ is an ordinary character, so this passes 0x24
                    // to CreateIcon. A $ placed before the opening quote would make the literal an
                    // interpolated string instead.
                    return CreateIcon("$");
                }
            }
            public FontAwesomeIcon Dolly
            {
                get
                {
                    return CreateIcon("\uf472");
                }
            }
            public FontAwesomeIcon Dollyempty
            {
                get
                {
                    return CreateIcon("\uf473");
                }
            }
            /// <summary>
            /// Dolphin's 0xE168 and Dongsign's 0xE169 continue the 0xE1xx run after
            /// Displaymedical's 0xE166. 0xE167 is not used by any property here.
            /// </summary>
            public FontAwesomeIcon Dolphin
            {
                get
                {
                    return CreateIcon("\ue168");
                }
            }
            public FontAwesomeIcon Dongsign
            {
                get
                {
                    return CreateIcon("\ue169");
                }
            }
            /// <summary>
            /// Donut's 0xE406 sits between Diamondexclamation's 0xE405 and Downfromdottedline's
            /// 0xE407. Downtodottedline (0xE408) and Faceawesome (0xE409) complete the run.
            /// </summary>
            public FontAwesomeIcon Donut
            {
                get
                {
                    return CreateIcon("\ue406");
                }
            }
            /// <summary>
            /// Doorclosed and Dooropen differ only in the last hex digit, 0xF52A against 0xF52B.
            /// The a and b are the fourth digits of their escapes, not extra characters.
            /// </summary>
            public FontAwesomeIcon Doorclosed
            {
                get
                {
                    return CreateIcon("\uf52a");
                }
            }
            public FontAwesomeIcon Dooropen
            {
                get
                {
                    return CreateIcon("\uf52b");
                }
            }
            public FontAwesomeIcon Dove
            {
                get
                {
                    return CreateIcon("\uf4ba");
                }
            }
            /// <summary>
            /// Down and the Down properties after it mix 0xF3xx values (Down 0xF354, Downfromline
            /// 0xF349, Downtoline 0xF34A, Downlong 0xF309) with 0xE values such as Downleft's
            /// 0xE16A. The shared name prefix says nothing about the code points.
            /// </summary>
            public FontAwesomeIcon Down
            {
                get
                {
                    return CreateIcon("\uf354");
                }
            }
            public FontAwesomeIcon Downfrombracket
            {
                get
                {
                    return CreateIcon("\ue66b");
                }
            }
            public FontAwesomeIcon Downfromdottedline
            {
                get
                {
                    return CreateIcon("\ue407");
                }
            }
            public FontAwesomeIcon Downfromline
            {
                get
                {
                    return CreateIcon("\uf349");
                }
            }
            /// <summary>
            /// Downleft's 0xE16A and Downright's 0xE16B follow Dongsign's 0xE169. The run goes on
            /// through Eggplant, Elevator, Engine, Envelopedot, Envelopes, Escalator and the two
            /// Eyedropper variants, up to 0xE173.
            /// </summary>
            public FontAwesomeIcon Downleft
            {
                get
                {
                    return CreateIcon("\ue16a");
                }
            }
            public FontAwesomeIcon Downleftanduprighttocenter
            {
                get
                {
                    return CreateIcon("\uf422");
                }
            }
            public FontAwesomeIcon Downlong
            {
                get
                {
                    return CreateIcon("\uf309");
                }
            }
            public FontAwesomeIcon Downright
            {
                get
                {
                    return CreateIcon("\ue16b");
                }
            }
            public FontAwesomeIcon Downtobracket
            {
                get
                {
                    return CreateIcon("\ue4e7");
                }
            }
            public FontAwesomeIcon Downtodottedline
            {
                get
                {
                    return CreateIcon("\ue408");
                }
            }
            public FontAwesomeIcon Downtoline
            {
                get
                {
                    return CreateIcon("\uf34a");
                }
            }
            public FontAwesomeIcon Download
            {
                get
                {
                    return CreateIcon("\uf019");
                }
            }
            public FontAwesomeIcon Draft2digital
            {
                get
                {
                    return CreateIcon("\uf396");
                }
            }
            public FontAwesomeIcon Dragon
            {
                get
                {
                    return CreateIcon("\uf6d5");
                }
            }
            /// <summary>
            /// Drawcircle, Drawpolygon and Drawsquare hold 0xF5ED, 0xF5EE and 0xF5EF in declaration
            /// order. Each is an independent literal, not an offset from a shared base.
            /// </summary>
            public FontAwesomeIcon Drawcircle
            {
                get
                {
                    return CreateIcon("\uf5ed");
                }
            }
            public FontAwesomeIcon Drawpolygon
            {
                get
                {
                    return CreateIcon("\uf5ee");
                }
            }
            public FontAwesomeIcon Drawsquare
            {
                get
                {
                    return CreateIcon("\uf5ef");
                }
            }
            public FontAwesomeIcon Dreidel
            {
                get
                {
                    return CreateIcon("\uf792");
                }
            }
            public FontAwesomeIcon Dribbble
            {
                get
                {
                    return CreateIcon("\uf17d");
                }
            }
            /// <summary>
            /// Drone and Dronefront at 0xF85F and 0xF860 run straight into Dryer and Dryerheat at
            /// 0xF861 and 0xF862, with only Dropbox through Drupal declared between them.
            /// </summary>
            public FontAwesomeIcon Drone
            {
                get
                {
                    return CreateIcon("\uf85f");
                }
            }
            public FontAwesomeIcon Dronefront
            {
                get
                {
                    return CreateIcon("\uf860");
                }
            }
            public FontAwesomeIcon Dropbox
            {
                get
                {
                    return CreateIcon("\uf16b");
                }
            }
            public FontAwesomeIcon Droplet
            {
                get
                {
                    return CreateIcon("\uf043");
                }
            }
            public FontAwesomeIcon Dropletdegree
            {
                get
                {
                    return CreateIcon("\uf748");
                }
            }
            /// <summary>
            /// Dropletpercent's 0xF750 is not adjacent to Dropletdegree's 0xF748. Any four hex
            /// digits form a valid escape, so the compiler accepts a mistyped value here without
            /// complaint.
            /// </summary>
            public FontAwesomeIcon Dropletpercent
            {
                get
                {
                    return CreateIcon("\uf750");
                }
            }
            public FontAwesomeIcon Dropletslash
            {
                get
                {
                    return CreateIcon("\uf5c7");
                }
            }
            /// <summary>
            /// Drum and Drumsteelpan use 0xF569 and 0xF56A. Faceflushed's 0xF579 and the Facegrin
            /// values sit in the same 0xF5xx block.
            /// </summary>
            public FontAwesomeIcon Drum
            {
                get
                {
                    return CreateIcon("\uf569");
                }
            }
            public FontAwesomeIcon Drumsteelpan
            {
                get
                {
                    return CreateIcon("\uf56a");
                }
            }
            public FontAwesomeIcon Drumstick
            {
                get
                {
                    return CreateIcon("\uf6d6");
                }
            }
            public FontAwesomeIcon Drumstickbite
            {
                get
                {
                    return CreateIcon("\uf6d7");
                }
            }
            public FontAwesomeIcon Drupal
            {
                get
                {
                    return CreateIcon("\uf1a9");
                }
            }
            public FontAwesomeIcon Dryer
            {
                get
                {
                    return CreateIcon("\uf861");
                }
            }
            public FontAwesomeIcon Dryerheat
            {
                get
                {
                    return CreateIcon("\uf862");
                }
            }
            public FontAwesomeIcon Duck
            {
                get
                {
                    return CreateIcon("\uf6d8");
                }
            }
            public FontAwesomeIcon Dumbbell
            {
                get
                {
                    return CreateIcon("\uf44b");
                }
            }
            /// <summary>
            /// Dumpster and Dumpsterfire use 0xF793 and 0xF794, right after Dreidel's 0xF792.
            /// Earmuffs and Ethernet continue the run at 0xF795 and 0xF796.
            /// </summary>
            public FontAwesomeIcon Dumpster
            {
                get
                {
                    return CreateIcon("\uf793");
                }
            }
            public FontAwesomeIcon Dumpsterfire
            {
                get
                {
                    return CreateIcon("\uf794");
                }
            }
            public FontAwesomeIcon Dungeon
            {
                get
                {
                    return CreateIcon("\uf6d9");
                }
            }
            public FontAwesomeIcon Dyalog
            {
                get
                {
                    return CreateIcon("\uf399");
                }
            }
            /// <summary>
            /// E passes the plain letter "E", code 0x45, rather than an escape, so the argument is
            /// ordinary ASCII text with Length 1.
            /// </summary>
            public FontAwesomeIcon E
            {
                get
                {
                    return CreateIcon("E");
                }
            }
            public FontAwesomeIcon Ear
            {
                get
                {
                    return CreateIcon("\uf5f0");
                }
            }
            /// <summary>
            /// Eardeaf and Earlisten are declared in that order but hold 0xF2A4 and 0xF2A2, so
            /// neighbouring declarations can even run backwards in value. Eyelowvision's 0xF2A8
            /// falls in the same block.
            /// </summary>
            public FontAwesomeIcon Eardeaf
            {
                get
                {
                    return CreateIcon("\uf2a4");
                }
            }
            public FontAwesomeIcon Earlisten
            {
                get
                {
                    return CreateIcon("\uf2a2");
                }
            }
            public FontAwesomeIcon Earmuffs
            {
                get
                {
                    return CreateIcon("\uf795");
                }
            }
            public FontAwesomeIcon Earlybirds
            {
                get
                {
                    return CreateIcon("\uf39a");
                }
            }
            /// <summary>
            /// The five Earth properties do not share one run. The first three are 0xF57C–0xF57E,
            /// then come 0xF7A2 and 0xE47B, so a lookup by name cannot be replaced by arithmetic on
            /// a base value.
            /// </summary>
            public FontAwesomeIcon Earthafrica
            {
                get
                {
                    return CreateIcon("\uf57c");
                }
            }
            public FontAwesomeIcon Earthamericas
            {
                get
                {
                    return CreateIcon("\uf57d");
                }
            }
            public FontAwesomeIcon Earthasia
            {
                get
                {
                    return CreateIcon("\uf57e");
                }
            }
            public FontAwesomeIcon Eartheurope
            {
                get
                {
                    return CreateIcon("\uf7a2");
                }
            }
            public FontAwesomeIcon Earthoceania
            {
                get
                {
                    return CreateIcon("\ue47b");
                }
            }
            public FontAwesomeIcon Ebay
            {
                get
                {
                    return CreateIcon("\uf4f4");
                }
            }
            /// <summary>
            /// Eclipse's 0xF749 is one above Dropletdegree's 0xF748. Values that are neighbours by
            /// code point can belong to unrelated names.
            /// </summary>
            public FontAwesomeIcon Eclipse
            {
                get
                {
                    return CreateIcon("\uf749");
                }
            }
            public FontAwesomeIcon Edge
            {
                get
                {
                    return CreateIcon("\uf282");
                }
            }
            public FontAwesomeIcon Edgelegacy
            {
                get
                {
                    return CreateIcon("\ue078");
                }
            }
            /// <summary>
            /// Egg and Eggfried take 0xF7FB and 0xF7FC, directly after Disease's 0xF7FA.
            /// </summary>
            public FontAwesomeIcon Egg
            {
                get
                {
                    return CreateIcon("\uf7fb");
                }
            }
            public FontAwesomeIcon Eggfried
            {
                get
                {
                    return CreateIcon("\uf7fc");
                }
            }
            public FontAwesomeIcon Eggplant
            {
                get
                {
                    return CreateIcon("\ue16c");
                }
            }
            /// <summary>
            /// Eject uses 0xF052, one of the low 0xF0xx values. Envelope (0xF0E0), Download
            /// (0xF019) and Eye (0xF06E) also fall in that block.
            /// </summary>
            public FontAwesomeIcon Eject
            {
                get
                {
                    return CreateIcon("\uf052");
                }
            }
            public FontAwesomeIcon Elementor
            {
                get
                {
                    return CreateIcon("\uf430");
                }
            }
            public FontAwesomeIcon Elephant
            {
                get
                {
                    return CreateIcon("\uf6da");
                }
            }
            public FontAwesomeIcon Elevator
            {
                get
                {
                    return CreateIcon("\ue16d");
                }
            }
            /// <summary>
            /// Ellipsis (0xF141) and Ellipsisvertical (0xF142) are adjacent codes, and so are
            /// Ellipsisstroke (0xF39B) and Ellipsisstrokevertical (0xF39C). The declarations
            /// interleave the two pairs.
            /// </summary>
            public FontAwesomeIcon Ellipsis
            {
                get
                {
                    return CreateIcon("\uf141");
                }
            }
            public FontAwesomeIcon Ellipsisstroke
            {
                get
                {
                    return CreateIcon("\uf39b");
                }
            }
            public FontAwesomeIcon Ellipsisstrokevertical
            {
                get
                {
                    return CreateIcon("\uf39c");
                }
            }
            public FontAwesomeIcon Ellipsisvertical
            {
                get
                {
                    return CreateIcon("\uf142");
                }
            }
            public FontAwesomeIcon Ello
            {
                get
                {
                    return CreateIcon("\uf5f1");
                }
            }
            public FontAwesomeIcon Ember
            {
                get
                {
                    return CreateIcon("\uf423");
                }
            }
            public FontAwesomeIcon Empire
            {
                get
                {
                    return CreateIcon("\uf1d1");
                }
            }
            /// <summary>
            /// Emptyset's 0xF656 is followed by Envelopeopendollar (0xF657) and Envelopeopentext
            /// (0xF658), declared some lines later.
            /// </summary>
            public FontAwesomeIcon Emptyset
            {
                get
                {
                    return CreateIcon("\uf656");
                }
            }
            public FontAwesomeIcon Engine
            {
                get
                {
                    return CreateIcon("\ue16e");
                }
            }
            public FontAwesomeIcon Enginewarning
            {
                get
                {
                    return CreateIcon("\uf5f2");
                }
            }
            /// <summary>
            /// Envelope uses 0xF0E0 and Envelopeopen uses 0xF2B6. The Envelope variants spread over
            /// 0xE4E8, 0xE16F, 0xF657, 0xF658, 0xE170 and 0xF674, so the name prefix gives no
            /// numeric pattern.
            /// </summary>
            public FontAwesomeIcon Envelope
            {
                get
                {
                    return CreateIcon("\uf0e0");
                }
            }
            public FontAwesomeIcon Envelopecirclecheck
            {
                get
                {
                    return CreateIcon("\ue4e8");
                }
            }
            public FontAwesomeIcon Envelopedot
            {
                get
                {
                    return CreateIcon("\ue16f");
                }
            }
            public FontAwesomeIcon Envelopeopen
            {
                get
                {
                    return CreateIcon("\uf2b6");
                }
            }
            public FontAwesomeIcon Envelopeopendollar
            {
                get
                {
                    return CreateIcon("\uf657");
                }
            }
            public FontAwesomeIcon Envelopeopentext
            {
                get
                {
                    return CreateIcon("\uf658");
                }
            }
            public FontAwesomeIcon Envelopes
            {
                get
                {
                    return CreateIcon("\ue170");
                }
            }
            public FontAwesomeIcon Envelopesbulk
            {
                get
                {
                    return CreateIcon("\uf674");
                }
            }
            public FontAwesomeIcon Envira
            {
                get
                {
                    return CreateIcon("\uf299");
                }
            }
            /// <summary>
            /// Because this member is a property, C# member lookup of the name Equals on an
            /// IconPack finds it and not the inherited object.Equals method. Code that needs that
            /// method for an IconPack value has to call it through an object-typed reference.
            /// </summary>
            public FontAwesomeIcon Equals
            {
                get
                {
                    return CreateIcon("=");
                }
            }
            public FontAwesomeIcon Eraser
            {
                get
                {
                    return CreateIcon("\uf12d");
                }
            }
            public FontAwesomeIcon Erlang
            {
                get
                {
                    return CreateIcon("\uf39d");
                }
            }
            public FontAwesomeIcon Escalator
            {
                get
                {
                    return CreateIcon("\ue171");
                }
            }
            public FontAwesomeIcon Ethereum
            {
                get
                {
                    return CreateIcon("\uf42e");
                }
            }
            public FontAwesomeIcon Ethernet
            {
                get
                {
                    return CreateIcon("\uf796");
                }
            }
            public FontAwesomeIcon Etsy
            {
                get
                {
                    return CreateIcon("\uf2d7");
                }
            }
            /// <summary>
            /// Eurosign passes the escape 0xF153, while Dollarsign passes the ASCII $ directly.
            /// Each property's literal form is fixed, and nothing maps one form onto the other.
            /// </summary>
            public FontAwesomeIcon Eurosign
            {
                get
                {
                    return CreateIcon("\uf153");
                }
            }
            public FontAwesomeIcon Evernote
            {
                get
                {
                    return CreateIcon("\uf839");
                }
            }
            public FontAwesomeIcon Excavator
            {
                get
                {
                    return CreateIcon("\ue656");
                }
            }
            public FontAwesomeIcon Exclamation
            {
                get
                {
                    // "!" is the plain ASCII character 0x21. Like the other unescaped literals, it
                    // reaches CreateIcon as a one-character string.
                    return CreateIcon("!");
                }
            }
            /// <summary>
            /// Expand uses 0xF065 and Expandwide uses 0xF320. The related names are not adjacent in
            /// value.
            /// </summary>
            public FontAwesomeIcon Expand
            {
                get
                {
                    return CreateIcon("\uf065");
                }
            }
            public FontAwesomeIcon Expandwide
            {
                get
                {
                    return CreateIcon("\uf320");
                }
            }
            public FontAwesomeIcon Expeditedssl
            {
                get
                {
                    return CreateIcon("\uf23e");
                }
            }
            /// <summary>
            /// Explosion's 0xE4E9 follows Envelopecirclecheck's 0xE4E8, and that in turn follows
            /// Downtobracket's 0xE4E7.
            /// </summary>
            public FontAwesomeIcon Explosion
            {
                get
                {
                    return CreateIcon("\ue4e9");
                }
            }
            /// <summary>
            /// Eye (0xF06E) and Eyeslash (0xF070) skip 0xF06F, which no property here uses.
            /// </summary>
            public FontAwesomeIcon Eye
            {
                get
                {
                    return CreateIcon("\uf06e");
                }
            }
            public FontAwesomeIcon Eyedropper
            {
                get
                {
                    return CreateIcon("\uf1fb");
                }
            }
            public FontAwesomeIcon Eyedropperfull
            {
                get
                {
                    return CreateIcon("\ue172");
                }
            }
            public FontAwesomeIcon Eyedropperhalf
            {
                get
                {
                    return CreateIcon("\ue173");
                }
            }
            public FontAwesomeIcon Eyeevil
            {
                get
                {
                    return CreateIcon("\uf6db");
                }
            }
            public FontAwesomeIcon Eyelowvision
            {
                get
                {
                    return CreateIcon("\uf2a8");
                }
            }
            public FontAwesomeIcon Eyeslash
            {
                get
                {
                    return CreateIcon("\uf070");
                }
            }
            /// <summary>
            /// Eyes is declared after Eyeslash. Since no member looks another up by position, this
            /// order has no effect on what either getter returns.
            /// </summary>
            public FontAwesomeIcon Eyes
            {
                get
                {
                    return CreateIcon("\ue367");
                }
            }
            public FontAwesomeIcon F
            {
                get
                {
                    // Like E, this passes a plain uppercase letter, here 0x46. Every literal in
                    // this class has exactly one character, so CreateIcon is never given an empty
                    // or multi-character string by these properties.
                    return CreateIcon("F");
                }
            }
            /// <summary>
            /// From Faceangry to Facevomit every property keeps the same shape, with values in the
            /// 0xE3xx, 0xE4xx and 0xF5xx blocks, among others. The Face prefix only groups names;
            /// the getters share nothing beyond CreateIcon.
            /// </summary>
            public FontAwesomeIcon Faceangry
            {
                get
                {
                    return CreateIcon("\uf556");
                }
            }
            /// <summary>
            /// Faceangryhorns starts a run at 0xE368. Along the Face declarations the values 0xE368
            /// through 0xE3A0 appear in rising order, interleaved with properties drawn from other
            /// blocks.
            /// </summary>
            public FontAwesomeIcon Faceangryhorns
            {
                get
                {
                    return CreateIcon("\ue368");
                }
            }
            public FontAwesomeIcon Faceanguished
            {
                get
                {
                    return CreateIcon("\ue369");
                }
            }
            public FontAwesomeIcon Faceanxioussweat
            {
                get
                {
                    return CreateIcon("\ue36a");
                }
            }
            public FontAwesomeIcon Faceastonished
            {
                get
                {
                    return CreateIcon("\ue36b");
                }
            }
            /// <summary>
            /// Faceawesome's 0xE409 ends the 0xE405–0xE409 run begun by Diamondexclamation.
            /// </summary>
            public FontAwesomeIcon Faceawesome
            {
                get
                {
                    return CreateIcon("\ue409");
                }
            }
            /// <summary>
            /// Facebeamhandovermouth's 0xE47C starts a second rising run. Faceclouds,
            /// Facediagonalmouth, Facedotted, Faceexhaling, Facehandpeeking, Faceholdingbacktears,
            /// Facemelting, Facesaluting and Facespiraleyes carry it to 0xE485.
            /// </summary>
            public FontAwesomeIcon Facebeamhandovermouth
            {
                get
                {
                    return CreateIcon("\ue47c");
                }
            }
            public FontAwesomeIcon Faceclouds
            {
                get
                {
                    return CreateIcon("\ue47d");
                }
            }
            public FontAwesomeIcon Faceconfounded
            {
                get
                {
                    return CreateIcon("\ue36c");
                }
            }
            public FontAwesomeIcon Faceconfused
            {
                get
                {
                    return CreateIcon("\ue36d");
                }
            }
            public FontAwesomeIcon Facecowboyhat
            {
                get
                {
                    return CreateIcon("\ue36e");
                }
            }
            public FontAwesomeIcon Facediagonalmouth
            {
                get
                {
                    return CreateIcon("\ue47e");
                }
            }
            public FontAwesomeIcon Facedisappointed
            {
                get
                {
                    return CreateIcon("\ue36f");
                }
            }
            public FontAwesomeIcon Facedisguise
            {
                get
                {
                    return CreateIcon("\ue370");
                }
            }
            /// <summary>
            /// Facedizzy uses 0xF567, two below Drum's 0xF569 and outside both 0xE3xx Face runs.
            /// </summary>
            public FontAwesomeIcon Facedizzy
            {
                get
                {
                    return CreateIcon("\uf567");
                }
            }
            public FontAwesomeIcon Facedotted
            {
                get
                {
                    return CreateIcon("\ue47f");
                }
            }
            public FontAwesomeIcon Facedowncastsweat
            {
                get
                {
                    return CreateIcon("\ue371");
                }
            }
            public FontAwesomeIcon Facedrooling
            {
                get
                {
                    return CreateIcon("\ue372");
                }
            }
            public FontAwesomeIcon Faceexhaling
            {
                get
                {
                    return CreateIcon("\ue480");
                }
            }
            /// <summary>
            /// Faceexplode's 0xE2FE and Faceviewfinder's 0xE2FF are adjacent codes, though the two
            /// declarations are about six hundred lines apart.
            /// </summary>
            public FontAwesomeIcon Faceexplode
            {
                get
                {
                    return CreateIcon("\ue2fe");
                }
            }
            public FontAwesomeIcon Faceexpressionless
            {
                get
                {
                    return CreateIcon("\ue373");
                }
            }
            public FontAwesomeIcon Faceeyesxmarks
            {
                get
                {
                    return CreateIcon("\ue374");
                }
            }
            public FontAwesomeIcon Facefearful
            {
                get
                {
                    return CreateIcon("\ue375");
                }
            }
            /// <summary>
            /// Faceflushed (0xF579) and Facefrownopen (0xF57A) sit just below the Earth values at
            /// 0xF57C–0xF57E. Facegrimace (0xF57F) and Facegrin (0xF580) come right after them.
            /// </summary>
            public FontAwesomeIcon Faceflushed
            {
                get
                {
                    return CreateIcon("\uf579");
                }
            }
            /// <summary>
            /// Facefrown uses 0xF119. Facemeh (0xF11A) and Facesmile (0xF118) share that small
            /// block but are declared far apart.
            /// </summary>
            public FontAwesomeIcon Facefrown
            {
                get
                {
                    return CreateIcon("\uf119");
                }
            }
            public FontAwesomeIcon Facefrownopen
            {
                get
                {
                    return CreateIcon("\uf57a");
                }
            }
            public FontAwesomeIcon Facefrownslight
            {
                get
                {
                    return CreateIcon("\ue376");
                }
            }
            public FontAwesomeIcon Faceglasses
            {
                get
                {
                    return CreateIcon("\ue377");
                }
            }
            public FontAwesomeIcon Facegrimace
            {
                get
                {
                    return CreateIcon("\uf57f");
                }
            }
            /// <summary>
            /// Facegrin is 0xF580 and Facegrinbeam is 0xF582. The 0xF581 between them belongs to
            /// Facegrinwide, declared much further down, so code-point order and declaration order
            /// differ.
            /// </summary>
            public FontAwesomeIcon Facegrin
            {
                get
                {
                    return CreateIcon("\uf580");
                }
            }
            public FontAwesomeIcon Facegrinbeam
            {
                get
                {
                    return CreateIcon("\uf582");
                }
            }
            /// <summary>
            /// Facegrinbeamsweat through Facegrinwink run from 0xF583 to 0xF58C, one code per
            /// declaration. The only break is Facegrinwide, which is declared inside the run but
            /// uses 0xF581.
            /// </summary>
            public FontAwesomeIcon Facegrinbeamsweat
            {
                get
                {
                    return CreateIcon("\uf583");
                }
            }
            public FontAwesomeIcon Facegrinhearts
            {
                get
                {
                    return CreateIcon("\uf584");
                }
            }
            public FontAwesomeIcon Facegrinsquint
            {
                get
                {
                    return CreateIcon("\uf585");
                }
            }
            public FontAwesomeIcon Facegrinsquinttears
            {
                get
                {
                    return CreateIcon("\uf586");
                }
            }
            public FontAwesomeIcon Facegrinstars
            {
                get
                {
                    return CreateIcon("\uf587");
                }
            }
            public FontAwesomeIcon Facegrintears
            {
                get
                {
                    return CreateIcon("\uf588");
                }
            }
            public FontAwesomeIcon Facegrintongue
            {
                get
                {
                    return CreateIcon("\uf589");
                }
            }
            public FontAwesomeIcon Facegrintonguesquint
            {
                get
                {
                    return CreateIcon("\uf58a");
                }
            }
            public FontAwesomeIcon Facegrintonguewink
            {
                get
                {
                    return CreateIcon("\uf58b");
                }
            }
            public FontAwesomeIcon Facegrinwide
            {
                get
                {
                    return CreateIcon("\uf581");
                }
            }
            public FontAwesomeIcon Facegrinwink
            {
                get
                {
                    return CreateIcon("\uf58c");
                }
            }
            public FontAwesomeIcon Facehandovermouth
            {
                get
                {
                    return CreateIcon("\ue378");
                }
            }
            public FontAwesomeIcon Facehandpeeking
            {
                get
                {
                    return CreateIcon("\ue481");
                }
            }
            public FontAwesomeIcon Facehandyawn
            {
                get
                {
                    return CreateIcon("\ue379");
                }
            }
            public FontAwesomeIcon Faceheadbandage
            {
                get
                {
                    return CreateIcon("\ue37a");
                }
            }
            public FontAwesomeIcon Faceholdingbacktears
            {
                get
                {
                    return CreateIcon("\ue482");
                }
            }
            public FontAwesomeIcon Facehushed
            {
                get
                {
                    return CreateIcon("\ue37b");
                }
            }
            public FontAwesomeIcon Faceicicles
            {
                get
                {
                    return CreateIcon("\ue37c");
                }
            }
            /// <summary>
            /// Facekiss (0xF596) and Facekissbeam (0xF597) precede Facekissclosedeyes, which jumps
            /// to 0xE37D. Facekisswinkheart and the four Facelaugh properties resume at
            /// 0xF598–0xF59C.
            /// </summary>
            public FontAwesomeIcon Facekiss
            {
                get
                {
                    return CreateIcon("\uf596");
                }
            }
            public FontAwesomeIcon Facekissbeam
            {
                get
                {
                    return CreateIcon("\uf597");
                }
            }
            public FontAwesomeIcon Facekissclosedeyes
            {
                get
                {
                    return CreateIcon("\ue37d");
                }
            }
            public FontAwesomeIcon Facekisswinkheart
            {
                get
                {
                    return CreateIcon("\uf598");
                }
            }
            public FontAwesomeIcon Facelaugh
            {
                get
                {
                    return CreateIcon("\uf599");
                }
            }
            public FontAwesomeIcon Facelaughbeam
            {
                get
                {
                    return CreateIcon("\uf59a");
                }
            }
            public FontAwesomeIcon Facelaughsquint
            {
                get
                {
                    return CreateIcon("\uf59b");
                }
            }
            public FontAwesomeIcon Facelaughwink
            {
                get
                {
                    return CreateIcon("\uf59c");
                }
            }
            public FontAwesomeIcon Facelying
            {
                get
                {
                    return CreateIcon("\ue37e");
                }
            }
            public FontAwesomeIcon Facemask
            {
                get
                {
                    return CreateIcon("\ue37f");
                }
            }
            public FontAwesomeIcon Facemeh
            {
                get
                {
                    return CreateIcon("\uf11a");
                }
            }
            /// <summary>
            /// Facemehblank's 0xF5A4 and Facerollingeyes's 0xF5A5 are consecutive, with many Face
            /// declarations in between.
            /// </summary>
            public FontAwesomeIcon Facemehblank
            {
                get
                {
                    return CreateIcon("\uf5a4");
                }
            }
            public FontAwesomeIcon Facemelting
            {
                get
                {
                    return CreateIcon("\ue483");
                }
            }
            public FontAwesomeIcon Facemonocle
            {
                get
                {
                    return CreateIcon("\ue380");
                }
            }
            public FontAwesomeIcon Facenauseated
            {
                get
                {
                    return CreateIcon("\ue381");
                }
            }
            public FontAwesomeIcon Facenosesteam
            {
                get
                {
                    return CreateIcon("\ue382");
                }
            }
            public FontAwesomeIcon Faceparty
            {
                get
                {
                    return CreateIcon("\ue383");
                }
            }
            public FontAwesomeIcon Facepensive
            {
                get
                {
                    return CreateIcon("\ue384");
                }
            }
            public FontAwesomeIcon Facepersevering
            {
                get
                {
                    return CreateIcon("\ue385");
                }
            }
            public FontAwesomeIcon Facepleading
            {
                get
                {
                    return CreateIcon("\ue386");
                }
            }
            public FontAwesomeIcon Facepouting
            {
                get
                {
                    return CreateIcon("\ue387");
                }
            }
            public FontAwesomeIcon Faceraisedeyebrow
            {
                get
                {
                    return CreateIcon("\ue388");
                }
            }
            public FontAwesomeIcon Facerelieved
            {
                get
                {
                    return CreateIcon("\ue389");
                }
            }
            public FontAwesomeIcon Facerollingeyes
            {
                get
                {
                    return CreateIcon("\uf5a5");
                }
            }
            /// <summary>
            /// Facesadcry (0xF5B3) and Facesadtear (0xF5B4) are adjacent, but Facesadsweat,
            /// declared between them, uses 0xE38A from the 0xE3xx run.
            /// </summary>
            public FontAwesomeIcon Facesadcry
            {
                get
                {
                    return CreateIcon("\uf5b3");
                }
            }
            public FontAwesomeIcon Facesadsweat
            {
                get
                {
                    return CreateIcon("\ue38a");
                }
            }
            public FontAwesomeIcon Facesadtear
            {
                get
                {
                    return CreateIcon("\uf5b4");
                }
            }
            public FontAwesomeIcon Facesaluting
            {
                get
                {
                    return CreateIcon("\ue484");
                }
            }
            public FontAwesomeIcon Facescream
            {
                get
                {
                    return CreateIcon("\ue38b");
                }
            }
            public FontAwesomeIcon Faceshush
            {
                get
                {
                    return CreateIcon("\ue38c");
                }
            }
            public FontAwesomeIcon Facesleeping
            {
                get
                {
                    return CreateIcon("\ue38d");
                }
            }
            public FontAwesomeIcon Facesleepy
            {
                get
                {
                    return CreateIcon("\ue38e");
                }
            }
            /// <summary>
            /// Facesmile's 0xF118 falls below Facefrown's 0xF119 even though it is declared much
            /// later, so declaration order and code-point order run in opposite directions here.
            /// </summary>
            public FontAwesomeIcon Facesmile
            {
                get
                {
                    return CreateIcon("\uf118");
                }
            }
            public FontAwesomeIcon Facesmilebeam
            {
                get
                {
                    return CreateIcon("\uf5b8");
                }
            }
            public FontAwesomeIcon Facesmilehalo
            {
                get
                {
                    return CreateIcon("\ue38f");
                }
            }
            public FontAwesomeIcon Facesmilehearts
            {
                get
                {
                    return CreateIcon("\ue390");
                }
            }
            public FontAwesomeIcon Facesmilehorns
            {
                get
                {
                    return CreateIcon("\ue391");
                }
            }
            public FontAwesomeIcon Facesmileplus
            {
                get
                {
                    return CreateIcon("\uf5b9");
                }
            }
            public FontAwesomeIcon Facesmilerelaxed
            {
                get
                {
                    return CreateIcon("\ue392");
                }
            }
            public FontAwesomeIcon Facesmiletear
            {
                get
                {
                    return CreateIcon("\ue393");
                }
            }
            public FontAwesomeIcon Facesmiletongue
            {
                get
                {
                    return CreateIcon("\ue394");
                }
            }
            public FontAwesomeIcon Facesmileupsidedown
            {
                get
                {
                    return CreateIcon("\ue395");
                }
            }
            /// <summary>
            /// Facesmilewink uses 0xF4DA, the only 0xF4xx value among the Facesmile properties. The
            /// others use 0xF5B8, 0xF5B9 or the 0xE38F–0xE395 codes.
            /// </summary>
            public FontAwesomeIcon Facesmilewink
            {
                get
                {
                    return CreateIcon("\uf4da");
                }
            }
            public FontAwesomeIcon Facesmilinghands
            {
                get
                {
                    return CreateIcon("\ue396");
                }
            }
            public FontAwesomeIcon Facesmirking
            {
                get
                {
                    return CreateIcon("\ue397");
                }
            }
            public FontAwesomeIcon Facespiraleyes
            {
                get
                {
                    return CreateIcon("\ue485");
                }
            }
            public FontAwesomeIcon Facesunglasses
            {
                get
                {
                    return CreateIcon("\ue398");
                }
            }
            /// <summary>
            /// Facesurprise's 0xF5C2 shares the 0xF5Cx block with Dropletslash (0xF5C7) and
            /// Facetired (0xF5C8).
            /// </summary>
            public FontAwesomeIcon Facesurprise
            {
                get
                {
                    return CreateIcon("\uf5c2");
                }
            }
            public FontAwesomeIcon Faceswear
            {
                get
                {
                    return CreateIcon("\ue399");
                }
            }
            public FontAwesomeIcon Facethermometer
            {
                get
                {
                    return CreateIcon("\ue39a");
                }
            }
            public FontAwesomeIcon Facethinking
            {
                get
                {
                    return CreateIcon("\ue39b");
                }
            }
            public FontAwesomeIcon Facetired
            {
                get
                {
                    return CreateIcon("\uf5c8");
                }
            }
            public FontAwesomeIcon Facetissue
            {
                get
                {
                    return CreateIcon("\ue39c");
                }
            }
            public FontAwesomeIcon Facetonguemoney
            {
                get
                {
                    return CreateIcon("\ue39d");
                }
            }
            public FontAwesomeIcon Facetonguesweat
            {
                get
                {
                    return CreateIcon("\ue39e");
                }
            }
            public FontAwesomeIcon Faceunamused
            {
                get
                {
                    return CreateIcon("\ue39f");
                }
            }
            public FontAwesomeIcon Faceviewfinder
            {
                get
                {
                    return CreateIcon("\ue2ff");
                }
            }
            /// <summary>
            /// Facevomit's 0xE3A0 is the highest value in the 0xE368–0xE3A0 Face run, and it is the
            /// last declaration in the class. A new icon can be added anywhere, since nothing
            /// depends on position.
            /// </summary>
            public FontAwesomeIcon Facevomit
            {
                get
                {
                    return CreateIcon("\ue3a0");
                }
            }
		}
	}
}
