/*
 * Maps keywords, including French, Spanish and Portuguese synonyms, to factory delegates that
 * build preconfigured editor elements: text, signatures, media, charts, dates, numeric fields with
 * unit formats, and fixed-choice states. The constructor creates the dictionary and then registers
 * every default through the class's own indexer setter, so built-in keys get the same
 * lowercase-and-trim normalization as lookups. A caller reads a keyword through the indexer and
 * invokes the returned delegate to get a new element; blank or unknown keywords yield null.
 * Aliases copy the delegate already stored under an earlier key, so each base key must be
 * registered before its aliases.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obberio.Models.EditorElements;

using ChartEditor = Obberio.Models.EditorElements.Chart;
using ResultEditor = Obberio.Models.EditorElements.Result;

namespace Obberio.Nest;

/// <summary>
/// Library of elements that are used in the flow (to avoid writing it all out).
/// </summary>
public class Library
{
    // Encapsulates a dictionary of keyword & provider pairs
    private Dictionary<string, Func<IEditorElement>> Storage { get; set; }

    // Sets & gets specified keyword instances
    public Func<IEditorElement> this[string keyword]
    {
        // Lookup normalizes the keyword exactly as the setter does, so "Celsius", " celsius " and
        // "CELSIUS" all reach the entry registered as "celsius". The dictionary is created without
        // a custom comparer, so its own key matching is ordinal and case-sensitive; this
        // normalization is the only thing that makes lookups ignore case. A non-null result is the
        // stored factory, not an element: the caller must invoke it to get a new instance, and
        // every invocation builds a separate one.
        get
        {
            // Null, empty and whitespace-only keywords return null before any normalization runs;
            // without this guard, calling ToLowerInvariant on a null keyword would throw a
            // NullReferenceException instead of giving the caller the same null that an unknown
            // keyword gives.
            if (string.IsNullOrWhiteSpace(keyword)) return null;

            // Lowercasing uses the invariant culture, so stored and queried forms match whatever
            // the current thread culture is. Trim then removes only leading and trailing
            // whitespace and keeps inner spaces, which is why "free sign" and "freesign" are
            // distinct keys that each need their own entry. Diacritics are kept, not stripped:
            // "Vidéo" becomes "vidéo", a different key from "video", so accented and plain
            // spellings are registered separately throughout the defaults.
            keyword = keyword.ToLowerInvariant().Trim();

            // Get instance - return null if no element stored under this name
            if (!Storage.ContainsKey(keyword)) return null;
            // The ContainsKey check before this read keeps an unknown keyword from raising
            // KeyNotFoundException and returns null instead. A key that exists but was assigned a
            // null delegate also returns null here, so a caller cannot tell an unregistered
            // keyword from one registered with null; both must be handled the same way before
            // invoking the result.
            return Storage[keyword];
        }
        // Registration normalizes with the same two steps as lookup, so keys written with capitals
        // or padding, such as "W" or "botóndeopción ", are stored as "w" and "botóndeopción".
        // Assigning to an existing key replaces its delegate without any error, so when two
        // registrations normalize to the same text only the later one survives, and nothing warns
        // about the collision.
        set
        {
            // Blank keywords are dropped silently rather than stored, so nothing can ever sit
            // under an empty or whitespace key, which keeps the contents consistent with the
            // getter's early null return for blank input.
            if (string.IsNullOrWhiteSpace(keyword)) return;

            // This has to stay identical to the getter's normalization; if the two ever differed,
            // keys registered through this setter could no longer be found by lookup, and every
            // built-in default would become unreachable.
            keyword = keyword.ToLowerInvariant().Trim();

            // Set instance
            Storage[keyword] = value;
        }
    }

    // Constructor
    public Library()
    {
        // Storage must exist before AddDefaultProviders runs, because each default is registered
        // through the indexer setter, which writes straight into Storage; swapping these two lines
        // would throw a NullReferenceException on the very first registration.
        Storage = new Dictionary<string, Func<IEditorElement>>();
        // All built-in keywords are in place as soon as the constructor returns. Each Library
        // instance gets its own dictionary, so keywords added or replaced through the indexer on
        // one instance leave every other instance's defaults untouched.
        AddDefaultProviders();
    }

    // Writing in the if not exists would be lengthy, providing small bonus gains at the cost of maintenance.
#pragma warning disable CS8602, CS8603, CS8604, CS8629 // Dereference of a possibly null reference, possible null reference return, null passed to non-nullable param, Nullable value type may be null
    private void AddDefaultProviders()
    {
        // Each entry stores a lambda, not an element, so nothing is constructed while the library
        // is being filled; a new Text is built every time the delegate is invoked, and two fields
        // created from the same keyword never share an instance or its state.
        this["text"] = () => new Text();
        // Reading this["text"] returns the delegate stored on the line above, and the alias stores
        // that same reference. The value is captured at this moment: replacing "text" later
        // through the indexer would not update "texte" or "texto", which would keep pointing at
        // the earlier factory.
        this["texte"] = this["text"];
        this["texto"] = this["text"];

        // Same Text editor as "text" but with DefaultValue set to the user-name option; because
        // the object initializer sits inside the lambda, it runs on every invocation, so each
        // field built from this keyword starts with that default.
        this["user"] = () => new Text { DefaultValue = Text.DefaultValueType.NameOfUser };
        this["utilisateur"] = this["user"];
        this["usuario"] = this["user"];
        // "name" is aliased to the "user" factory, and the lines that follow alias "name" rather
        // than "user". That chain works only because "name" is assigned here first: reading a key
        // that is not yet registered returns null, and the alias would then store null.
        this["name"] = this["user"];
        this["nom"] = this["name"];
        this["nombre"] = this["name"];
        this["nome"] = this["name"];

        // Initials reuse Text with the initials default value; keeping it a separate factory from
        // "user" is what lets the two keywords start with different defaults, even though both
        // build the same element type.
        this["initials"] = () => new Text { DefaultValue = Text.DefaultValueType.InitialsOfUser };
        this["initiales"] = this["initials"];
        this["iniciales"] = this["initials"];
        this["iniciais"] = this["initials"];

        //note: "sig" may be more standard but in French it is "sigle" for acronyms, etc. so better to have "sign" for both languages
        this["signature"] = () => new Signature { Type = SignatureType.CurrentUser };
        // All these aliases share the CurrentUser signature factory registered on the line above,
        // so "sign", "sig", "firma" and "assinatura" build identical signature elements.
        this["sign"] = this["signature"];
        this["sig"] = this["signature"];
        this["firma"] = this["signature"];
        this["assinatura"] = this["signature"];

        // The handwritten signature differs from "signature" only in its Type value; both build
        // Signature elements, so the aliases below must point at this factory and not at
        // "signature" to get the handwritten type.
        this["handwrittensignature"] = () => new Signature { Type = SignatureType.Handwritten };
        this["freesign"] = this["handwrittensignature"];
        // Inner spaces survive normalization, so the spaced and unspaced spellings each need their
        // own entry; the remaining aliases in this method repeat that pattern for every synonym
        // that can be written with or without spaces.
        this["free sign"] = this["handwrittensignature"];
        this["freesig"] = this["handwrittensignature"];
        this["free sig"] = this["handwrittensignature"];
        this["handsign"] = this["handwrittensignature"];
        this["hand sign"] = this["handwrittensignature"];
        this["handsig"] = this["handwrittensignature"];
        this["hand sig"] = this["handwrittensignature"];
        this["signaturelibre"] = this["handwrittensignature"];
        this["signature libre"] = this["handwrittensignature"];
        this["firmamanual"] = this["handwrittensignature"];
        this["firma manual"] = this["handwrittensignature"];
        this["firmalibre"] = this["handwrittensignature"];
        this["firma libre"] = this["handwrittensignature"];
        this["manuscrito"] = this["handwrittensignature"];
        this["assinaturamanuscrita"] = this["handwrittensignature"];
        this["assinatura manuscrita"] = this["handwrittensignature"];
        this["manuscrita"] = this["handwrittensignature"];

        // A bare Image with no properties set, so it takes whatever defaults Image defines; every
        // media keyword below builds the same type and differs only in the PhotoOnly flag or the
        // MediaType value it sets.
        this["photo"] = () => new Image();
        this["foto"] = this["photo"];
        // Sets PhotoOnly to true on top of the default Image. "photo" and "photoonly" are separate
        // factories, so each alias must point at the one whose flag it wants.
        this["photoonly"] = () => new Image { PhotoOnly = true };
        this["photo only"] = this["photoonly"];
        this["photoseulement"] = this["photoonly"];
        this["photo seulement"] = this["photoonly"];
        this["solofoto"] = this["photoonly"];
        this["solo foto"] = this["photoonly"];
        this["somentefoto"] = this["photoonly"];
        this["somente foto"] = this["photoonly"];
        // Multi-photo, photo-and-video and video variants all reuse Image and pick their behavior
        // through the MediaType enumeration from Peak.Tools; each "only" keyword has its own
        // factory with the matching "Only" media type rather than an extra flag.
        this["multiphoto"] = () => new Image { MediaType = Peak.Tools.MediaType.MultiPhoto };
        this["multifoto"] = this["multiphoto"];
        this["multiphotoonly"] = () => new Image { MediaType = Peak.Tools.MediaType.MultiPhotoOnly };
        this["multiphoto only"] = this["multiphotoonly"];
        this["multiphotoseulement"] = this["multiphotoonly"];
        this["multiphoto seulement"] = this["multiphotoonly"];
        this["solomultifoto"] = this["multiphotoonly"];
        this["solo multifoto"] = this["multiphotoonly"];
        this["somentemultifoto"] = this["multiphotoonly"];
        this["somente multifoto"] = this["multiphotoonly"];
        this["photovideo"] = () => new Image { MediaType = Peak.Tools.MediaType.PhotoVideo };
        this["photo video"] = this["photovideo"];
        // Accented and unaccented spellings normalize to different keys, since ToLowerInvariant
        // keeps diacritics, so "photovidéo" and "photovideo" both need entries pointing at the
        // same factory.
        this["photovidéo"] = this["photovideo"];
        this["photo vidéo"] = this["photovideo"];
        this["fotovídeo"] = this["photovideo"];
        this["fotovideo"] = this["photovideo"];
        this["foto vídeo"] = this["photovideo"];
        this["foto video"] = this["photovideo"];
        this["photovideoonly"] = () => new Image { MediaType = Peak.Tools.MediaType.PhotoVideoOnly };
        this["photo video only"] = this["photovideoonly"];
        this["photovideoseulement"] = this["photovideoonly"];
        this["photovidéoseulement"] = this["photovideoonly"];
        this["photo video seulement"] = this["photovideoonly"];
        this["photo vidéo seulement"] = this["photovideoonly"];
        this["solofotovídeo"] = this["photovideoonly"];
        this["solofotovideo"] = this["photovideoonly"];
        this["solo foto vídeo"] = this["photovideoonly"];
        this["solo foto video"] = this["photovideoonly"];
        this["somentefotovídeo"] = this["photovideoonly"];
        this["somentefotovideo"] = this["photovideoonly"];
        this["somente foto vídeo"] = this["photovideoonly"];
        this["somente foto video"] = this["photovideoonly"];
        // "video" and its accented forms map to the Video media type; "vídeo" and "vidéo" are keys
        // separate from "video" for the same reason, so each is registered explicitly.
        this["video"] = () => new Image { MediaType = Peak.Tools.MediaType.Video };
        this["vidéo"] = this["video"];
        this["vídeo"] = this["video"];
        this["videoonly"] = () => new Image { MediaType = Peak.Tools.MediaType.VideoOnly };
        this["video only"] = this["videoonly"];
        this["vidéoseulement"] = this["videoonly"];
        this["vidéo seulement"] = this["videoonly"];
        this["solovídeo"] = this["videoonly"];
        this["solo vídeo"] = this["videoonly"];
        this["solovideo"] = this["videoonly"];
        this["solo video"] = this["videoonly"];
        this["somentevideo"] = this["videoonly"];
        this["somente video"] = this["videoonly"];
        this["somentevídeo"] = this["videoonly"];
        this["somente vídeo"] = this["videoonly"];

        // ChartEditor is the using alias for Obberio.Models.EditorElements.Chart declared at the
        // top of the file; the pie, bar and line factories all build that type and differ only in
        // ChartType.
        this["piechart"] = () => new ChartEditor { ChartType = ChartType.PieChart };
        // Every pie chart synonym below, spaced and unspaced, accented and not, stores the same
        // factory reference, so all of them yield identically configured charts.
        this["pie chart"] = this["piechart"];
        this["diagramme circulaire"] = this["piechart"];
        this["diagrammecirculaire"] = this["piechart"];
        this["camembert"] = this["piechart"];
        this["graphique circulaire"] = this["piechart"];
        this["graphiquecirculaire"] = this["piechart"];
        this["graphique secteurs"] = this["piechart"];
        this["graphiquesecteurs"] = this["piechart"];
        this["graphique en secteurs"] = this["piechart"];
        this["graphiqueensecteurs"] = this["piechart"];
        this["diagrama circular"] = this["piechart"];
        this["diagramacircular"] = this["piechart"];
        this["gráfico circular"] = this["piechart"];
        this["gráficocircular"] = this["piechart"];
        this["grafico circular"] = this["piechart"];
        this["graficocircular"] = this["piechart"];
        this["gráfico de pizza"] = this["piechart"];
        this["gráficodepizza"] = this["piechart"];
        this["grafico de pizza"] = this["piechart"];
        this["graficodepizza"] = this["piechart"];
        this["gráfico pizza"] = this["piechart"];
        this["gráficopizza"] = this["piechart"];
        this["grafico pizza"] = this["piechart"];
        this["graficopizza"] = this["piechart"];
        this["gráfico de setores"] = this["piechart"];
        this["gráficodesetores"] = this["piechart"];
        this["grafico de setores"] = this["piechart"];
        this["graficodesetores"] = this["piechart"];

        // Bar chart factory. The long run of French, Spanish and Portuguese synonyms below
        // includes stacked-column and histogram names, and all of them resolve to this one
        // ChartType.BarChart factory.
        this["barchart"] = () => new ChartEditor { ChartType = ChartType.BarChart };
        this["bar chart"] = this["barchart"];
        this["diagramme à barres"] = this["barchart"];
        this["diagramme a barres"] = this["barchart"];
        this["diagrammeàbarres"] = this["barchart"];
        this["diagrammeabarres"] = this["barchart"];
        this["diagramme en barres"] = this["barchart"];
        this["diagrammeenbarres"] = this["barchart"];
        this["histogramme"] = this["barchart"];
        this["histogramme empilé"] = this["barchart"];
        this["histogrammeempilé"] = this["barchart"];
        this["histogrammeempile"] = this["barchart"];
        this["graphique à barres"] = this["barchart"];
        this["graphique a barres"] = this["barchart"];
        this["graphiqueàbarres"] = this["barchart"];
        this["graphiqueabarres"] = this["barchart"];
        this["graphique en colonnes"] = this["barchart"];
        this["graphiqueencolonnes"] = this["barchart"];
        this["graphique colonnes"] = this["barchart"];
        this["graphiquecolonnes"] = this["barchart"];
        this["diagrama de barras"] = this["barchart"];
        this["diagramadebarras"] = this["barchart"];
        this["gráfico de barras"] = this["barchart"];
        this["gráficodebarras"] = this["barchart"];
        this["grafico de barras"] = this["barchart"];
        this["graficodebarras"] = this["barchart"];
        this["gráfico de columnas apiladas"] = this["barchart"];
        this["grafico de columnas apiladas"] = this["barchart"];
        this["gráficodecolumnasapiladas"] = this["barchart"];
        this["graficodecolumnasapiladas"] = this["barchart"];
        this["gráfico de columnas"] = this["barchart"];
        this["grafico de columnas"] = this["barchart"];
        this["gráficodecolumnas"] = this["barchart"];
        this["graficodecolumnas"] = this["barchart"];
        this["gráfico columnas"] = this["barchart"];
        this["grafico columnas"] = this["barchart"];
        this["gráficocolumnas"] = this["barchart"];
        this["graficocolumnas"] = this["barchart"];
        this["histograma"] = this["barchart"];
        this["gráfico de colunas empilhadas"] = this["barchart"];
        this["grafico de colunas empilhadas"] = this["barchart"];
        // Keys are stored exactly as written after lowercasing, so only text that matches one of
        // these strings character for character finds the bar chart; the lookup does no partial or
        // approximate matching.
        this["gráficoddecolunasempilhadas"] = this["barchart"];
        this["graficoddecolunasempilhadas"] = this["barchart"];
        this["gráfico colunas empilhadas"] = this["barchart"];
        this["grafico colunas empilhadas"] = this["barchart"];
        this["gráficocolunasempilhadas"] = this["barchart"];
        this["graficocolunasempilhadas"] = this["barchart"];
        this["gráfico de colunas"] = this["barchart"];
        this["grafico de colunas"] = this["barchart"];
        this["gráficodecolunas"] = this["barchart"];
        this["graficodecolunas"] = this["barchart"];
        this["gráfico colunas"] = this["barchart"];
        this["grafico colunas"] = this["barchart"];
        this["gráficocolunas"] = this["barchart"];
        this["graficocolunas"] = this["barchart"];

        // Line chart factory; the aliases that follow cover curve and linear-graph names in the
        // other three languages and all share this ChartType.LineChart factory.
        this["linechart"] = () => new ChartEditor { ChartType = ChartType.LineChart };
        this["line chart"] = this["linechart"];
        this["graphique linéaire"] = this["linechart"];
        this["graphique lineaire"] = this["linechart"];
        this["graphiquelinéaire"] = this["linechart"];
        this["graphiquelineaire"] = this["linechart"];
        this["courbe"] = this["linechart"];
        this["graphique en courbes"] = this["linechart"];
        this["graphiqueencourbes"] = this["linechart"];
        this["graphique courbes"] = this["linechart"];
        this["graphiquecourbes"] = this["linechart"];
        this["diagramme linéaire"] = this["linechart"];
        this["diagramme lineaire"] = this["linechart"];
        this["diagrammelinéaire"] = this["linechart"];
        this["diagrammelineaire"] = this["linechart"];
        this["gráfico lineal"] = this["linechart"];
        this["gráficolineal"] = this["linechart"];
        this["grafico lineal"] = this["linechart"];
        this["graficolineal"] = this["linechart"];
        this["curva"] = this["linechart"];
        this["gráfico de líneas"] = this["linechart"];
        this["grafico de lineas"] = this["linechart"];
        this["gráficodelíneas"] = this["linechart"];
        this["graficodelineas"] = this["linechart"];
        this["gráfico líneas"] = this["linechart"];
        this["grafico lineas"] = this["linechart"];
        this["gráfico de linhas"] = this["linechart"];
        this["grafico de linhas"] = this["linechart"];
        this["gráficodelinhas"] = this["linechart"];
        this["graficodelinhas"] = this["linechart"];
        this["gráfico linhas"] = this["linechart"];
        this["grafico linhas"] = this["linechart"];
        this["gráfico linear"] = this["linechart"];
        this["gráficolinear"] = this["linechart"];
        this["grafico linear"] = this["linechart"];
        this["graficolinear"] = this["linechart"];

        // ListCombo is a different type from the Combo used by "combo" further down, so "list" and
        // "combo" build different editors even though both offer choices.
        this["list"] = () => new ListCombo();
        this["lista"] = this["list"];
        this["liste"] = this["list"];

        // Auto-increment editor; "key" and its translations are aliases for the same factory, and
        // "clé" keeps its accent after normalization.
        this["autoincrement"] = () => new Autoincrement();
        this["clé"] = this["autoincrement"];
        this["key"] = this["autoincrement"];
        this["clave"] = this["autoincrement"];
        this["autoincremento"] = this["autoincrement"];
        this["chave"] = this["autoincrement"];
        this["autoincrementada"] = this["autoincrement"];

        // Check editor. "case" here is matched only as exactly "case" after normalization, so it
        // does not collide with "cases", which is registered later as a numeric unit.
        this["check"] = () => new Check();
        this["checkbox"] = this["check"];
        this["case"] = this["check"];
        this["casilla"] = this["check"];
        this["casillaverificación"] = this["check"];
        this["checar"] = this["check"];
        this["caixa"] = this["check"];

        // Both Julian date factories set ShowNA to true and differ only in WithYear; the "with
        // year" keywords below must point at the second factory to get the year.
        this["juliandate"] = () => new JulianDate { ShowNA = true, WithYear = false };
        this["julian date"] = this["juliandate"];
        this["jourjulien"] = this["juliandate"];
        this["jour julien"] = this["juliandate"];
        this["fechajuliana"] = this["juliandate"];
        this["fecha juliana"] = this["juliandate"];
        this["datajuliana"] = this["juliandate"];
        this["data juliana"] = this["juliandate"];
        // WithYear true variant; its aliases are listed right after it so that each one reads an
        // already registered factory.
        this["juliandatewithyear"] = () => new JulianDate { ShowNA = true, WithYear = true };
        this["julian date with year"] = this["juliandatewithyear"];
        this["jourjulienannuel"] = this["juliandatewithyear"];
        this["jour julien annuel"] = this["juliandatewithyear"];
        this["fechajulianaconaño"] = this["juliandatewithyear"];
        this["fecha juliana con año"] = this["juliandatewithyear"];
        this["datajulianacomano"] = this["juliandatewithyear"];
        this["data juliana com ano"] = this["juliandatewithyear"];

        // Date, DateAndTime, Time and TimeDifference all set ShowNA to true, the same flag the
        // Julian date and numeric factories set. "data" is registered here as a date alias.
        this["date"] = () => new Date { ShowNA = true };
        this["fecha"] = this["date"];
        this["data"] = this["date"];
        // Some date-and-time keywords contain "&"; the ampersand is an ordinary character in a key
        // and needs no escaping, so "date & time" is matched literally.
        this["datetime"] = () => new DateAndTime { ShowNA = true };
        this["date time"] = this["datetime"];
        this["date and time"] = this["datetime"];
        this["date & time"] = this["datetime"];
        this["dateheure"] = this["datetime"];
        this["date heure"] = this["datetime"];
        this["date et heure"] = this["datetime"];
        this["date & heure"] = this["datetime"];
        this["fechahora"] = this["datetime"];
        this["fecha hora"] = this["datetime"];
        this["fecha y hora"] = this["datetime"];
        this["fecha & hora"] = this["datetime"];
        this["datahora"] = this["datetime"];
        this["data hora"] = this["datetime"];
        this["data e hora"] = this["datetime"];
        this["data & hora"] = this["datetime"];
        // "hora" maps to this time editor, while "hours" and "horas" further down map to numeric
        // fields with an hour caption; the keys differ, so both coexist.
        this["time"] = () => new Time { ShowNA = true };
        this["heure"] = this["time"];
        this["hora"] = this["time"];
        // Time span editor with ShowNA; the aliases below cover French, Spanish and Portuguese
        // duration words, accented and plain.
        this["timedifference"] = () => new TimeDifference { ShowNA = true };
        this["time difference"] = this["timedifference"];
        this["timespan"] = this["timedifference"];
        this["time span"] = this["timedifference"];
        this["durée"] = this["timedifference"];
        this["duree"] = this["timedifference"];
        this["duración"] = this["timedifference"];
        this["duracion"] = this["timedifference"];
        this["intervalo de tempo"] = this["timedifference"];
        this["intervalo"] = this["timedifference"];


        // ResultEditor is the using alias for Obberio.Models.EditorElements.Result declared at the
        // top of the file.
        this["result"] = () => new ResultEditor();
        this["résultat"] = this["result"];
        this["resultado"] = this["result"];


        // Plain Combo with no properties set; the custom and multi variants below each build a
        // fresh Combo and set CustomInput, MultiSelect or both.
        this["combo"] = () => new Combo();
        // Identical to "combo" except that CustomInput is true; the four aliases that follow share
        // this factory.
        this["combocustom"] = () => new Combo() { CustomInput = true };
        this["combo custom"] = this["combocustom"];
        this["combo with custom"] = this["combocustom"];
        this["combo with custom choice"] = this["combocustom"];
        this["combo avec choix libre"] = this["combocustom"];
        this["combolibre"] = this["combocustom"];
        this["combo personalizado"] = this["combocustom"];
        this["combopersonalizado"] = this["combocustom"];

        // MultiSelect is true here, and "multicustom" on the next line sets both flags; its
        // aliases must point at "multicustom" rather than "multi" to get both.
        this["multi"] = () => new Combo() { MultiSelect = true };
        this["multicustom"] = () => new Combo() { MultiSelect = true, CustomInput = true };
        this["multi custom"] = this["multicustom"];
        this["multi with custom"] = this["multicustom"];
        this["multi with custom choice"] = this["multicustom"];
        this["multi avec choix libre"] = this["multicustom"];
        this["multilibre"] = this["multicustom"];
        this["multi personalizado"] = this["multicustom"];
        this["multipersonalizado"] = this["multicustom"];

        // Option button factory. Two of its aliases below are written with a trailing space, which
        // the setter's Trim removes, so they are stored as "botóndeopción" and "botãodeopção".
        this["optionbutton"] = () => new OptionButton();
        this["boutonoption"] = this["optionbutton"];
        // The trailing space inside the literal is stripped on storage, so a lookup of
        // "botóndeopción", padded or not, finds this entry.
        this["botóndeopción "] = this["optionbutton"];
        this["botondeopcion"] = this["optionbutton"];
        this["botãodeopção "] = this["optionbutton"];
        this["botaodeopcao"] = this["optionbutton"];

        // English units of Measurement and Time
        this["num"] = () => new Numeric { ShowNA = true };
        // Aliases of the plain numeric field registered under "num" with ShowNA set. Every unit
        // below is a Numeric factory distinguished only by its Format string and, for some, its
        // translated captions.
        this["numérique"] = this["num"];
        this["numerique"] = this["num"];
        this["numeric"] = this["num"];
        // Repeats the previous line; assigning the same key again replaces the entry with the same
        // delegate, so the dictionary still holds one "numeric" entry.
        this["numeric"] = this["num"];
        this["numerico"] = this["num"];
        this["numérico"] = this["num"];

        // Format is a composite format string in which {0} stands for the value, so a reading of
        // 12.5 would appear as "12.5 NTU" if the element formats it with this string. Every unit
        // factory below follows this pattern with its own suffix or prefix.
        this["ntu"] = () => new Numeric { Format = "{0} NTU", ShowNA = true };
        this["turbidité"] = this["ntu"];
        this["turbidite"] = this["ntu"];
        this["turbidity"] = this["ntu"];
        this["turbidez"] = this["ntu"];
        this["gauss"] = () => new Numeric { Format = "{0} gauss", ShowNA = true };
        // Mixed-case keys are lowercased on storage, so "g/hL" is stored and found as "g/hl", and
        // "mL/hL" as "ml/hl"; the Format strings are not touched and keep their capitals.
        this["g/hL"] = () => new Numeric { Format = "{0} g/hL", ShowNA = true };
        this["mL/hL"] = () => new Numeric { Format = "{0} mL/hL", ShowNA = true };
        this["dm"] = () => new Numeric { Format = "{0} dm", ShowNA = true };
        // The escaped quote gives a literal double-quote character, so this format puts a space
        // and an inch mark after the value; the aliases below are French, Spanish and Portuguese
        // names for it.
        this["inchsymbol"] = () => new Numeric { Format = "{0} \"", ShowNA = true };
        this["poucesymbole"] = this["inchsymbol"];
        this["pulgadasímbolo"] = this["inchsymbol"];
        this["pulgadasimbolo"] = this["inchsymbol"];
        this["polegadasímbolo"] = this["inchsymbol"];
        this["polegadasimbolo"] = this["inchsymbol"];
        // A single quote needs no escaping inside a C# string literal, so this format puts a space
        // and an apostrophe, used as a feet mark, after the value.
        this["feetsymbol"] = () => new Numeric { Format = "{0} '", ShowNA = true };
        this["piedsymbole"] = this["feetsymbol"];
        this["piesímbolo"] = this["feetsymbol"];
        this["piesimbolo"] = this["feetsymbol"];
        this["pésímbolo"] = this["feetsymbol"];
        this["pésimbolo"] = this["feetsymbol"];
        this["pesimbolo"] = this["feetsymbol"];
        this["hertz"] = () => new Numeric { Format = "{0} Hz", ShowNA = true };
        this["hz"] = this["hertz"];
        this["hercio"] = this["hertz"];
        this["tonnes"] = () => new Numeric { Format = "{0} t", ShowNA = true };
        this["tons"] = this["tonnes"];
        this["toneladas"] = this["tonnes"];
        // This Format carries a second placeholder {1}, and the entry supplies TranslatedCaptions
        // keyed by the language codes "en", "fr", "es" and "pt". Units whose word differs by
        // language use this shape, while units written the same everywhere use a fixed suffix in
        // Format.
        this["bags"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "bags" }, { "fr", "sacs" }, { "es", "bolsas" }, { "pt", "bolsas" } }, ShowNA = true };
        this["sacs"] = this["bags"];
        this["bolsas"] = this["bags"];
        this["pallets"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "pallets" }, { "fr", "palettes" }, { "es", "palets" }, { "pt", "paletes" } }, ShowNA = true };
        this["palettes"] = this["pallets"];
        this["palets"] = this["pallets"];
        this["paletes"] = this["pallets"];
        this["centipoise"] = () => new Numeric { Format = "{0} cps", ShowNA = true };
        this["cps"] = this["centipoise"];
        this["ppb"] = () => new Numeric { Format = "{0} ppb", ShowNA = true };
        // The captions keep mixed case ("Hp", "Ch", "Cv") because only keys are normalized, never
        // values; "ch" and "cv" below are aliases of this one factory.
        this["hp"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "Hp" }, { "fr", "Ch" }, { "es", "Cv" }, { "pt", "Cv" } }, ShowNA = true };
        this["horsepower"] = this["hp"];
        this["ch"] = this["hp"];
        this["chevalvapeur"] = this["hp"];
        this["cheval-vapeur"] = this["hp"];
        this["cheval vapeur"] = this["hp"];
        this["chevauxvapeur"] = this["hp"];
        this["chevaux-vapeur"] = this["hp"];
        this["chevaux vapeur"] = this["hp"];
        this["cv"] = this["hp"];
        this["caballodevapor"] = this["hp"];
        this["caballo de vapor"] = this["hp"];
        this["caballovapor"] = this["hp"];
        this["caballo vapor"] = this["hp"];
        this["potência"] = this["hp"];
        this["cavalos de potência"] = this["hp"];
        this["cavalo-vapor"] = this["hp"];
        // Degree symbol alone, with no letter after it; the Celsius, Fahrenheit and Brix factories
        // below add their own letter after the symbol.
        this["degree"] = () => new Numeric { Format = "{0} °", ShowNA = true };
        this["degré"] = this["degree"];
        this["grados"] = this["degree"];
        this["grau"] = this["degree"];
        // "celcius" is the base key and "celsius" the alias, so either spelling gives the same
        // factory; "celc" and "temp" are bound to it too.
        this["celcius"] = () => new Numeric { Format = "{0} °C", ShowNA = true };
        this["celsius"] = this["celcius"];
        this["celc"] = this["celcius"];
        this["temp"] = this["celcius"];
        // The "min" variant puts ">" before the value and the "max" variant puts "<", so a minimum
        // of 4 reads "> 4 °C" and a maximum of 4 reads "< 4 °C".
        this["celciusmin"] = () => new Numeric { Format = "> {0} °C", ShowNA = true };
        this["celsiusmin"] = this["celciusmin"];
        this["tempmin"] = this["celciusmin"];
        this["celciusmax"] = () => new Numeric { Format = "< {0} °C", ShowNA = true };
        this["celsiusmax"] = this["celciusmax"];
        this["tempmax"] = this["celciusmax"];
        // The slash is part of the key and is matched literally. The captions differ by language,
        // "°C/hr" for English, Spanish and Portuguese and "°C/h" for French, so this unit uses {1}
        // instead of a fixed suffix.
        this["celsius/hour"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "°C/hr" }, { "fr", "°C/h" }, { "es", "°C/hr" }, { "pt", "°C/hr" } }, ShowNA = true };
        this["celcius/hour"] = this["celsius/hour"];
        this["celsius/heure"] = this["celsius/hour"];
        this["celcius/heure"] = this["celsius/hour"];
        this["celcius/hora"] = this["celsius/hour"];
        // Fahrenheit and Brix have no aliases; only the exact keywords "fahrenheit" and "brix"
        // reach them.
        this["fahrenheit"] = () => new Numeric { Format = "{0} °F", ShowNA = true };
        this["brix"] = () => new Numeric { Format = "{0} °B", ShowNA = true };
        // Comparative symbols are not translated so as to convey unambiguous meaning that serves well cross-lingually.
        this["pluspetitque"] = () => new Numeric { Format = "< {0}", ShowNA = true };
        // Comparison factories place their symbol before {0}, so a value of 5 gives "< 5" here.
        // Short forms such as "lt", "ppq" and "mq" share this factory.
        this["plus petit que"] = this["pluspetitque"];
        this["ppq"] = this["pluspetitque"];
        this["lesserthan"] = this["pluspetitque"];
        this["lesser than"] = this["pluspetitque"];
        this["lt"] = this["pluspetitque"];
        this["menorque"] = this["pluspetitque"];
        this["menor que"] = this["pluspetitque"];
        this["mq"] = this["pluspetitque"];
        // Greater-than counterpart of the factory above: the same value 5 would read "> 5".
        this["plusgrandque"] = () => new Numeric { Format = "> {0}", ShowNA = true };
        this["plus grand que"] = this["plusgrandque"];
        this["pgq"] = this["plusgrandque"];
        this["greaterthan"] = this["plusgrandque"];
        this["greater than"] = this["plusgrandque"];
        this["gt"] = this["plusgrandque"];
        this["masgrandeque"] = this["plusgrandque"];
        this["mas grande que"] = this["plusgrandque"];
        this["mgq"] = this["plusgrandque"];
        this["maior que"] = this["plusgrandque"];
        // Uses the single Unicode character ≤ rather than "<="; "lte" and the other aliases share
        // the factory.
        this["pluspetitouegalque"] = () => new Numeric { Format = "≤ {0}", ShowNA = true };
        this["plus petit ou egal que"] = this["pluspetitouegalque"];
        this["ppeq"] = this["pluspetitouegalque"];
        this["lesserthanorequal"] = this["pluspetitouegalque"];
        this["lesser than or equal"] = this["pluspetitouegalque"];
        this["lte"] = this["pluspetitouegalque"];
        this["menorqueoigual"] = this["pluspetitouegalque"];
        this["menor que o igual"] = this["pluspetitouegalque"];
        this["mqoi"] = this["pluspetitouegalque"];
        this["menor ou igual a"] = this["pluspetitouegalque"];
        // Uses ≥; its aliases mirror those of the less-than-or-equal factory above.
        this["plusgrandouegalque"] = () => new Numeric { Format = "≥ {0}", ShowNA = true };
        this["plus grand ou egal que"] = this["plusgrandouegalque"];
        this["pgeq"] = this["plusgrandouegalque"];
        this["greaterthanorequal"] = this["plusgrandouegalque"];
        this["greater than or equal"] = this["plusgrandouegalque"];
        this["gte"] = this["plusgrandouegalque"];
        this["masgrandequeoigual"] = this["plusgrandouegalque"];
        this["mas grande que o igual"] = this["plusgrandouegalque"];
        this["mgqoi"] = this["plusgrandouegalque"];
        this["maior ou igual a"] = this["plusgrandouegalque"];

        //other units
        this["salinometre"] = () => new Numeric { Format = "{0} °S", ShowNA = true };
        // Salinity keys include accented and unaccented spellings in all four languages, and all
        // of them reach the "°S" format registered under "salinometre".
        this["salinometer"] = this["salinometre"];
        this["salinity"] = this["salinometre"];
        this["salinité"] = this["salinometre"];
        this["salinite"] = this["salinometre"];
        this["salinomètre"] = this["salinometre"];
        this["salinómetro"] = this["salinometre"];
        this["salinômetro"] = this["salinometre"];
        // Kilopascal with a Portuguese alias; the other pressure units below, Torr, mmHg, psi, bar
        // and millibar, each have their own factory.
        this["kilopascal"] = () => new Numeric { Format = "{0} kPa", ShowNA = true };
        this["quilopascal"] = this["kilopascal"];
        // "W" is stored under "w", "kW" under "kw" and "Torr" under "torr"; lookups ignore case,
        // so "W", "w" and " W " all return this factory.
        this["W"] = () => new Numeric { Format = "{0} W", ShowNA = true };
        this["kW"] = () => new Numeric { Format = "{0} kW", ShowNA = true };
        this["Torr"] = () => new Numeric { Format = "{0} Torr", ShowNA = true };
        this["mmHg"] = () => new Numeric { Format = "{0} mmHg", ShowNA = true };
        this["lux"] = () => new Numeric { Format = "{0} lux", ShowNA = true };
        // Stored under "a"; the alias lines below read this["A"], which the getter lowercases to
        // "a", so they find it.
        this["A"] = () => new Numeric { Format = "{0} A", ShowNA = true };
        this["ampère"] = this["A"];
        this["ampere"] = this["A"];
        this["amperio"] = this["A"];
        // "mV" is stored as "mv" and "V" below as "v", so the two do not collide; the millivolt
        // aliases share the "mV" factory.
        this["mV"] = () => new Numeric { Format = "{0} mV", ShowNA = true };
        this["millivolt"] = this["mV"];
        this["millivolts"] = this["mV"];
        this["milivolt"] = this["mV"];
        this["milivolts"] = this["mV"];
        this["V"] = () => new Numeric { Format = "{0} V", ShowNA = true };
        this["volt"] = this["V"];
        this["volts"] = this["V"];
        // Single-letter keys such as "g" and "m" are complete keys; only an exact match after
        // trimming and lowercasing reaches them, so "g" is never matched by a longer keyword that
        // merely starts with it.
        this["g"] = () => new Numeric { Format = "{0} g", ShowNA = true };
        this["kg"] = () => new Numeric { Format = "{0} kg", ShowNA = true };
        this["mg"] = () => new Numeric { Format = "{0} mg", ShowNA = true };
        this["milligram"] = this["mg"];
        this["milligrams"] = this["mg"];
        this["milligramme"] = this["mg"];
        this["milligrammes"] = this["mg"];
        this["miligramas"] = this["mg"];
        // Pound keys include the French "livre", Spanish/Portuguese "libras" and plural forms; all
        // of them reach the one "lb" factory.
        this["lb"] = () => new Numeric { Format = "{0} lb", ShowNA = true };
        this["pound"] = this["lb"];
        this["livre"] = this["lb"];
        this["lbs"] = this["lb"];
        this["pounds"] = this["lb"];
        this["livres"] = this["lb"];
        this["libras"] = this["lb"];
        // "ounces" uses translated captions, while "oz" on the following lines uses a fixed
        // suffix; they are separate factories with separate keys.
        this["ounces"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "ounces" }, { "fr", "onces" }, { "es", "onzas" }, { "pt", "onças" } }, ShowNA = true };
        this["onces"] = this["ounces"];
        this["onzas"] = this["ounces"];
        this["onças"] = this["ounces"];
        this["oz"] = () => new Numeric { Format = "{0} oz", ShowNA = true };
        // The micro sign in the format is kept exactly as written; the aliases below cover British
        // and American spellings and Spanish/Portuguese forms.
        this["microlitre"] = () => new Numeric { Format = "{0} μL", ShowNA = true };
        this["microlitres"] = this["microlitre"];
        this["microliter"] = this["microlitre"];
        this["microliters"] = this["microlitre"];
        this["microlitro"] = this["microlitre"];
        this["microlitros"] = this["microlitre"];
        // "ml" and "l" are separate keys, but the line after "l" normalizes to the same key as
        // "l", as noted there.
        this["ml"] = () => new Numeric { Format = "{0} ml", ShowNA = true };
        this["l"] = () => new Numeric { Format = "{0} l", ShowNA = true };
        // "L" lowercases to "l", the key assigned on the previous line, so this assignment
        // replaces that entry: once registration finishes, both "l" and "L" build a field
        // formatted "{0} L", and the "{0} l" factory can no longer be reached.
        this["L"] = () => new Numeric { Format = "{0} L", ShowNA = true };
        // "hL" is stored as "hl", so the next line reads and writes that same key and leaves the
        // entry unchanged.
        this["hL"] = () => new Numeric { Format = "{0} hL", ShowNA = true };
        this["hl"] = this["hL"];
        this["hectolitre"] = this["hL"];
        this["hectolitres"] = this["hL"];
        this["l/h"] = () => new Numeric { Format = "{0} l/h", ShowNA = true };
        // Like "l" and "L", the keys "l/h" and "L/h" both normalize to "l/h"; this later
        // assignment replaces the earlier one, so either spelling builds a field formatted "{0}
        // L/h".
        this["L/h"] = () => new Numeric { Format = "{0} L/h", ShowNA = true };
        this["km/h"] = () => new Numeric { Format = "{0} km/h", ShowNA = true };
        this["bpm"] = () => new Numeric { Format = "{0} bpm", ShowNA = true };
        this["RPM"] = () => new Numeric { Format = "{0} RPM", ShowNA = true };
        this["vol"] = () => new Numeric { Format = "{0} vol", ShowNA = true };
        this["volume"] = this["vol"];
        this["volumen"] = this["vol"];
        this["gal"] = () => new Numeric { Format = "{0} gal", ShowNA = true };
        this["gallons"] = this["gal"];
        this["galón"] = this["gal"];
        this["galones"] = this["gal"];
        this["galão"] = this["gal"];
        this["galões"] = this["gal"];
        // The percent sign is an ordinary character both in the key and in the format; composite
        // formatting treats only braces specially.
        this["%"] = () => new Numeric { Format = "{0} %", ShowNA = true };
        this["ppm"] = () => new Numeric { Format = "{0} ppm", ShowNA = true };
        this["psi"] = () => new Numeric { Format = "{0} psi", ShowNA = true };
        this["bar"] = () => new Numeric { Format = "{0} bar", ShowNA = true };
        // "millibar" and "milibar" are two distinct factories with the same format rather than a
        // factory and an alias; either spelling gives an identical element.
        this["millibar"] = () => new Numeric { Format = "{0} mbar", ShowNA = true };
        this["milibar"] = () => new Numeric { Format = "{0} mbar", ShowNA = true };
        // The key "us/cm" is already lowercase, while the format shows "uS/cm"; only the key is
        // ever normalized.
        this["us/cm"] = () => new Numeric { Format = "{0} uS/cm", ShowNA = true };
        this["g/100g"] = () => new Numeric { Format = "{0} g/100g", ShowNA = true };
        // Colony-count units use translated captions so that English shows "CFU" and the other
        // three languages "UFC"; each "ufc/…" alias points at the "cfu/…" factory with the same
        // denominator.
        this["cfu/ml"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "CFU/ml" }, { "fr", "UFC/ml" }, { "es", "UFC/ml" }, { "pt", "UFC/ml" } }, ShowNA = true };
        this["ufc/ml"] = this["cfu/ml"];
        this["cfu/100ml"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "CFU/100ml" }, { "fr", "UFC/100ml" }, { "es", "UFC/100ml" }, { "pt", "UFC/100ml" } }, ShowNA = true };
        this["ufc/100ml"] = this["cfu/100ml"];
        this["cfu/10ml"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "CFU/10ml" }, { "fr", "UFC/10ml" }, { "es", "UFC/10ml" }, { "pt", "UFC/10ml" } }, ShowNA = true };
        this["ufc/10ml"] = this["cfu/10ml"];
        this["cfu/cm²"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "CFU/cm²" }, { "fr", "UFC/cm²" }, { "es", "UFC/cm²" }, { "pt", "UFC/cm²" } }, ShowNA = true };
        this["ufc/cm²"] = this["cfu/cm²"];
        this["cfu/100cm²"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "CFU/100cm²" }, { "fr", "UFC/100cm²" }, { "es", "UFC/100cm²" }, { "pt", "UFC/100cm²" } }, ShowNA = true };
        this["ufc/100cm²"] = this["cfu/100cm²"];
        this["cfu/10cm²"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "CFU/10cm²" }, { "fr", "UFC/10cm²" }, { "es", "UFC/10cm²" }, { "pt", "UFC/10cm²" } }, ShowNA = true };
        this["ufc/10cm²"] = this["cfu/10cm²"];
        this["cfu/g"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "CFU/g" }, { "fr", "UFC/g" }, { "es", "UFC/g" }, { "pt", "UFC/g" } }, ShowNA = true };
        this["ufc/g"] = this["cfu/g"];
        // "cfu/L" is stored as "cfu/l" and its alias "ufc/L" as "ufc/l"; the captions still show
        // the capital L.
        this["cfu/L"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "CFU/L" }, { "fr", "UFC/L" }, { "es", "UFC/L" }, { "pt", "UFC/L" } }, ShowNA = true };
        this["ufc/L"] = this["cfu/L"];
        this["ft/m"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "ft/m" }, { "fr", "pi/m" }, { "es", "pi/m" }, { "pt", "pi/m" } }, ShowNA = true };
        this["pi/m"] = this["ft/m"];
        // Density aliases include spaced French and English phrases; all of them share the "g/ml"
        // factory.
        this["g/ml"] = () => new Numeric { Format = "{0} g/ml", ShowNA = true };
        this["gramme par millilitre"] = this["g/ml"];
        this["gramme par ml"] = this["g/ml"];
        this["gram per milliliter"] = this["g/ml"];
        this["gram per ml"] = this["g/ml"];
        this["g/cm³"] = () => new Numeric { Format = "{0} g/cm³", ShowNA = true };
        // "mg/L" and "mg/l" normalize to the same key; the alias line reads and rewrites that one
        // entry with its own delegate, so both spellings produce "{0} mg/L".
        this["mg/L"] = () => new Numeric { Format = "{0} mg/L", ShowNA = true };
        this["mg/l"] = this["mg/L"];
        this["ml/l"] = () => new Numeric { Format = "{0} ml/l", ShowNA = true };
        this["ml par litre"] = this["ml/l"];
        this["cl/l"] = () => new Numeric { Format = "{0} cl/l", ShowNA = true };
        this["cl par litre"] = this["cl/l"];
        this["dl/l"] = () => new Numeric { Format = "{0} dl/l", ShowNA = true };
        this["dl par litre"] = this["dl/l"];
        this["lb/cm²"] = () => new Numeric { Format = "{0} lb/cm²", ShowNA = true };
        this["kg/m²"] = () => new Numeric { Format = "{0} kg/m²", ShowNA = true };
        // Remaining single-format units such as ICUMSA, decibel and relative light unit follow;
        // the RLU aliases include spaced and unspaced Spanish and Portuguese forms.
        this["icumsa"] = () => new Numeric { Format = "{0} icumsa", ShowNA = true };
        this["decibel"] = () => new Numeric { Format = "{0} dB", ShowNA = true };
        this["relative light unit"] = () => new Numeric { Format = "{0} RLU", ShowNA = true };
        this["relativelightunit"] = this["relative light unit"];
        this["rlu"] = this["relative light unit"];
        this["unidad de luz relativa"] = this["relative light unit"];
        this["unidaddeluzrelativa"] = this["relative light unit"];
        this["unidade de luz relativa"] = this["relative light unit"];
        this["unidadedeluzrelativa"] = this["relative light unit"];
        // Length, area and volume units each get their own factory, with the superscript ² or ³
        // kept in both key and format; their aliases come after the whole block, so "μm" and "nm"
        // already exist when they are read below.
        this["nm"] = () => new Numeric { Format = "{0} nm", ShowNA = true };
        this["μm"] = () => new Numeric { Format = "{0} μm", ShowNA = true };
        this["mm"] = () => new Numeric { Format = "{0} mm", ShowNA = true };
        this["cm"] = () => new Numeric { Format = "{0} cm", ShowNA = true };
        this["m"] = () => new Numeric { Format = "{0} m", ShowNA = true };
        this["km"] = () => new Numeric { Format = "{0} km", ShowNA = true };
        this["mm²"] = () => new Numeric { Format = "{0} mm²", ShowNA = true };
        this["cm²"] = () => new Numeric { Format = "{0} cm²", ShowNA = true };
        this["m²"] = () => new Numeric { Format = "{0} m²", ShowNA = true };
        this["km²"] = () => new Numeric { Format = "{0} km²", ShowNA = true };
        this["mm³"] = () => new Numeric { Format = "{0} mm³", ShowNA = true };
        this["cm³"] = () => new Numeric { Format = "{0} cm³", ShowNA = true };
        this["m³"] = () => new Numeric { Format = "{0} m³", ShowNA = true };
        this["km³"] = () => new Numeric { Format = "{0} km³", ShowNA = true };
        // These aliases run after the metric block above, which is what lets this["μm"] return a
        // factory instead of null.
        this["micromètre"] = this["μm"];
        this["micrometre"] = this["μm"];
        this["micrómetro"] = this["μm"];
        this["micrometro"] = this["μm"];
        this["micrômetro"] = this["μm"];
        this["nanometer"] = this["nm"];
        // Chains through "nanometer", itself an alias of "nm" set on the line above; all these
        // keys end up holding the same "nm" delegate.
        this["nanomètre"] = this["nanometer"];
        this["nanometre"] = this["nanometer"];
        this["nanómetro"] = this["nanometer"];
        this["nanometro"] = this["nanometer"];
        this["nanômetro"] = this["nanometer"];
        this["mi"] = () => new Numeric { Format = "{0} mi", ShowNA = true };
        this["miles"] = this["mi"];
        this["milles"] = this["mi"];
        this["milas"] = this["mi"];
        this["milhas"] = this["mi"];
        // The superscript characters follow {0} directly with no space, so a value of 10 would
        // read "10⁻¹"; the Spanish and Portuguese aliases map digit for digit.
        this["dilution-1"] = () => new Numeric { Format = "{0}⁻¹", ShowNA = true };
        this["dilution-2"] = () => new Numeric { Format = "{0}⁻²", ShowNA = true };
        this["dilution-3"] = () => new Numeric { Format = "{0}⁻³", ShowNA = true };
        this["dilución-1"] = this["dilution-1"];
        this["dilución-2"] = this["dilution-2"];
        this["dilución-3"] = this["dilution-3"];
        this["diluição-1"] = this["dilution-1"];
        this["diluição-2"] = this["dilution-2"];
        this["diluição-3"] = this["dilution-3"];
        // "pH" is stored as "ph", while the format keeps "pH".
        this["pH"] = () => new Numeric { Format = "{0} pH", ShowNA = true };
        // "$" and "0$" give the same suffix format, while "$0" puts the sign before the value with
        // no space, so 5 would read "5 $" for the first two and "$5" for the third.
        this["$"] = () => new Numeric { Format = "{0} $", ShowNA = true };
        this["0$"] = () => new Numeric { Format = "{0} $", ShowNA = true };
        this["$0"] = () => new Numeric { Format = "${0}", ShowNA = true };
        // Stored as "$cad" and "$usd"; lookups of "$CAD" or "$cad" both find them.
        this["$CAD"] = () => new Numeric { Format = "{0} $CAD", ShowNA = true };
        this["$USD"] = () => new Numeric { Format = "{0} $USD", ShowNA = true };
        this["pesos"] = () => new Numeric { Format = "{0} pesos", ShowNA = true };
        // "reais", "R$" (stored as "r$") and "brl" are three separate factories with the same
        // format, not aliases of one another.
        this["reais"] = () => new Numeric { Format = "{0} R$", ShowNA = true };
        this["R$"] = () => new Numeric { Format = "{0} R$", ShowNA = true };
        this["brl"] = () => new Numeric { Format = "{0} R$", ShowNA = true };
        this["colombianpesos"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "colombian pesos" }, { "fr", "pesos colombien" }, { "es", "pesos colombianos" }, { "pt", "pesos colombianos" } }, ShowNA = true };
        this["pesoscolombien"] = this["colombianpesos"];
        this["pesoscolombianos"] = this["colombianpesos"];
        this["cop"] = this["colombianpesos"];
        // "°D" is stored as "°d", and the "dornic" alias on the next line reads it back through
        // the same normalization.
        this["°D"] = () => new Numeric { Format = "{0} °D", ShowNA = true };
        this["dornic"] = this["°D"];
        // "mS" and "ms" both lowercase to "ms", so the next line replaces this entry: either
        // spelling then builds a "{0} ms" field, and the "{0} mS" format cannot be reached.
        this["mS"] = () => new Numeric { Format = "{0} mS", ShowNA = true };
        this["ms"] = () => new Numeric { Format = "{0} ms", ShowNA = true };
        // "sec" and "seg" are fixed-suffix factories; "seconds" below is the translated-caption
        // variant with its own aliases.
        this["sec"] = () => new Numeric { Format = "{0} sec", ShowNA = true };
        this["seg"] = () => new Numeric { Format = "{0} seg", ShowNA = true };
        this["seconds"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "seconds" }, { "fr", "secondes" }, { "es", "segundos" }, { "pt", "segundos" } }, ShowNA = true };
        this["secondes"] = this["seconds"];
        this["segundos"] = this["seconds"];
        // "min" uses a fixed suffix while "minutes" uses captions; the French caption is the same
        // word as the English one.
        this["min"] = () => new Numeric { Format = "{0} min", ShowNA = true };
        this["minutes"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "minutes" }, { "fr", "minutes" }, { "es", "minutos" }, { "pt", "minutos" } }, ShowNA = true };
        this["minutos"] = this["minutes"];
        // "h" is a fixed-suffix numeric field, separate from "hours" and from the time editor
        // registered under "hora".
        this["h"] = () => new Numeric { Format = "{0} h", ShowNA = true };
        this["hours"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "hours" }, { "fr", "heures" }, { "es", "horas" }, { "pt", "horas" } }, ShowNA = true };
        this["heures"] = this["hours"];
        this["horas"] = this["hours"];
        this["days"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "days" }, { "fr", "jours" }, { "es", "dias" }, { "pt", "dias" } }, ShowNA = true };
        this["jours"] = this["days"];
        this["dias"] = this["days"];
        this["weeks"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "weeks" }, { "fr", "semaines" }, { "es", "semanas" }, { "pt", "semanas" } }, ShowNA = true };
        this["semaines"] = this["weeks"];
        this["semanas"] = this["weeks"];
        this["months"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "months" }, { "fr", "mois" }, { "es", "meses" }, { "pt", "meses" } }, ShowNA = true };
        this["mois"] = this["months"];
        this["meses"] = this["months"];
        // Both the accented "années" and unaccented "annees" are registered, and likewise "años"
        // and "anos", since each accent yields a different key.
        this["years"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "years" }, { "fr", "années" }, { "es", "años" }, { "pt", "anos" } }, ShowNA = true };
        this["années"] = this["years"];
        this["annees"] = this["years"];
        this["años"] = this["years"];
        this["anos"] = this["years"];
        // "in" carries per-language abbreviations, and "po", "pulg" and "poleg" are its aliases;
        // "inches" is a separate factory with full words.
        this["in"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "in" }, { "fr", "po" }, { "es", "pulg" }, { "pt", "poleg" } }, ShowNA = true };
        this["po"] = this["in"];
        this["pulg"] = this["in"];
        this["poleg"] = this["in"];
        this["inches"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "inches" }, { "fr", "pouces" }, { "es", "pulgadas" }, { "pt", "polegadas" } }, ShowNA = true };
        this["pouces"] = this["inches"];
        this["pulgadas"] = this["inches"];
        this["polegadas"] = this["inches"];
        // "ft" and "feet" are separate factories; their Spanish and Portuguese captions are
        // identical, and only the English and French captions differ.
        this["ft"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "ft" }, { "fr", "pi" }, { "es", "pies" }, { "pt", "pés" } }, ShowNA = true };
        this["pi"] = this["ft"];
        this["pies"] = this["ft"];
        this["pés"] = this["ft"];
        this["feet"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "feet" }, { "fr", "pieds" }, { "es", "pies" }, { "pt", "pés" } }, ShowNA = true };
        this["pieds"] = this["feet"];
        // "cases" translates its caption, while "cs" and "totes" below use fixed suffixes; "cases"
        // is unrelated to the "case" check-box alias.
        this["cases"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "cases" }, { "fr", "caisses" }, { "es", "cajas" }, { "pt", "caixas" } }, ShowNA = true };
        this["caisses"] = this["cases"];
        this["cajas"] = this["cases"];
        this["caixas"] = this["cases"];
        this["cs"] = () => new Numeric { Format = "{0} cs", ShowNA = true };
        this["totes"] = () => new Numeric { Format = "{0} totes", ShowNA = true };
        // "units" translates its caption and "un" uses a fixed suffix; they are separate keys.
        this["units"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "units" }, { "fr", "unités" }, { "es", "unidades" }, { "pt", "unidades" } }, ShowNA = true };
        this["unités"] = this["units"];
        this["unidades"] = this["units"];
        this["un"] = () => new Numeric { Format = "{0} un", ShowNA = true };
        // Keys and captions keep the superscript ², which ToLowerInvariant leaves unchanged.
        this["in²"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "in²" }, { "fr", "po²" }, { "es", "pulg²" }, { "pt", "poleg²" } }, ShowNA = true };
        this["po²"] = this["in²"];
        this["pulg²"] = this["in²"];
        this["poleg²"] = this["in²"];
        this["inches²"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "inches²" }, { "fr", "pouces²" }, { "es", "pulgadas²" }, { "pt", "polegadas²" } }, ShowNA = true };
        this["pouces²"] = this["inches²"];
        this["pulgadas²"] = this["inches²"];
        this["polegadas²"] = this["inches²"];
        this["ft²"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "ft²" }, { "fr", "pi²" }, { "es", "pies²" }, { "pt", "pés²" } }, ShowNA = true };
        this["pi²"] = this["ft²"];
        this["pies²"] = this["ft²"];
        this["pés²"] = this["ft²"];
        this["feet²"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "feet²" }, { "fr", "pieds²" }, { "es", "pies²" }, { "pt", "pés²" } }, ShowNA = true };
        this["pieds²"] = this["feet²"];
        // "Hg" is stored as "hg" and "inHg" as "inhg"; the "poHg", "pulgHg" and "polegHg" aliases
        // are stored lowercase too.
        this["Hg"] = () => new Numeric { Format = "{0} Hg", ShowNA = true };
        this["inHg"] = () => new Numeric { Format = "{0} {1}", TranslatedCaptions = new Dictionary<string, string> { { "en", "inHg" }, { "fr", "poHg" }, { "es", "pulgHg" }, { "pt", "polegHg" } }, ShowNA = true };
        this["poHg"] = this["inHg"];
        this["pulgHg"] = this["inHg"];
        this["polegHg"] = this["inHg"];
        // "/16''" (two apostrophes) and "/16\"" (a double quote) are distinct keys that produce
        // the same format ending in a double quote; "/16" with no mark is a third factory without
        // it.
        this["/16''"] = () => new Numeric { Format = "{0} /16\"", ShowNA = true };
        this["/16\""] = () => new Numeric { Format = "{0} /16\"", ShowNA = true };
        this["/16"] = () => new Numeric { Format = "{0} /16", ShowNA = true };
        this["/20"] = () => new Numeric { Format = "{0} /20", ShowNA = true };
        this["/32''"] = () => new Numeric { Format = "{0} /32\"", ShowNA = true };
        this["/32\""] = () => new Numeric { Format = "{0} /32\"", ShowNA = true };
        this["/32"] = () => new Numeric { Format = "{0} /32", ShowNA = true };
        this["/100"] = () => new Numeric { Format = "{0} /100", ShowNA = true };
        this["/200"] = () => new Numeric { Format = "{0} /200", ShowNA = true };

        // Format strings for numbers, as per google sheets
        this["num(0)"] = () => new Numeric { Format = "{0:N0}", ShowNA = true };
        // These patterns use the .NET standard N format, where the digit after N is the number of
        // decimals and group separators are added; under an English culture 1234.56 gives
        // "1,234.6" with N1, and "1,235" with the N0 entry on the line before.
        this["num(0.0)"] = () => new Numeric { Format = "{0:N1}", ShowNA = true };
        this["num(0.00)"] = () => new Numeric { Format = "{0:N2}", ShowNA = true };
        this["num(0.000)"] = () => new Numeric { Format = "{0:N3}", ShowNA = true };
        // Four decimals is the largest precision registered, so a keyword such as "num(0.00000)"
        // has no entry and returns null.
        this["num(0.0000)"] = () => new Numeric { Format = "{0:N4}", ShowNA = true };

        // The two statements on this line register "celciusfahrenheit" and its alias
        // "celsiusfahrenheit". Choices uses a collection initializer without new, so each
        // invocation calls Add on the collection the fresh State already holds; each pair is a
        // stored key followed by its display text.
        this["celciusfahrenheit"] = () => new State { Choices = { { "°C", "°C" }, { "°F", "°F" } } }; this["celsiusfahrenheit"] = this["celciusfahrenheit"];

        // ChoicesTranslations is keyed by the same strings as Choices, and each inner dictionary
        // maps a language code to the text shown for that choice. The French, Spanish and
        // Portuguese aliases below are spelled from those translated labels.
        this["suna"] = () => new State
        {
            Choices = { { "S", "S" }, { "U", "U" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "S", new Dictionary<string, string> { { "en", "S" }, { "fr", "S" }, { "es", "S" }, { "pt", "S" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "NS" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        // Aliases spelled from translated labels ("sina" from French and Spanish, "snsna" from
        // Portuguese) share this factory, so the stored choice keys stay "S", "U" and "NA"
        // whatever keyword was used.
        this["sina"] = this["suna"];
        this["snsna"] = this["suna"];
        // Same as "suna" without the "NA" choice; "si" and "sns" are its aliases.
        this["su"] = () => new State
        {
            Choices = { { "S", "S" }, { "U", "U" } },
            ChoicesTranslations = {
                { "S", new Dictionary<string, string> { { "en", "S" }, { "fr", "S" }, { "es", "S" }, { "pt", "S" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "NS" } } }
            }
        };
        this["si"] = this["su"];
        this["sns"] = this["su"];
        // This factory sets only Choices, with no ChoicesTranslations, so its three letters carry
        // no per-language labels.
        this["sui"] = () => new State { Choices = { { "S", "S" }, { "U", "U" }, { "I", "I" } } };
        // Adds "AO" to the "suna" set; its translated labels "DN", "CO" and "JO" are what the
        // aliases below are spelled from.
        this["sunaao"] = () => new State
        {
            Choices = { { "S", "S" }, { "U", "U" }, { "NA", "NA" }, { "AO", "AO" } },
            ChoicesTranslations = {
                { "S", new Dictionary<string, string> { { "en", "S" }, { "fr", "S" }, { "es", "S" }, { "pt", "S" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "NS" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } },
                { "AO", new Dictionary<string, string> { { "en", "AO" }, { "fr", "DN" }, { "es", "CO" }, { "pt", "JO" } } }
            }
        };
        this["sinadn"] = this["sunaao"];
        this["sinaco"] = this["sunaao"];
        this["snsnajo"] = this["sunaao"];
        // The "AO" variant of "su", without NA, with aliases built the same way.
        this["suao"] = () => new State
        {
            Choices = { { "S", "S" }, { "U", "U" }, { "AO", "AO" } },
            ChoicesTranslations = {
                { "S", new Dictionary<string, string> { { "en", "S" }, { "fr", "S" }, { "es", "S" }, { "pt", "S" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "NS" } } },
                { "AO", new Dictionary<string, string> { { "en", "AO" }, { "fr", "DN" }, { "es", "CO" }, { "pt", "JO" } } }
            }
        };
        this["sidn"] = this["suao"];
        this["sico"] = this["suao"];
        this["snsjo"] = this["suao"];
        // "NO" keeps the same label in all four languages, so only the "U" label changes the alias
        // spellings.
        this["suno"] = () => new State
        {
            Choices = { { "S", "S" }, { "U", "U" }, { "NO", "NO" } },
            ChoicesTranslations = {
                { "S", new Dictionary<string, string> { { "en", "S" }, { "fr", "S" }, { "es", "S" }, { "pt", "S" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "NS" } } },
                { "NO", new Dictionary<string, string> { { "en", "NO" }, { "fr", "NO" }, { "es", "NO" }, { "pt", "NO" } } }
            }
        };
        // "sino" without an accent reaches this S/U/NO state, while the accented "síno" further
        // down reaches the yes/no state; the accent alone decides which element is built.
        this["sino"] = this["suno"];
        this["snsno"] = this["suno"];
        // Four-choice variant combining NO and NA.
        this["sunona"] = () => new State
        {
            Choices = { { "S", "S" }, { "U", "U" }, { "NO", "NO" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "S", new Dictionary<string, string> { { "en", "S" }, { "fr", "S" }, { "es", "S" }, { "pt", "S" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "NS" } } },
                { "NO", new Dictionary<string, string> { { "en", "NO" }, { "fr", "NO" }, { "es", "NO" }, { "pt", "NO" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["sinona"] = this["sunona"];
        this["snsnona"] = this["sunona"];
        // "cncno" and "cncnona" set Choices only, so "C", "NC", "NO" and "NA" show the same text
        // in every language.
        this["cncno"] = () => new State { Choices = { { "C", "C" }, { "NC", "NC" }, { "NO", "NO" } } };
        this["cncnona"] = () => new State { Choices = { { "C", "C" }, { "NC", "NC" }, { "NO", "NO" }, { "NA", "NA" } } };
        // "NP" translates to "PP" in French and "SP" in Spanish and Portuguese, which is where the
        // aliases "sinapp" and "sinasp" come from.
        this["sunanp"] = () => new State
        {
            Choices = { { "S", "S" }, { "U", "U" }, { "NA", "NA" }, { "NP", "NP" } },
            ChoicesTranslations = {
                { "S", new Dictionary<string, string> { { "en", "S" }, { "fr", "S" }, { "es", "S" }, { "pt", "S" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "NS" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } },
                { "NP", new Dictionary<string, string> { { "en", "NP" }, { "fr", "PP" }, { "es", "SP" }, { "pt", "SP" } } }
            }
        };
        this["sinapp"] = this["sunanp"];
        this["sinasp"] = this["sunanp"];
        this["snsnasp"] = this["sunanp"];
        // NP variant without NA, aliased the same way.
        this["sunp"] = () => new State
        {
            Choices = { { "S", "S" }, { "U", "U" }, { "NP", "NP" } },
            ChoicesTranslations = {
                { "S", new Dictionary<string, string> { { "en", "S" }, { "fr", "S" }, { "es", "S" }, { "pt", "S" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "NS" } } },
                { "NP", new Dictionary<string, string> { { "en", "NP" }, { "fr", "PP" }, { "es", "SP" }, { "pt", "SP" } } }
            }
        };
        this["sipp"] = this["sunp"];
        this["sisp"] = this["sunp"];
        this["snssp"] = this["sunp"];
        // S, M, U set in which the "M" label is the same in every language.
        this["smu"] = () => new State
        {
            Choices = { { "S", "S" }, { "M", "M" }, { "U", "U" } },
            ChoicesTranslations = {
                { "S", new Dictionary<string, string> { { "en", "S" }, { "fr", "S" }, { "es", "S" }, { "pt", "S" } } },
                { "M", new Dictionary<string, string> { { "en", "M" }, { "fr", "M" }, { "es", "M" }, { "pt", "M" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "NS" } } }
            }
        };
        this["smi"] = this["smu"];
        this["smns"] = this["smu"];
        // The "smu" set plus NA.
        this["smuna"] = () => new State
        {
            Choices = { { "S", "S" }, { "M", "M" }, { "U", "U" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "S", new Dictionary<string, string> { { "en", "S" }, { "fr", "S" }, { "es", "S" }, { "pt", "S" } } },
                { "M", new Dictionary<string, string> { { "en", "M" }, { "fr", "M" }, { "es", "M" }, { "pt", "M" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "NS" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["smina"] = this["smuna"];
        this["smnsna"] = this["smuna"];
        // Here the "U" label shows "I" in Portuguese as well, unlike the S/U factories above,
        // where Portuguese shows "NS".
        this["au"] = () => new State
        {
            Choices = { { "A", "A" }, { "U", "U" } },
            ChoicesTranslations = {
                { "A", new Dictionary<string, string> { { "en", "A" }, { "fr", "A" }, { "es", "A" }, { "pt", "A" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "I" } } }
            }
        };
        this["ai"] = this["au"];
        // The "au" set plus NA.
        this["auna"] = () => new State
        {
            Choices = { { "A", "A" }, { "U", "U" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "A", new Dictionary<string, string> { { "en", "A" }, { "fr", "A" }, { "es", "A" }, { "pt", "A" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "I" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["aina"] = this["auna"];
        // Builds a Validity rather than a State, with the same choices and translations as "auna";
        // the keyword alone decides which element type is returned.
        this["validityauna"] = () => new Validity
        {
            Choices = { { "A", "A" }, { "U", "U" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "A", new Dictionary<string, string> { { "en", "A" }, { "fr", "A" }, { "es", "A" }, { "pt", "A" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "I" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        // Mixed-case keys such as "validezAINA" are stored lowercased. The "validityau" and "…ai"
        // keys below also point at this three-choice factory, so they include NA.
        this["validitéaina"] = this["validityauna"];
        this["validezAINA"] = this["validityauna"];
        this["validez A I NA"] = this["validityauna"];
        this["validaçãoaina"] = this["validityauna"];
        this["validityau"] = this["validityauna"];
        this["validitéai"] = this["validityauna"];
        this["validezai"] = this["validityauna"];
        this["validaçãoai"] = this["validityauna"];

        // "validate" builds a Validity with the S/U/NA set, matching "suna" but as the Validity
        // type.
        this["validate"] = () => new Validity
        {
            Choices = { { "S", "S" }, { "U", "U" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "S", new Dictionary<string, string> { { "en", "S" }, { "fr", "S" }, { "es", "S" }, { "pt", "S" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "NS" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        // Capitalized suffixes in these keys ("SUNA", "SINA", "SNSNA") vanish on storage, so a
        // lookup of "validitysuna" finds the same entry.
        this["validity"] = this["validate"];
        this["validitySUNA"] = this["validate"];
        this["valider"] = this["validate"];
        this["validité"] = this["validate"];
        this["validite"] = this["validate"];
        this["validitéSINA"] = this["validate"];
        this["validiteSINA"] = this["validate"];
        this["validité SINA"] = this["validate"];
        this["validite SINA"] = this["validate"];
        this["validezSINA"] = this["validate"];
        this["validez SINA"] = this["validate"];
        this["validaçãoSNSNA"] = this["validate"];
        // No translations are set, so "C", "NC" and "NA" show the same in every language.
        this["validityCNCNA"] = () => new Validity { Choices = { { "C", "C" }, { "NC", "NC" }, { "NA", "NA" } } };
        this["validity CNCNA"] = this["validityCNCNA"];
        this["validitéCNCNA"] = this["validityCNCNA"];
        this["validiteCNCNA"] = this["validityCNCNA"];
        this["validite CNCNA"] = this["validityCNCNA"];
        this["validezCNCNA"] = this["validityCNCNA"];
        this["validez CNCNA"] = this["validityCNCNA"];
        this["validaçãoCNCNA"] = this["validityCNCNA"];
        // Yes/No/NA as a Validity; "validitynoyes" below has the same labels with No listed first
        // in its initializer.
        this["validityyesno"] = () => new Validity
        {
            Choices = { { "Yes", "Yes" }, { "No", "No" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "Yes", new Dictionary<string, string> { { "en", "Yes" }, { "fr", "Oui" }, { "es", "Sí" }, { "pt", "Sim" } } },
                { "No", new Dictionary<string, string> { { "en", "No" }, { "fr", "Non" }, { "es", "No" }, { "pt", "Não" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["validity yes no"] = this["validityyesno"];
        this["validitéouinon"] = this["validityyesno"];
        this["validiteouinon"] = this["validityyesno"];
        this["validité oui non"] = this["validityyesno"];
        this["validite oui non"] = this["validityyesno"];
        this["validezsíno"] = this["validityyesno"];
        this["validezsino"] = this["validityyesno"];
        this["validez sí no"] = this["validityyesno"];
        this["validez si no"] = this["validityyesno"];
        this["validaçãosimnão"] = this["validityyesno"];
        this["validaçãosimnao"] = this["validityyesno"];
        this["validação sim não"] = this["validityyesno"];
        this["validação sim nao"] = this["validityyesno"];
        this["validitynoyes"] = () => new Validity
        {
            Choices = { { "No", "No" }, { "Yes", "Yes" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "No", new Dictionary<string, string> { { "en", "No" }, { "fr", "Non" }, { "es", "No" }, { "pt", "Não" } } },
                { "Yes", new Dictionary<string, string> { { "en", "Yes" }, { "fr", "Oui" }, { "es", "Sí" }, { "pt", "Sim" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["validity no yes"] = this["validitynoyes"];
        this["validiténonoui"] = this["validitynoyes"];
        this["validitenonoui"] = this["validitynoyes"];
        this["validité non oui"] = this["validitynoyes"];
        this["validite non oui"] = this["validitynoyes"];
        this["valideznosí"] = this["validitynoyes"];
        // Repeats the previous line's key; the second assignment replaces the first with the
        // identical delegate.
        this["valideznosí"] = this["validitynoyes"];
        this["valideznosi"] = this["validitynoyes"];
        this["validez no sí"] = this["validitynoyes"];
        this["validez no si"] = this["validitynoyes"];
        this["validaçãonãosim"] = this["validitynoyes"];
        this["validaçãonaosim"] = this["validitynoyes"];
        this["validação não sim"] = this["validitynoyes"];
        this["validação nao sim"] = this["validitynoyes"];
        // Pass/Fail/NA as a Validity; the Spanish label "No apto" contains a space, which is only
        // display text and never a key.
        this["validitypassfail"] = () => new Validity
        {
            Choices = { { "Pass", "Pass" }, { "Fail", "Fail" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "Pass", new Dictionary<string, string> { { "en", "Pass" }, { "fr", "Réussite" }, { "es", "Apto" }, { "pt", "Aprovado" } } },
                { "Fail", new Dictionary<string, string> { { "en", "Fail" }, { "fr", "Échec" }, { "es", "No apto" }, { "pt", "Reprovado" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["validity pass fail"] = this["validitypassfail"];
        this["validitéréussiteéchec"] = this["validitypassfail"];
        this["validité réussite échec"] = this["validitypassfail"];
        this["validitereussiteechec"] = this["validitypassfail"];
        this["validite reussite echec"] = this["validitypassfail"];
        this["validezaptonoapto"] = this["validitypassfail"];
        this["validez apto noapto"] = this["validitypassfail"];
        this["validez apto no apto"] = this["validitypassfail"];
        this["validaçãoaprovadoreprovado"] = this["validitypassfail"];
        this["validação aprovado reprovado"] = this["validitypassfail"];
        // Accepted/Refused/NA as a Validity; the aliases follow the same spaced and unspaced,
        // accented and plain pattern.
        this["validityacceptedrefused"] = () => new Validity
        {
            Choices = { { "Accepted", "Accepted" }, { "Refused", "Refused" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "Accepted", new Dictionary<string, string> { { "en", "Accepted" }, { "fr", "Accepté" }, { "es", "Aceptado" }, { "pt", "Aceito" } } },
                { "Refused", new Dictionary<string, string> { { "en", "Refused" }, { "fr", "Refusé" }, { "es", "Rechazado" }, { "pt", "Recusado" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["validity accepted refused"] = this["validityacceptedrefused"];
        this["validitéacceptérefusé"] = this["validityacceptedrefused"];
        this["validité accepté refusé"] = this["validityacceptedrefused"];
        this["validiteaccepterefuse"] = this["validityacceptedrefused"];
        this["validite accepte refuse"] = this["validityacceptedrefused"];
        this["validezaceptadorechazado"] = this["validityacceptedrefused"];
        this["validez aceptado rechazado"] = this["validityacceptedrefused"];
        this["validaçãoaceitorecusado"] = this["validityacceptedrefused"];
        this["validação aceito recusado"] = this["validityacceptedrefused"];
        // Eight statements on one line: the "validitéacre" factory followed by seven aliases.
        // Order within the line still matters, because each alias reads the factory assigned at
        // the start of the line.
        this["validitéacre"] = () => new Validity { Choices = { { "AC", "AC" }, { "RE", "RE" }, { "NA", "NA" } } }; this["validité acre"] = this["validitéacre"]; this["validityacre"] = this["validitéacre"]; this["validity acre"] = this["validitéacre"]; this["validezacre"] = this["validitéacre"]; this["validez acre"] = this["validitéacre"]; this["validaçãoacre"] = this["validitéacre"]; this["validação acre"] = this["validitéacre"];
        // "cnc" and "cncna" are States; "validityCNCNA" above builds a Validity with the same
        // three choices.
        this["cnc"] = () => new State { Choices = { { "C", "C" }, { "NC", "NC" } } };
        this["cncna"] = () => new State { Choices = { { "C", "C" }, { "NC", "NC" }, { "NA", "NA" } } };
        // State form of Yes/No with no NA; "validityyesno" is the Validity form that includes NA.
        this["yes no"] = () => new State
        {
            Choices = { { "Yes", "Yes" }, { "No", "No" } },
            ChoicesTranslations = {
                { "Yes", new Dictionary<string, string> { { "en", "Yes" }, { "fr", "Oui" }, { "es", "Sí" }, { "pt", "Sim" } } },
                { "No", new Dictionary<string, string> { { "en", "No" }, { "fr", "Non" }, { "es", "No" }, { "pt", "Não" } } }
            }
        };
        this["oui non"] = this["yes no"];
        this["ouinon"] = this["yes no"];
        this["oui ou non"] = this["yes no"];
        // "yesno" is the unspaced English alias; the accented "síno" two lines below also reaches
        // this factory, unlike the unaccented "sino".
        this["yesno"] = this["yes no"];
        this["yes or no"] = this["yes no"];
        this["sí no"] = this["yes no"];
        this["síno"] = this["yes no"];
        this["sí o no"] = this["yes no"];
        this["sim não"] = this["yes no"];
        this["simnão"] = this["yes no"];
        this["sim ou não"] = this["yes no"];
        // Yes/No/NA as a State, with its own set of spaced and unspaced aliases.
        this["yes no na"] = () => new State
        {
            Choices = { { "Yes", "Yes" }, { "No", "No" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "Yes", new Dictionary<string, string> { { "en", "Yes" }, { "fr", "Oui" }, { "es", "Sí" }, { "pt", "Sim" } } },
                { "No", new Dictionary<string, string> { { "en", "No" }, { "fr", "Non" }, { "es", "No" }, { "pt", "Não" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["yesnona"] = this["yes no na"];
        this["yes or no or na"] = this["yes no na"];
        this["oui non na"] = this["yes no na"];
        this["ouinonna"] = this["yes no na"];
        this["oui ou non ou na"] = this["yes no na"];
        this["sí no na"] = this["yes no na"];
        this["sínona"] = this["yes no na"];
        this["sí o no o na"] = this["yes no na"];
        this["sim não na"] = this["yes no na"];
        this["simnãona"] = this["yes no na"];
        this["sim ou não ou na"] = this["yes no na"];
        // Only Yes and NA are offered.
        this["yes na"] = () => new State
        {
            Choices = { { "Yes", "Yes" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "Yes", new Dictionary<string, string> { { "en", "Yes" }, { "fr", "Oui" }, { "es", "Sí" }, { "pt", "Sim" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["yesna"] = this["yes na"];
        this["yes or na"] = this["yes na"];
        this["oui na"] = this["yes na"];
        this["ouina"] = this["yes na"];
        this["oui ou na"] = this["yes na"];
        this["sína"] = this["yes na"];
        this["sí na"] = this["yes na"];
        this["sí o na"] = this["yes na"];
        this["simna"] = this["yes na"];
        this["sim na"] = this["yes na"];
        this["sim ou na"] = this["yes na"];
        // Three-way answer that adds Maybe.
        this["yesnomaybe"] = () => new State
        {
            Choices = { { "Yes", "Yes" }, { "No", "No" }, { "Maybe", "Maybe" } },
            ChoicesTranslations = {
                { "Yes", new Dictionary<string, string> { { "en", "Yes" }, { "fr", "Oui" }, { "es", "Sí" }, { "pt", "Sim" } } },
                { "No", new Dictionary<string, string> { { "en", "No" }, { "fr", "Non" }, { "es", "No" }, { "pt", "Não" } } },
                { "Maybe", new Dictionary<string, string> { { "en", "Maybe" }, { "fr", "Peut-être" }, { "es", "Quizás" }, { "pt", "Talvez" } } }
            }
        };
        this["ouinonpeutetre"] = this["yesnomaybe"];
        // Chains through "ouinonpeutetre", itself an alias of "yesnomaybe" set on the previous
        // line.
        this["ouinonpeutêtre"] = this["ouinonpeutetre"];
        this["ouinonpe"] = this["ouinonpeutetre"];
        this["ouinonpeut-etre"] = this["ouinonpeutetre"];
        this["ouinonpeut-être"] = this["ouinonpeutetre"];
        this["sínoquizás"] = this["yesnomaybe"];
        this["sí no quizás"] = this["yesnomaybe"];
        this["sí o no o quizás"] = this["yesnomaybe"];
        this["simnãotalvez"] = this["yesnomaybe"];
        this["sim não talvez"] = this["yesnomaybe"];
        this["sim ou não ou talvez"] = this["yesnomaybe"];
        // Pass/Fail as a State; "validitypassfail" above is the Validity counterpart with NA.
        this["pass fail"] = () => new State
        {
            Choices = { { "Pass", "Pass" }, { "Fail", "Fail" } },
            ChoicesTranslations = {
                { "Pass", new Dictionary<string, string> { { "en", "Pass" }, { "fr", "Réussite" }, { "es", "Apto" }, { "pt", "Aprovado" } } },
                { "Fail", new Dictionary<string, string> { { "en", "Fail" }, { "fr", "Échec" }, { "es", "No apto" }, { "pt", "Reprovado" } } }
            }
        };
        this["passfail"] = this["pass fail"];
        this["réussiteéchec"] = this["pass fail"];
        this["réussite échec"] = this["pass fail"];
        this["aptonoapto"] = this["pass fail"];
        this["apto noapto"] = this["pass fail"];
        this["apto no apto"] = this["pass fail"];
        this["aprovadoreprovado"] = this["pass fail"];
        this["aprovado reprovado"] = this["pass fail"];
        // The Pass/Fail State plus NA.
        this["pass fail na"] = () => new State
        {
            Choices = { { "Pass", "Pass" }, { "Fail", "Fail" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "Pass", new Dictionary<string, string> { { "en", "Pass" }, { "fr", "Réussite" }, { "es", "Apto" }, { "pt", "Aprovado" } } },
                { "Fail", new Dictionary<string, string> { { "en", "Fail" }, { "fr", "Échec" }, { "es", "No apto" }, { "pt", "Reprovado" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["passfailna"] = this["pass fail na"];
        this["réussiteéchecna"] = this["pass fail na"];
        this["réussite échec na"] = this["pass fail na"];
        this["aptonoaptona"] = this["pass fail na"];
        this["apto noapto na"] = this["pass fail na"];
        this["aprovadoreprovadona"] = this["pass fail na"];
        this["aprovado reprovado na"] = this["pass fail na"];
        // Accepted/Refused as a State, without NA.
        this["acceptedrefused"] = () => new State
        {
            Choices = { { "Accepted", "Accepted" }, { "Refused", "Refused" } },
            ChoicesTranslations = {
                { "Accepted", new Dictionary<string, string> { { "en", "Accepted" }, { "fr", "Accepté" }, { "es", "Aceptado" }, { "pt", "Aceito" } } },
                { "Refused", new Dictionary<string, string> { { "en", "Refused" }, { "fr", "Refusé" }, { "es", "Rechazado" }, { "pt", "Recusado" } } }
            }
        };

        this["accepted refused"] = this["acceptedrefused"];
        this["acceptérefusé"] = this["acceptedrefused"];
        this["accepté refusé"] = this["acceptedrefused"];
        this["aceptadorechazado"] = this["acceptedrefused"];
        this["aceptado rechazado"] = this["acceptedrefused"];
        this["aceitorecusado"] = this["acceptedrefused"];
        this["aceito recusado"] = this["acceptedrefused"];
        // The Accepted/Refused State plus NA.
        this["acceptedrefusedna"] = () => new State
        {
            Choices = { { "Accepted", "Accepted" }, { "Refused", "Refused" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "Accepted", new Dictionary<string, string> { { "en", "Accepted" }, { "fr", "Accepté" }, { "es", "Aceptado" }, { "pt", "Aceito" } } },
                { "Refused", new Dictionary<string, string> { { "en", "Refused" }, { "fr", "Refusé" }, { "es", "Rechazado" }, { "pt", "Recusado" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["accepted refused na"] = this["acceptedrefusedna"];
        this["acceptérefuséna"] = this["acceptedrefusedna"];
        this["accepté refusé na"] = this["acceptedrefusedna"];
        this["aceptadorechazadona"] = this["acceptedrefusedna"];
        this["aceptado rechazado na"] = this["acceptedrefusedna"];
        this["aceitorecusadona"] = this["acceptedrefusedna"];
        this["aceito recusado na"] = this["acceptedrefusedna"];
        // The symbols are both key and display, with no translations; "-/+" below holds the same
        // two choices in reverse order in its initializer.
        this["+/-"] = () => new State { Choices = { { "+", "+" }, { "-", "-" } } };
        // Positive/Negative with translated labels; "negativepositive" below lists the same pair
        // in reverse order.
        this["positivenegative"] = () => new State
        {
            Choices = { { "Positive", "Positive" }, { "Negative", "Negative" } },
            ChoicesTranslations = {
                { "Positive", new Dictionary<string, string> { { "en", "Positive" }, { "fr", "Positif" }, { "es", "Positivo" }, { "pt", "Positivo" } } },
                { "Negative", new Dictionary<string, string> { { "en", "Negative" }, { "fr", "Négatif" }, { "es", "Negativo" }, { "pt", "Negativo" } } }
            }
        };
        this["positive negative"] = this["positivenegative"];
        this["positifnégatif"] = this["positivenegative"];
        this["positif négatif"] = this["positivenegative"];
        this["positivonegativo"] = this["positivenegative"];
        this["positivo negativo"] = this["positivenegative"];
        this["-/+"] = () => new State { Choices = { { "-", "-" }, { "+", "+" } } };
        this["negativepositive"] = () => new State
        {
            Choices = { { "Negative", "Negative" }, { "Positive", "Positive" } },
            ChoicesTranslations = {
                { "Negative", new Dictionary<string, string> { { "en", "Negative" }, { "fr", "Négatif" }, { "es", "Negativo" }, { "pt", "Negativo" } } },
                { "Positive", new Dictionary<string, string> { { "en", "Positive" }, { "fr", "Positif" }, { "es", "Positivo" }, { "pt", "Positivo" } } }
            }
        };
        this["negative positive"] = this["negativepositive"];
        this["négatifpositif"] = this["negativepositive"];
        this["négatif positif"] = this["negativepositive"];
        this["negativopositivo"] = this["negativepositive"];
        this["negativo positivo"] = this["negativepositive"];
        // The stored key is the text emoticon and the display is an emoji, so saved values are
        // ":)" or ":(" whichever is shown; "checkx" below reuses the same two keys with check and
        // cross marks.
        this["smiley"] = () => new State { Choices = { { ":)", "😊" }, { ":(", "😟" } } };
        this["sourire"] = this["smiley"];
        this["emoticono"] = this["smiley"];
        this["emoticon"] = this["smiley"];
        this["checkx"] = () => new State { Choices = { { ":)", "✓" }, { ":(", "✗" } } };
        this["crochetx"] = this["checkx"];
        this["marcax"] = this["checkx"];
        this["checarx"] = this["checkx"];
        // Digit choice sets are named after their digits, and each keyword lists exactly the
        // choices in its name; the French, Spanish and Portuguese aliases share the factory.
        this["choice1234568"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "5", "5" }, { "6", "6" }, { "8", "8" } } };
        this["choix1234568"] = this["choice1234568"];
        this["opción1234568"] = this["choice1234568"];
        this["opcion1234568"] = this["choice1234568"];
        this["opção1234568"] = this["choice1234568"];
        this["choice123459"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "5", "5" }, { "9", "9" } } };
        this["choix123459"] = this["choice123459"];
        this["opción123459"] = this["choice123459"];
        this["opcion123459"] = this["choice123459"];
        this["opção123459"] = this["choice123459"];
        this["choice12345910"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "5", "5" }, { "9", "9" }, { "10", "10" } } };
        this["choix12345910"] = this["choice12345910"];
        this["opción12345910"] = this["choice12345910"];
        this["opcion12345910"] = this["choice12345910"];
        this["opção12345910"] = this["choice12345910"];
        this["choice359"] = () => new State { Choices = { { "3", "3" }, { "5", "5" }, { "9", "9" } } };
        this["choix359"] = this["choice359"];
        this["opción359"] = this["choice359"];
        this["opcion359"] = this["choice359"];
        this["opção359"] = this["choice359"];
        this["choice1259"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "5", "5" }, { "9", "9" } } };
        this["choix1259"] = this["choice1259"];
        this["opción1259"] = this["choice1259"];
        this["opcion1259"] = this["choice1259"];
        this["opção1259"] = this["choice1259"];
        this["choice1234"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" } } };
        this["choix1234"] = this["choice1234"];
        this["opción1234"] = this["choice1234"];
        this["opcion1234"] = this["choice1234"];
        this["opção1234"] = this["choice1234"];
        // The "na" suffix adds an "NA" choice after the digits.
        this["choice1234na"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "NA", "NA" } } };
        this["choix1234na"] = this["choice1234na"];
        this["opción1234na"] = this["choice1234na"];
        this["opcion1234na"] = this["choice1234na"];
        this["opção1234na"] = this["choice1234na"];
        this["choice12345"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "5", "5" } } };
        this["choix12345"] = this["choice12345"];
        this["opción12345"] = this["choice12345"];
        this["opcion12345"] = this["choice12345"];
        this["opção12345"] = this["choice12345"];
        this["choice12345na"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "5", "5" }, { "NA", "NA" } } };
        this["choix12345na"] = this["choice12345na"];
        this["opción12345na"] = this["choice12345na"];
        this["opcion12345na"] = this["choice12345na"];
        this["opção12345na"] = this["choice12345na"];
        this["choice123456"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "5", "5" }, { "6", "6" } } };
        this["choix123456"] = this["choice123456"];
        this["opción123456"] = this["choice123456"];
        this["opcion123456"] = this["choice123456"];
        this["opção123456"] = this["choice123456"];
        this["choice1234567"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "5", "5" }, { "6", "6" }, { "7", "7" } } };
        this["choix1234567"] = this["choice1234567"];
        this["opción1234567"] = this["choice1234567"];
        this["opcion1234567"] = this["choice1234567"];
        this["opção1234567"] = this["choice1234567"];
        this["choice12345678"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "5", "5" }, { "6", "6" }, { "7", "7" }, { "8", "8" } } };
        this["choix12345678"] = this["choice12345678"];
        this["opción12345678"] = this["choice12345678"];
        this["opcion12345678"] = this["choice12345678"];
        this["opção12345678"] = this["choice12345678"];
        this["choice123456789"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "5", "5" }, { "6", "6" }, { "7", "7" }, { "8", "8" }, { "9", "9" } } };
        this["choix123456789"] = this["choice123456789"];
        this["opción123456789"] = this["choice123456789"];
        this["opcion123456789"] = this["choice123456789"];
        this["opção123456789"] = this["choice123456789"];
        // Ten choices; "10" is a two-character key stored as written.
        this["choice12345678910"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "5", "5" }, { "6", "6" }, { "7", "7" }, { "8", "8" }, { "9", "9" }, { "10", "10" } } };
        this["choix12345678910"] = this["choice12345678910"];
        this["opción12345678910"] = this["choice12345678910"];
        this["opcion12345678910"] = this["choice12345678910"];
        this["opção12345678910"] = this["choice12345678910"];
        this["choice34567"] = () => new State { Choices = { { "3", "3" }, { "4", "4" }, { "5", "5" }, { "6", "6" }, { "7", "7" } } };
        this["choix34567"] = this["choice34567"];
        this["opción34567"] = this["choice34567"];
        this["opcion34567"] = this["choice34567"];
        this["opção34567"] = this["choice34567"];
        this["choice01234"] = () => new State { Choices = { { "0", "0" }, { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" } } };
        this["choix01234"] = this["choice01234"];
        this["opción01234"] = this["choice01234"];
        this["opcion01234"] = this["choice01234"];
        this["opção01234"] = this["choice01234"];
        this["choice012345"] = () => new State { Choices = { { "0", "0" }, { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "5", "5" } } };
        this["choix012345"] = this["choice012345"];
        this["opción012345"] = this["choice012345"];
        this["opcion012345"] = this["choice012345"];
        this["opção012345"] = this["choice012345"];
        this["choice123"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" } } };
        this["choix123"] = this["choice123"];
        this["opción123"] = this["choice123"];
        this["opcion123"] = this["choice123"];
        this["opção123"] = this["choice123"];
        this["choice123na"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "NA", "NA" } } };
        this["choix123na"] = this["choice123na"];
        this["opción123na"] = this["choice123na"];
        this["opcion123na"] = this["choice123na"];
        this["opção123na"] = this["choice123na"];
        this["choice012na"] = () => new State { Choices = { { "0", "0" }, { "1", "1" }, { "2", "2" }, { "NA", "NA" } } };
        this["choix012na"] = this["choice012na"];
        this["opción012na"] = this["choice012na"];
        this["opcion012na"] = this["choice012na"];
        // Repeats an alias assigned two lines above; the entry is overwritten with the same
        // delegate.
        this["opción012na"] = this["choice012na"];
        this["opção012na"] = this["choice012na"];
        this["choice12na"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "NA", "NA" } } };
        this["choix12na"] = this["choice12na"];
        this["opcion12na"] = this["choice12na"];
        this["opción12na"] = this["choice12na"];
        this["opção12na"] = this["choice12na"];
        this["choice12"] = () => new State { Choices = { { "1", "1" }, { "2", "2" } } };
        this["choix12"] = this["choice12"];
        this["opción12"] = this["choice12"];
        this["opcion12"] = this["choice12"];
        this["opção12"] = this["choice12"];
        this["choice1234567na"] = () => new State { Choices = { { "1", "1" }, { "2", "2" }, { "3", "3" }, { "4", "4" }, { "5", "5" }, { "6", "6" }, { "7", "7" }, { "NA", "NA" } } };
        this["choix1234567na"] = this["choice1234567na"];
        this["opción1234567na"] = this["choice1234567na"];
        this["opção1234567na"] = this["choice1234567na"];
        // "acre" is a State with "Ac" and "Re", separate from "validitéacre", which builds a
        // Validity with "AC", "RE" and NA.
        this["acre"] = () => new State { Choices = { { "Ac", "Ac" }, { "Re", "Re" } } };
        // "A+ABCD" is stored as "a+abcd"; the plus sign is an ordinary key character. "ABC",
        // "ABCD", "AC" and "BD" below are also stored lowercase.
        this["A+ABCD"] = () => new State { Choices = { { "A+", "A+" }, { "A", "A" }, { "B", "B" }, { "C", "C" }, { "D", "D" } } };
        this["a+abcdna"] = () => new State { Choices = { { "A+", "A+" }, { "A", "A" }, { "B", "B" }, { "C", "C" }, { "D", "D" }, { "NA", "NA" } } };
        this["a+abc"] = () => new State { Choices = { { "A+", "A+" }, { "A", "A" }, { "B", "B" }, { "C", "C" } } };
        this["a+abcna"] = () => new State { Choices = { { "A+", "A+" }, { "A", "A" }, { "B", "B" }, { "C", "C" }, { "NA", "NA" } } };
        this["ABC"] = () => new State { Choices = { { "A", "A" }, { "B", "B" }, { "C", "C" } } };
        this["ABCD"] = () => new State { Choices = { { "A", "A" }, { "B", "B" }, { "C", "C" }, { "D", "D" } } };
        // "AC" is stored as "ac", a key distinct from "acre".
        this["AC"] = () => new State { Choices = { { "A", "A" }, { "C", "C" } } };
        this["BD"] = () => new State { Choices = { { "B", "B" }, { "D", "D" } } };
        // True/False with translated labels; the aliases cover French, Spanish and Portuguese in
        // spaced and unspaced form.
        this["truefalse"] = () => new State
        {
            Choices = { { "True", "True" }, { "False", "False" } },
            ChoicesTranslations = {
                { "True", new Dictionary<string, string> { { "en", "True" }, { "fr", "Vrai" }, { "es", "Verdadero" }, { "pt", "Verdadeiro" } } },
                { "False", new Dictionary<string, string> { { "en", "False" }, { "fr", "Faux" }, { "es", "Falso" }, { "pt", "Falso" } } }
            }
        };
        this["true false"] = this["truefalse"];
        this["vraifaux"] = this["truefalse"];
        this["vrai faux"] = this["truefalse"];
        this["verdaderofalso"] = this["truefalse"];
        this["verdadero falso"] = this["truefalse"];
        this["verdadeirofalso"] = this["truefalse"];
        this["verdadeiro falso"] = this["truefalse"];
        // ON/OFF labels are not translated.
        this["onoff"] = () => new State { Choices = { { "ON", "ON" }, { "OFF", "OFF" } } };
        this["on off"] = this["onoff"];
        // Activated/Deactivated, where the Spanish labels read "Encendido" and "Apagado".
        this["activateddeactivated"] = () => new State
        {
            Choices = { { "Activated", "Activated" }, { "Deactivated", "Deactivated" } },
            ChoicesTranslations = {
                { "Activated", new Dictionary<string, string> { { "en", "Activated" }, { "fr", "Activé" }, { "es", "Encendido" }, { "pt", "Ativado" } } },
                { "Deactivated", new Dictionary<string, string> { { "en", "Deactivated" }, { "fr", "Désactivé" }, { "es", "Apagado" }, { "pt", "Desativado" } } }
            }
        };
        this["activated deactivated"] = this["activateddeactivated"];
        this["activédésactivé"] = this["activateddeactivated"];
        this["activedesactive"] = this["activateddeactivated"];
        this["activé désactivé"] = this["activateddeactivated"];
        this["active desactive"] = this["activateddeactivated"];
        this["encendidoapagado"] = this["activateddeactivated"];
        this["encendido apagado"] = this["activateddeactivated"];
        this["ativadodesativado"] = this["activateddeactivated"];
        this["ativado desativado"] = this["activateddeactivated"];
        // AM/PM labels are not translated.
        this["ampm"] = () => new State { Choices = { { "AM", "AM" }, { "PM", "PM" } } };
        this["am pm"] = this["ampm"];
        // Three shift names with translated labels.
        this["dayeveningnight"] = () => new State
        {
            Choices = { { "Day", "Day" }, { "Evening", "Evening" }, { "Night", "Night" } },
            ChoicesTranslations = {
                { "Day", new Dictionary<string, string> { { "en", "Day" }, { "fr", "Jour" }, { "es", "Día" }, { "pt", "Dia" } } },
                { "Evening", new Dictionary<string, string> { { "en", "Evening" }, { "fr", "Soir" }, { "es", "Velada" }, { "pt", "Tardinha" } } },
                { "Night", new Dictionary<string, string> { { "en", "Night" }, { "fr", "Nuit" }, { "es", "Noche" }, { "pt", "Noite" } } }
            }
        };
        this["day evening night"] = this["dayeveningnight"];
        this["joursoirnuit"] = this["dayeveningnight"];
        this["jour soir nuit"] = this["dayeveningnight"];
        this["díaveladanoche"] = this["dayeveningnight"];
        this["diaveladanoche"] = this["dayeveningnight"];
        this["día velada noche"] = this["dayeveningnight"];
        this["dia velada noche"] = this["dayeveningnight"];
        this["diatardinhanoite"] = this["dayeveningnight"];
        this["dia tardinha noite"] = this["dayeveningnight"];
        // The first two shift names only, without Night.
        this["dayevening"] = () => new State
        {
            Choices = { { "Day", "Day" }, { "Evening", "Evening" } },
            ChoicesTranslations = {
                { "Day", new Dictionary<string, string> { { "en", "Day" }, { "fr", "Jour" }, { "es", "Día" }, { "pt", "Dia" } } },
                { "Evening", new Dictionary<string, string> { { "en", "Evening" }, { "fr", "Soir" }, { "es", "Velada" }, { "pt", "Tardinha" } } }
            }
        };
        this["day evening"] = this["dayevening"];
        this["joursoir"] = this["dayevening"];
        this["jour soir"] = this["dayevening"];
        this["díavelada"] = this["dayevening"];
        this["diavelada"] = this["dayevening"];
        this["día velada"] = this["dayevening"];
        this["dia velada"] = this["dayevening"];
        this["dia tardinha"] = this["dayevening"];
        this["diatardinha"] = this["dayevening"];
        // Three colors with translated labels.
        this["greengraypurple"] = () => new State
        {
            Choices = { { "Green", "Green" }, { "Gray", "Gray" }, { "Purple", "Purple" } },
            ChoicesTranslations = {
                { "Green", new Dictionary<string, string> { { "en", "Green" }, { "fr", "Vert" }, { "es", "Verde" }, { "pt", "Verde" } } },
                { "Gray", new Dictionary<string, string> { { "en", "Gray" }, { "fr", "Gris" }, { "es", "Gris" }, { "pt", "Cinza" } } },
                { "Purple", new Dictionary<string, string> { { "en", "Purple" }, { "fr", "Mauve" }, { "es", "Morado" }, { "pt", "Roxo" } } }
            }
        };
        this["green gray purple"] = this["greengraypurple"];
        this["vertgrismauve"] = this["greengraypurple"];
        this["vert gris mauve"] = this["greengraypurple"];
        this["verdegrismorado"] = this["greengraypurple"];
        // This alias reads "verdegrismorado", registered on the line above, rather than the base
        // key; both hold the same delegate. The Portuguese spaced form two lines below does the
        // same.
        this["verde gris morado"] = this["verdegrismorado"];
        this["verdecinzaroxo"] = this["greengraypurple"];
        this["verde cinza roxo"] = this["verdegrismorado"];
        // The choice keys are GUID strings, so the stored value is the identifier while the
        // display text is "Male" or "Female"; the translations are keyed by the same identifiers.
        this["malefemale"] = () => new State
        {
            Choices = { { "77fa0022-0ab5-46db-8c16-b423bbb6a7a3", "Male" }, { "1d690702-27eb-4216-b97f-d27d1ba84124", "Female" } },
            ChoicesTranslations = {
                { "77fa0022-0ab5-46db-8c16-b423bbb6a7a3", new Dictionary<string, string> { { "en", "Male" }, { "fr", "Mâle" }, { "es", "Hombre" }, { "pt", "Masculino" } } },
                { "1d690702-27eb-4216-b97f-d27d1ba84124", new Dictionary<string, string> { { "en", "Female" }, { "fr", "Femelle" }, { "es", "Mujer" }, { "pt", "Feminino" } } }
            }
        };
        this["male female"] = this["malefemale"];
        this["mâlefemelle"] = this["malefemale"];
        this["mâle femelle"] = this["malefemale"];
        this["malefemelle"] = this["malefemale"];
        this["male femelle"] = this["malefemale"];
        this["hombremujer"] = this["malefemale"];
        this["hombre mujer"] = this["malefemale"];
        this["masculinofeminino"] = this["malefemale"];
        this["masculino feminino"] = this["malefemale"];
        // Clean/Dirty with translated labels.
        this["cleandirty"] = () => new State
        {
            Choices = { { "Clean", "Clean" }, { "Dirty", "Dirty" } },
            ChoicesTranslations = {
                { "Clean", new Dictionary<string, string> { { "en", "Clean" }, { "fr", "Propre" }, { "es", "Limpio" }, { "pt", "Limpo" } } },
                { "Dirty", new Dictionary<string, string> { { "en", "Dirty" }, { "fr", "Sale" }, { "es", "Sucio" }, { "pt", "Sujo" } } }
            }
        };
        this["clean dirty"] = this["cleandirty"];
        this["propresale"] = this["cleandirty"];
        this["propre sale"] = this["cleandirty"];
        this["limpiosucio"] = this["cleandirty"];
        this["limpio sucio"] = this["cleandirty"];
        this["limposujo"] = this["cleandirty"];
        this["limpo sujo"] = this["cleandirty"];
        // The Clean/Dirty set plus NA.
        this["cleandirtyna"] = () => new State
        {
            Choices = { { "Clean", "Clean" }, { "Dirty", "Dirty" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "Clean", new Dictionary<string, string> { { "en", "Clean" }, { "fr", "Propre" }, { "es", "Limpio" }, { "pt", "Limpo" } } },
                { "Dirty", new Dictionary<string, string> { { "en", "Dirty" }, { "fr", "Sale" }, { "es", "Sucio" }, { "pt", "Sujo" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["clean dirty na"] = this["cleandirtyna"];
        this["propresalena"] = this["cleandirtyna"];
        this["propre sale na"] = this["cleandirtyna"];
        this["limpiosuciona"] = this["cleandirtyna"];
        this["limpio sucio na"] = this["cleandirtyna"];
        this["limposujona"] = this["cleandirtyna"];
        this["limpo sujo na"] = this["cleandirtyna"];
        // Stored as "suofi"; the OFI label differs by language, and the aliases are spelled from
        // those labels.
        this["SUOFI"] = () => new State
        {
            Choices = { { "S", "S" }, { "U", "U" }, { "OFI", "OFI" } },
            ChoicesTranslations = {
                { "S", new Dictionary<string, string> { { "en", "S" }, { "fr", "S" }, { "es", "S" }, { "pt", "S" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "NS" } } },
                { "OFI", new Dictionary<string, string> { { "en", "OFI" }, { "fr", "OPA" }, { "es", "OM" }, { "pt", "ODA" } } }
            }
        };
        this["SIOPA"] = this["SUOFI"];
        this["SIOM"] = this["SUOFI"];
        this["SNSODA"] = this["SUOFI"];
        // The "SUOFI" set plus NA.
        this["SUOFINA"] = () => new State
        {
            Choices = { { "S", "S" }, { "U", "U" }, { "OFI", "OFI" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "S", new Dictionary<string, string> { { "en", "S" }, { "fr", "S" }, { "es", "S" }, { "pt", "S" } } },
                { "U", new Dictionary<string, string> { { "en", "U" }, { "fr", "I" }, { "es", "I" }, { "pt", "NS" } } },
                { "OFI", new Dictionary<string, string> { { "en", "OFI" }, { "fr", "OPA" }, { "es", "OM" }, { "pt", "ODA" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["SIOPANA"] = this["SUOFINA"];
        this["SIOMNA"] = this["SUOFINA"];
        this["SNSODANA"] = this["SUOFINA"];
        // C/NC/OFI adds translations for OFI, unlike the untranslated "cnc" set.
        this["CNCOFI"] = () => new State
        {
            Choices = { { "C", "C" }, { "NC", "NC" }, { "OFI", "OFI" } },
            ChoicesTranslations = {
                { "C", new Dictionary<string, string> { { "en", "C" }, { "fr", "C" }, { "es", "C" }, { "pt", "C" } } },
                { "NC", new Dictionary<string, string> { { "en", "NC" }, { "fr", "NC" }, { "es", "NC" }, { "pt", "NC" } } },
                { "OFI", new Dictionary<string, string> { { "en", "OFI" }, { "fr", "OPA" }, { "es", "OM" }, { "pt", "ODA" } } }
            }
        };
        this["CNCOPA"] = this["CNCOFI"];
        this["CNCOM"] = this["CNCOFI"];
        this["CNCODA"] = this["CNCOFI"];
        // The C/NC/OFI set plus NA.
        this["CNCOFINA"] = () => new State
        {
            Choices = { { "C", "C" }, { "NC", "NC" }, { "OFI", "OFI" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "C", new Dictionary<string, string> { { "en", "C" }, { "fr", "C" }, { "es", "C" }, { "pt", "C" } } },
                { "NC", new Dictionary<string, string> { { "en", "NC" }, { "fr", "NC" }, { "es", "NC" }, { "pt", "NC" } } },
                { "OFI", new Dictionary<string, string> { { "en", "OFI" }, { "fr", "OPA" }, { "es", "OM" }, { "pt", "ODA" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["CNCOPANA"] = this["CNCOFINA"];
        this["CNCOMNA"] = this["CNCOFINA"];
        this["CNCODANA"] = this["CNCOFINA"];
        // The choice key "Before purchase" contains a space; it is a stored choice value, not a
        // keyword, so no trimming or lowercasing applies to it.
        this["arrivalbeforepurchase"] = () => new State
        {
            Choices = { { "Arrival", "Arrival" }, { "Before purchase", "Before purchase" } },
            ChoicesTranslations = {
                { "Arrival", new Dictionary<string, string> { { "en", "Arrival" }, { "fr", "Arrivage" }, { "es", "Llegada" }, { "pt", "Chegada" } } },
                { "Before purchase", new Dictionary<string, string> { { "en", "Before purchase" }, { "fr", "Avant achat" }, { "es", "Antes compra" }, { "pt", "Antes da compra" } } }
            }
        };
        this["arrivageavantachat"] = this["arrivalbeforepurchase"];
        this["llegadaantescompra"] = this["arrivalbeforepurchase"];
        this["chegadaantesdecompra"] = this["arrivalbeforepurchase"];
        // Weight-unit choice sets with no translations.
        this["gkg"] = () => new State { Choices = { { "g", "g" }, { "kg", "kg" } } };
        this["mggkg"] = () => new State { Choices = { { "mg", "mg" }, { "g", "g" }, { "kg", "kg" } } };
        // Weekday choices store English abbreviations as keys, while the translations show short
        // forms such as single letters in Spanish and ordinals in Portuguese.
        this["montofri"] = () => new State {
            Choices = { { "Mon", "Mon" }, { "Tue", "Tue" }, { "Wed", "Wed" }, { "Thu", "Thu" }, { "Fri", "Fri" } },
            ChoicesTranslations = {
                { "Mon", new Dictionary<string, string> { { "en", "Mon" }, { "fr", "Lun" }, { "es", "L" }, { "pt", "2ª" } } },
                { "Tue", new Dictionary<string, string> { { "en", "Tue" }, { "fr", "Mar" }, { "es", "M" }, { "pt", "3ª" } } },
                { "Wed", new Dictionary<string, string> { { "en", "Wed" }, { "fr", "Mer" }, { "es", "X" }, { "pt", "4ª" } } },
                { "Thu", new Dictionary<string, string> { { "en", "Thu" }, { "fr", "Jeu" }, { "es", "J" }, { "pt", "5ª" } } },
                { "Fri", new Dictionary<string, string> { { "en", "Fri" }, { "fr", "Ven" }, { "es", "V" }, { "pt", "6ª" } } }
            }
        };
        this["lunàven"] = this["montofri"];
        this["lunaven"] = this["montofri"];
        this["lunesaviernes"] = this["montofri"];
        this["2aa6a"] = this["montofri"];
        this["diasdesemana"] = this["montofri"];
        // All seven days, starting with Sunday.
        this["suntosat"] = () => new State {
            Choices = { { "Sun", "Sun" }, { "Mon", "Mon" }, { "Tue", "Tue" }, { "Wed", "Wed" }, { "Thu", "Thu" }, { "Fri", "Fri" }, { "Sat", "Sat" } },
            ChoicesTranslations = {
                { "Sun", new Dictionary<string, string> { { "en", "Sun" }, { "fr", "Dim" }, { "es", "D" }, { "pt", "1ª" } } },
                { "Mon", new Dictionary<string, string> { { "en", "Mon" }, { "fr", "Lun" }, { "es", "L" }, { "pt", "2ª" } } },
                { "Tue", new Dictionary<string, string> { { "en", "Tue" }, { "fr", "Mar" }, { "es", "M" }, { "pt", "3ª" } } },
                { "Wed", new Dictionary<string, string> { { "en", "Wed" }, { "fr", "Mer" }, { "es", "X" }, { "pt", "4ª" } } },
                { "Thu", new Dictionary<string, string> { { "en", "Thu" }, { "fr", "Jeu" }, { "es", "J" }, { "pt", "5ª" } } },
                { "Fri", new Dictionary<string, string> { { "en", "Fri" }, { "fr", "Ven" }, { "es", "V" }, { "pt", "6ª" } } },
                { "Sat", new Dictionary<string, string> { { "en", "Sat" }, { "fr", "Sam" }, { "es", "S" }, { "pt", "7ª" } } }
            }
        };
        this["dimàsam"] = this["suntosat"];
        this["dimasam"] = this["suntosat"];
        this["domingoasábado"] = this["suntosat"];
        this["domingoasabado"] = this["suntosat"];
        this["1aa7a"] = this["suntosat"];
        this["todososdias"] = this["suntosat"];
        // Friday to Sunday only.
        this["fritosun"] = () => new State {
            Choices = { { "Fri", "Fri" }, { "Sat", "Sat" }, { "Sun", "Sun" } },
            ChoicesTranslations = {
                { "Fri", new Dictionary<string, string> { { "en", "Fri" }, { "fr", "Ven" }, { "es", "V" }, { "pt", "6ª" } } },
                { "Sat", new Dictionary<string, string> { { "en", "Sat" }, { "fr", "Sam" }, { "es", "S" }, { "pt", "7ª" } } },
                { "Sun", new Dictionary<string, string> { { "en", "Sun" }, { "fr", "Dim" }, { "es", "D" }, { "pt", "1ª" } } }
            }
        };
        this["venàdim"] = this["fritosun"];
        this["venadim"] = this["fritosun"];
        this["viernesadomingo"] = this["fritosun"];
        this["6aa1a"] = this["fritosun"];
        this["fimdesemana"] = this["fritosun"];
        // Monday to Thursday only.
        this["montothu"] = () => new State {
            Choices = { { "Mon", "Mon" }, { "Tue", "Tue" }, { "Wed", "Wed" }, { "Thu", "Thu" } },
            ChoicesTranslations = {
                { "Mon", new Dictionary<string, string> { { "en", "Mon" }, { "fr", "Lun" }, { "es", "L" }, { "pt", "2ª" } } },
                { "Tue", new Dictionary<string, string> { { "en", "Tue" }, { "fr", "Mar" }, { "es", "M" }, { "pt", "3ª" } } },
                { "Wed", new Dictionary<string, string> { { "en", "Wed" }, { "fr", "Mer" }, { "es", "X" }, { "pt", "4ª" } } },
                { "Thu", new Dictionary<string, string> { { "en", "Thu" }, { "fr", "Jeu" }, { "es", "J" }, { "pt", "5ª" } } }
            }
        };
        this["lunàjeu"] = this["montothu"];
        this["lunajeu"] = this["montothu"];
        this["lunesajueves"] = this["montothu"];
        this["2aa5a"] = this["montothu"];
        // Tuesday to Friday only.
        this["tuetofri"] = () => new State {
            Choices = { { "Tue", "Tue" }, { "Wed", "Wed" }, { "Thu", "Thu" }, { "Fri", "Fri" } },
            ChoicesTranslations = {
                { "Tue", new Dictionary<string, string> { { "en", "Tue" }, { "fr", "Mar" }, { "es", "M" }, { "pt", "3ª" } } },
                { "Wed", new Dictionary<string, string> { { "en", "Wed" }, { "fr", "Mer" }, { "es", "X" }, { "pt", "4ª" } } },
                { "Thu", new Dictionary<string, string> { { "en", "Thu" }, { "fr", "Jeu" }, { "es", "J" }, { "pt", "5ª" } } },
                { "Fri", new Dictionary<string, string> { { "en", "Fri" }, { "fr", "Ven" }, { "es", "V" }, { "pt", "6ª" } } }
            }
        };
        this["maràven"] = this["tuetofri"];
        this["maraven"] = this["tuetofri"];
        this["martesaviernes"] = this["tuetofri"];
        this["3aa6a"] = this["tuetofri"];
        // Start/End with translated labels.
        this["startend"] = () => new State {
            Choices = { { "Start", "Start" }, { "End", "End" } },
            ChoicesTranslations = {
                { "Start", new Dictionary<string, string> { { "en", "Start" }, { "fr", "Début" }, { "es", "Comenzar" }, { "pt", "Início" } } },
                { "End", new Dictionary<string, string> { { "en", "End" }, { "fr", "Fin" }, { "es", "Final" }, { "pt", "Término" } } }
            }
        };
        this["start end"] = this["startend"];
        this["débutfin"] = this["startend"];
        this["debutfin"] = this["startend"];
        this["debut fin"] = this["startend"];
        this["début fin"] = this["startend"];
        this["comenzarfinal"] = this["startend"];
        this["comenzar final"] = this["startend"];
        this["iniciotermino"] = this["startend"];
        this["inicio termino"] = this["startend"];
        this["iníciotérmino"] = this["startend"];
        this["início término"] = this["startend"];
        // "In progress" is a choice key containing a space, stored exactly as written.
        this["startinprogressend"] = () => new State {
            Choices = { { "Start", "Start" }, { "In progress", "In progress" }, { "End", "End" } },
            ChoicesTranslations = {
                { "Start", new Dictionary<string, string> { { "en", "Start" }, { "fr", "Début" }, { "es", "Comenzar" }, { "pt", "Início" } } },
                { "In progress", new Dictionary<string, string> { { "en", "In progress" }, { "fr", "En cours" }, { "es", "En proceso" }, { "pt", "Em andamento" } } },
                { "End", new Dictionary<string, string> { { "en", "End" }, { "fr", "Fin" }, { "es", "Final" }, { "pt", "Término" } } }
            }
        };
        // The trailing spaces after these statements sit outside the strings and have no effect.
        this["start inprogress end"] = this["startinprogressend"]; 
        this["start in progress end"] = this["startinprogressend"]; 
        this["débutencoursfin"] = this["startinprogressend"]; 
        this["début en cours fin"] = this["startinprogressend"];
        this["début encours fin"] = this["startinprogressend"]; 
        this["debut en cours fin"] = this["startinprogressend"]; 
        this["debut encours fin"] = this["startinprogressend"]; 
        this["debutencoursfin"] = this["startinprogressend"]; 
        this["comenzarenprocesofinal"] = this["startinprogressend"]; 
        this["comenzar enproceso final"] = this["startinprogressend"]; 
        this["comenzar en proceso final"] = this["startinprogressend"];
        this["inicioemandamentotermino"] = this["startinprogressend"];
        this["inicio em andamento termino"] = this["startinprogressend"];
        this["inícioemandamentotérmino"] = this["startinprogressend"];
        this["início em andamento término"] = this["startinprogressend"];
        // Positive/Negative/NA with translated labels.
        this["positivenegativena"] = () => new State {
            Choices = { { "Positive", "Positive" }, { "Negative", "Negative" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "Positive", new Dictionary<string, string> { { "en", "Positive" }, { "fr", "Positif" }, { "es", "Positivo" }, { "pt", "Positivo" } } },
                { "Negative", new Dictionary<string, string> { { "en", "Negative" }, { "fr", "Négatif" }, { "es", "Negativo" }, { "pt", "Negativo" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["positive negative na"] = this["positivenegativena"];
        this["positifnégatifna"] = this["positivenegativena"];
        this["positif négatif na"] = this["positivenegativena"];
        this["positif negatif na"] = this["positivenegativena"];
        this["positifnegatifna"] = this["positivenegativena"];
        this["positivonegativona"] = this["positivenegativena"];
        this["positivo negativo na"] = this["positivenegativena"];
        this["negativepositivena"] = () => new State {
            Choices = { { "Negative", "Negative" }, { "Positive", "Positive" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "Negative", new Dictionary<string, string> { { "en", "Negative" }, { "fr", "Négatif" }, { "es", "Negativo" }, { "pt", "Negativo" } } },
                { "Positive", new Dictionary<string, string> { { "en", "Positive" }, { "fr", "Positif" }, { "es", "Positivo" }, { "pt", "Positivo" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["negative positive na"] = this["negativepositivena"];
        this["négatifpositifna"] = this["negativepositivena"];
        this["négatif positif na"] = this["negativepositivena"];
        this["negatif positif na"] = this["negativepositivena"];
        this["negatifpositifna"] = this["negativepositivena"];
        this["negativopositivona"] = this["negativepositivena"];
        this["negativo positivo na"] = this["negativepositivena"];
        // "+-na" and "+ - na" are separate keys because inner spaces survive normalization.
        this["+-na"] = () => new State { Choices = { { "+", "+" }, { "-", "-" }, { "NA", "NA" } } };
        this["+ - na"] = this["+-na"];
        this["-+na"] = () => new State { Choices = { { "-", "-" }, { "+", "+" }, { "NA", "NA" } } };
        this["- + na"] = this["-+na"];
        // Day, Afternoon and Midnight with translated labels.
        this["dayafternoonmidnight"] = () => new State {
            Choices = { { "Day", "Day" }, { "Afternoon", "Afternoon" }, { "Midnight", "Midnight" } },
            ChoicesTranslations = {
                { "Day", new Dictionary<string, string> { { "en", "Day" }, { "fr", "Jour" }, { "es", "Día" }, { "pt", "Dia" } } },
                { "Afternoon", new Dictionary<string, string> { { "en", "Afternoon" }, { "fr", "Après-midi" }, { "es", "Tarde" }, { "pt", "Tarde" } } },
                { "Midnight", new Dictionary<string, string> { { "en", "Midnight" }, { "fr", "Minuit" }, { "es", "Medianoche" }, { "pt", "Meia-noite" } } }
            }
        };
        this["day afternoon midnight"] = this["dayafternoonmidnight"];
        this["jouraprèsmidiminuit"] = this["dayafternoonmidnight"];
        this["jour après-midi minuit"] = this["dayafternoonmidnight"];
        // Repeats the previous line's key, overwriting it with the same delegate.
        this["jour après-midi minuit"] = this["dayafternoonmidnight"];
        this["jour apresmidi minuit"] = this["dayafternoonmidnight"];
        this["jour apres-midi minuit"] = this["dayafternoonmidnight"];
        this["jourapresmidiminuit"] = this["dayafternoonmidnight"];
        this["díatardemedianoche"] = this["dayafternoonmidnight"];
        this["día tarde medianoche"] = this["dayafternoonmidnight"];
        this["dia tarde medianoche"] = this["dayafternoonmidnight"];
        this["dia tarde meianoite"] = this["dayafternoonmidnight"];
        this["diatardemeianoite"] = this["dayafternoonmidnight"];
        // Acceptable/Unacceptable with translated labels.
        this["acceptableunacceptable"] = () => new State {
            Choices = { { "Acceptable", "Acceptable" }, { "Unacceptable", "Unacceptable" } },
            ChoicesTranslations = {
                { "Acceptable", new Dictionary<string, string> { { "en", "Acceptable" }, { "fr", "Acceptable" }, { "es", "Aceptable" }, { "pt", "Aceitável" } } },
                { "Unacceptable", new Dictionary<string, string> { { "en", "Unacceptable" }, { "fr", "Inacceptable" }, { "es", "Inaceptable" }, { "pt", "Inaceitável" } } }
            }
        };
        this["acceptable unacceptable"] = this["acceptableunacceptable"];
        this["acceptableinacceptable"] = this["acceptableunacceptable"];
        this["acceptable inacceptable"] = this["acceptableunacceptable"];
        this["aceptableinaceptable"] = this["acceptableunacceptable"];
        this["aceptable inaceptable"] = this["acceptableunacceptable"];
        this["aceitávelinaceitável"] = this["acceptableunacceptable"];
        this["aceitável inaceitável"] = this["acceptableunacceptable"];
        // The Acceptable/Unacceptable set plus NA.
        this["acceptableunacceptablena"] = () => new State {
            Choices = { { "Acceptable", "Acceptable" }, { "Unacceptable", "Unacceptable" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "Acceptable", new Dictionary<string, string> { { "en", "Acceptable" }, { "fr", "Acceptable" }, { "es", "Aceptable" }, { "pt", "Aceitável" } } },
                { "Unacceptable", new Dictionary<string, string> { { "en", "Unacceptable" }, { "fr", "Inacceptable" }, { "es", "Inaceptable" }, { "pt", "Inaceitável" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["acceptable unacceptable na"] = this["acceptableunacceptablena"];
        this["acceptableinacceptablena"] = this["acceptableunacceptablena"];
        this["acceptable inacceptable na"] = this["acceptableunacceptablena"];
        this["aceptableinaceptablena"] = this["acceptableunacceptablena"];
        this["aceptable inaceptable na"] = this["acceptableunacceptablena"];
        this["aceitávelinaceitávelna"] = this["acceptableunacceptablena"];
        this["aceitável inaceitável na"] = this["acceptableunacceptablena"];
        // Validity version of the Acceptable/Unacceptable/NA set; aliases written without "na"
        // also point here.
        this["validityacceptableunacceptablena"] = () => new Validity {
            Choices = { { "Acceptable", "Acceptable" }, { "Unacceptable", "Unacceptable" }, { "NA", "NA" } },
            ChoicesTranslations = {
                { "Acceptable", new Dictionary<string, string> { { "en", "Acceptable" }, { "fr", "Acceptable" }, { "es", "Aceptable" }, { "pt", "Aceitável" } } },
                { "Unacceptable", new Dictionary<string, string> { { "en", "Unacceptable" }, { "fr", "Inacceptable" }, { "es", "Inaceptable" }, { "pt", "Inaceitável" } } },
                { "NA", new Dictionary<string, string> { { "en", "NA" }, { "fr", "NA" }, { "es", "NA" }, { "pt", "NA" } } }
            }
        };
        this["validity acceptable unacceptable na"] = this["validityacceptableunacceptablena"];
        this["validitéacceptableinacceptablena"] = this["validityacceptableunacceptablena"];
        this["validité acceptable inacceptable na"] = this["validityacceptableunacceptablena"];
        this["validiteacceptableinacceptablena"] = this["validityacceptableunacceptablena"];
        this["validite acceptable inacceptable na"] = this["validityacceptableunacceptablena"];
        this["validezaceptableinaceptablena"] = this["validityacceptableunacceptablena"];
        this["validez aceptable inaceptable na"] = this["validityacceptableunacceptablena"];
        this["validaçãoaceitávelinaceitávelna"] = this["validityacceptableunacceptablena"];
        this["validação aceitável inaceitável na"] = this["validityacceptableunacceptablena"];
        // Although this key lacks "na", it holds the three-choice factory, so it also offers the
        // NA choice.
        this["validityacceptableunacceptable"] = this["validityacceptableunacceptablena"];
        this["validity acceptable unacceptable"] = this["validityacceptableunacceptablena"];
        this["validitéacceptableinacceptable"] = this["validityacceptableunacceptablena"];
        this["validité acceptable inacceptable"] = this["validityacceptableunacceptablena"];
        this["validiteacceptableinacceptable"] = this["validityacceptableunacceptablena"];
        this["validite acceptable inacceptable"] = this["validityacceptableunacceptablena"];
        this["validezaceptableinaceptable"] = this["validityacceptableunacceptablena"];
        this["validez aceptable inaceptable"] = this["validityacceptableunacceptablena"];
        this["validadeaceitávelinaceitável"] = this["validityacceptableunacceptablena"];
        this["validade aceitável inaceitável"] = this["validityacceptableunacceptablena"];
        // Each accent yields a different key, so the Spanish aliases below list every accented and
        // unaccented combination of "recepción" and "envío".
        this["receivingshipping"] = () => new State {
            Choices = { { "Receiving", "Receiving" }, { "Shipping", "Shipping" } },
            ChoicesTranslations = {
                { "Receiving", new Dictionary<string, string> { { "en", "Receiving" }, { "fr", "Réception" }, { "es", "Recepción" }, { "pt", "Recebimento" } } },
                { "Shipping", new Dictionary<string, string> { { "en", "Shipping" }, { "fr", "Expédition" }, { "es", "Envío" }, { "pt", "Expedição" } } }
            }
        };
        this["receiving shipping"] = this["receivingshipping"];
        this["réceptionexpédition"] = this["receivingshipping"];
        this["réception expédition"] = this["receivingshipping"];
        this["receptionexpedition"] = this["receivingshipping"];
        this["reception expedition"] = this["receivingshipping"];
        this["recepciónenvío"] = this["receivingshipping"];
        this["recepcionenvio"] = this["receivingshipping"];
        this["recepcionenvío"] = this["receivingshipping"];
        this["recepciónenvio"] = this["receivingshipping"];
        this["recepción envío"] = this["receivingshipping"];
        this["recepcion envio"] = this["receivingshipping"];
        this["recepción envio"] = this["receivingshipping"];
        this["recepcion envío"] = this["receivingshipping"];
        this["recebimento expedição"] = this["receivingshipping"];
        this["recebimentoexpedição"] = this["receivingshipping"];
        this["recebimento expedicao"] = this["receivingshipping"];
        this["recebimentoexpedicao"] = this["receivingshipping"];
        // Fresh/Frozen with translated labels.
        this["freshfrozen"] = () => new State {
            Choices = { { "Fresh", "Fresh" }, { "Frozen", "Frozen" } },
            ChoicesTranslations = {
                { "Fresh", new Dictionary<string, string> { { "en", "Fresh" }, { "fr", "Frais" }, { "es", "Fresco" }, { "pt", "Fresco" } } },
                { "Frozen", new Dictionary<string, string> { { "en", "Frozen" }, { "fr", "Congelé" }, { "es", "Congelado" }, { "pt", "Congelado" } } }
            }
        };
        this["fresh frozen"] = this["freshfrozen"];
        this["fraiscongelé"] = this["freshfrozen"];
        this["frais congelé"] = this["freshfrozen"];
        this["frescocongelado"] = this["freshfrozen"];
        this["fresco congelado"] = this["freshfrozen"];
        // The Fresh/Frozen set plus Both.
        this["freshfrozenboth"] = () => new State {
            Choices = { { "Fresh", "Fresh" }, { "Frozen", "Frozen" }, { "Both", "Both" } },
            ChoicesTranslations = {
                { "Fresh", new Dictionary<string, string> { { "en", "Fresh" }, { "fr", "Frais" }, { "es", "Fresco" }, { "pt", "Fresco" } } },
                { "Frozen", new Dictionary<string, string> { { "en", "Frozen" }, { "fr", "Congelé" }, { "es", "Congelado" }, { "pt", "Congelado" } } },
                { "Both", new Dictionary<string, string> { { "en", "Both" }, { "fr", "Tous" }, { "es", "Ambos" }, { "pt", "Ambos" } } }
            }
        };
        this["fresh frozen both"] = this["freshfrozenboth"];
        this["fraiscongelétous"] = this["freshfrozenboth"];
        this["frais congelé tous"] = this["freshfrozenboth"];
        this["frescocongeladoambos"] = this["freshfrozenboth"];
        this["fresco congelado ambos"] = this["freshfrozenboth"];
        // The choice keys are GUID strings; "greenyellowred" below uses the same three
        // identifiers, so a stored Red refers to the same key in either ordering.
        this["redyellowgreen"] = () => new State {
            Choices = { { "7bbad075-eaae-44d8-8eed-35b912dfc3d1", "Red" }, { "0d553400-2e24-4e8d-a3f9-b97ea2673962", "Yellow" }, { "80f08e55-9c43-4e4d-bfb3-ebddfe7c6f3d", "Green" } },
            ChoicesTranslations = {
                { "7bbad075-eaae-44d8-8eed-35b912dfc3d1", new Dictionary<string, string> { { "en", "Red" }, { "fr", "Rouge" }, { "es", "Rojo" }, { "pt", "Vermelho" } } },
                { "0d553400-2e24-4e8d-a3f9-b97ea2673962", new Dictionary<string, string> { { "en", "Yellow" }, { "fr", "Jaune" }, { "es", "Amarillo" }, { "pt", "Amarelo" } } },
                { "80f08e55-9c43-4e4d-bfb3-ebddfe7c6f3d", new Dictionary<string, string> { { "en", "Green" }, { "fr", "Vert" }, { "es", "Verde" }, { "pt", "Verde" } } }
            }
        };
        this["red yellow green"] = this["redyellowgreen"];
        this["rougejaunevert"] = this["redyellowgreen"];
        this["rouge jaune vert"] = this["redyellowgreen"];
        this["rojoamarilloverde"] = this["redyellowgreen"];
        this["rojo amarillo verde"] = this["redyellowgreen"];
        this["vermelhoamareloverde"] = this["redyellowgreen"];
        this["vermelho amarelo verde"] = this["redyellowgreen"];
        this["greenyellowred"] = () => new State {
            Choices = { { "80f08e55-9c43-4e4d-bfb3-ebddfe7c6f3d", "Green" }, { "0d553400-2e24-4e8d-a3f9-b97ea2673962", "Yellow" }, { "7bbad075-eaae-44d8-8eed-35b912dfc3d1", "Red" } },
            ChoicesTranslations = {
                { "80f08e55-9c43-4e4d-bfb3-ebddfe7c6f3d", new Dictionary<string, string> { { "en", "Green" }, { "fr", "Vert" }, { "es", "Verde" }, { "pt", "Verde" } } },
                { "0d553400-2e24-4e8d-a3f9-b97ea2673962", new Dictionary<string, string> { { "en", "Yellow" }, { "fr", "Jaune" }, { "es", "Amarillo" }, { "pt", "Amarelo" } } },
                { "7bbad075-eaae-44d8-8eed-35b912dfc3d1", new Dictionary<string, string> { { "en", "Red" }, { "fr", "Rouge" }, { "es", "Rojo" }, { "pt", "Vermelho" } } }
            }
        };
        this["green yellow red"] = this["greenyellowred"];
        this["vertjaunerouge"] = this["greenyellowred"];
        this["vert jaune rouge"] = this["greenyellowred"];
        this["verdeamarillorojo"] = this["greenyellowred"];
        this["verde amarillo rojo"] = this["greenyellowred"];
        this["verdeamarelovermelho"] = this["greenyellowred"];
        this["verde amarelo vermelho"] = this["greenyellowred"];
        // Four potato varieties with translated labels.
        this["potatoes"] = () => new State
        {
            Choices = { { "White", "White" }, { "Yellow", "Yellow" }, { "Red", "Red" }, { "Russet", "Russet" } },
            ChoicesTranslations = {
                { "White", new Dictionary<string, string> { { "en", "White" }, { "fr", "Blanc" }, { "es", "Blanca" }, { "pt", "Branca" } } },
                { "Yellow", new Dictionary<string, string> { { "en", "Yellow" }, { "fr", "Jaune" }, { "es", "Amarilla" }, { "pt", "Amarelo" } } },
                { "Red", new Dictionary<string, string> { { "en", "Red" }, { "fr", "Rouge" }, { "es", "Roja" }, { "pt", "Vermelhi" } } },
                { "Russet", new Dictionary<string, string> { { "en", "Russet" }, { "fr", "Russet" }, { "es", "Russet" }, { "pt", "Avermelhado" } } }
            }
        };
        this["patates"] = this["potatoes"];
        this["patatas"] = this["potatoes"];
        this["batatas"] = this["potatoes"];
        // Three severity levels with translated labels.
        this["minormajorcritical"] = () => new State
        {
            Choices = { { "Minor", "Minor" }, { "Major", "Major" }, { "Critical", "Critical" } },
            ChoicesTranslations = {
                { "Minor", new Dictionary<string, string> { { "en", "Minor" }, { "fr", "Mineur" }, { "es", "Menor" }, { "pt", "Menor" } } },
                { "Major", new Dictionary<string, string> { { "en", "Major" }, { "fr", "Majeur" }, { "es", "Serio" }, { "pt", "Maior" } } },
                { "Critical", new Dictionary<string, string> { { "en", "Critical" }, { "fr", "Critique" }, { "es", "Critico" }, { "pt", "Critico" } } }
            }
        };
        this["minor major critical"] = this["minormajorcritical"];
        this["mineurmajeurcritique"] = this["minormajorcritical"];
        this["mineur majeur critique"] = this["minormajorcritical"];
        this["menorseriocritico"] = this["minormajorcritical"];
        this["menor serio critico"] = this["minormajorcritical"];
        this["menormaiorcritico"] = this["minormajorcritical"];
        this["menor maior critico"] = this["minormajorcritical"];
        // Open/Closed with translated labels.
        this["openclosed"] = () => new State
        {
            Choices = { { "Open", "Open" }, { "Closed", "Closed" } },
            ChoicesTranslations = {
                { "Open", new Dictionary<string, string> { { "en", "Open" }, { "fr", "Ouvert" }, { "es", "Abierto" }, { "pt", "Aberto" } } },
                { "Closed", new Dictionary<string, string> { { "en", "Closed" }, { "fr", "Fermé" }, { "es", "Cerrado" }, { "pt", "Fechado" } } }
            }
        };
        this["open closed"] = this["openclosed"];
        this["ouvertferme"] = this["openclosed"];
        this["ouvertfermé"] = this["openclosed"];
        this["ouvert fermé"] = this["openclosed"];
        this["ouvert ferme"] = this["openclosed"];
        this["abiertocerrado"] = this["openclosed"];
        this["abierto cerrado"] = this["openclosed"];
        this["abertofechado"] = this["openclosed"];
        this["aberto fechado"] = this["openclosed"];
        // Left/Right with translated labels.
        this["leftright"] = () => new State
        {
            Choices = { { "Left", "Left" }, { "Right", "Right" } },
            ChoicesTranslations = {
                { "Left", new Dictionary<string, string> { { "en", "Left" }, { "fr", "Gauche" }, { "es", "Izquierda" }, { "pt", "Esquerda" } } },
                { "Right", new Dictionary<string, string> { { "en", "Right" }, { "fr", "Droite" }, { "es", "Derecha" }, { "pt", "Direita" } } }
            }
        };
        this["left right"] = this["leftright"];
        this["gauchedroite"] = this["leftright"];
        this["gauche droite"] = this["leftright"];
        this["izquierdaderecha"] = this["leftright"];
        this["izquierda derecha"] = this["leftright"];
        this["esquerdadireita"] = this["leftright"];
        this["esquerda direita"] = this["leftright"];
        // The spaced aliases with capitals, such as "Internal External", are stored lowercase, as
        // "internal external".
        this["internalexternal"] = () => new State { 
            Choices = { { "Internal", "Internal" }, { "External", "External" } },
            ChoicesTranslations = {
                { "Internal", new Dictionary<string, string> { { "en", "Internal" }, { "fr", "Interne" }, { "es", "Interno" }, { "pt", "Interno" } } },
                { "External", new Dictionary<string, string> { { "en", "External" }, { "fr", "Externe" }, { "es", "Externo" }, { "pt", "Externo" } } }
            }
        };
        this["Internal External"] = this["internalexternal"];
        this["interneexterne"] = this["internalexternal"];
        this["Interne Externe"] = this["internalexternal"];
        this["internoexterno"] = this["internalexternal"];
        this["Interno Externo"] = this["internalexternal"];
        // Before/After with translated labels and accented and plain aliases.
        this["beforeafter"] = () => new State
        {
            Choices = { { "Before", "Before" }, { "After", "After" } },
            ChoicesTranslations = {
                { "Before", new Dictionary<string, string> { { "en", "Before" }, { "fr", "Avant" }, { "es", "Antes" }, { "pt", "Antes" } } },
                { "After", new Dictionary<string, string> { { "en", "After" }, { "fr", "Après" }, { "es", "Después" }, { "pt", "Depois" } } }
            }
        };
        this["before after"] = this["beforeafter"];
        this["avant après"] = this["beforeafter"];
        this["avantaprès"] = this["beforeafter"];
        this["avant apres"] = this["beforeafter"];
        this["avantapres"] = this["beforeafter"];
        this["antes después"] = this["beforeafter"];
        this["antesdespués"] = this["beforeafter"];
        this["antes despues"] = this["beforeafter"];
        this["antesdespues"] = this["beforeafter"];
        this["antes depois"] = this["beforeafter"];
        this["antesdepois"] = this["beforeafter"];
        // Good/Bad with translated labels.
        this["goodbad"] = () => new State
        {
            Choices = { { "Good", "Good" }, { "Bad", "Bad" } },
            ChoicesTranslations = {
                { "Good", new Dictionary<string, string> { { "en", "Good" }, { "fr", "Bon" }, { "es", "Bueno" }, { "pt", "Bom" } } },
                { "Bad", new Dictionary<string, string> { { "en", "Bad" }, { "fr", "Mauvais" }, { "es", "Malo" }, { "pt", "Ruim" } } }
            }
        };
        this["good bad"] = this["goodbad"];
        this["bonmauvais"] = this["goodbad"];
        this["bon mauvais"] = this["goodbad"];
        this["buenomalo"] = this["goodbad"];
        this["bueno malo"] = this["goodbad"];
        this["bomruim"] = this["goodbad"];
        this["bom ruim"] = this["goodbad"];
        // Correct/Incorrect is the last default registered.
        this["correctincorrect"] = () => new State
        {
            Choices = { { "Correct", "Correct" }, { "Incorrect", "Incorrect" } },
            ChoicesTranslations = {
                { "Correct", new Dictionary<string, string> { { "en", "Correct" }, { "fr", "Correct" }, { "es", "Correcto" }, { "pt", "Correto" } } },
                { "Incorrect", new Dictionary<string, string> { { "en", "Incorrect" }, { "fr", "Incorrect" }, { "es", "Incorrecto" }, { "pt", "Incorreto" } } }
            }
        };
        this["correct incorrect"] = this["correctincorrect"];
        this["correctoincorrecto"] = this["correctincorrect"];
        this["correcto incorrecto"] = this["correctincorrect"];
        this["corretoincorreto"] = this["correctincorrect"];
        this["correto incorreto"] = this["correctincorrect"];
    }
}
