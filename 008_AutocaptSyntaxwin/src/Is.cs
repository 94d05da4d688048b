/*
 * Recognises the keywords of a rule language written in English, French, Spanish or Portuguese,
 * with one static predicate per concept. Single-word predicates lowercase the token with the
 * invariant culture and compare the whole token against a fixed list of spellings. Accents
 * therefore count, and where both are accepted the accented and plain forms are listed separately.
 * Phrase predicates (GreaterThan, LesserThan, Modified on an array, Not) read a token array that
 * starts at the candidate and report, through an out index or count, how many tokens the phrase
 * used so the caller can skip them. Two-word predicates report whether the second word was
 * consumed, and no state is kept between calls.
 */
using System;
using System.Linq;

namespace Obberio.Nest
{
    /// <summary>
    /// Some spellings belong to more than one predicate: "con" (With and By), "es" (IS and Esta),
    /// "si" (If and IgnoreNaEnabler), "y" (And and ChartYParameter), "modifier" (Updated and
    /// Modified) and "o" (Or and the Spanish comparison phrases). Which meaning wins depends on the
    /// order in which callers test them. Every method calls a member on its arguments before
    /// comparing, so a null token or array throws instead of returning false.
    /// </summary>
    internal static class Is 
    {
        /// <summary>
        /// "es" also satisfies Esta, which Not uses for the two-word Spanish negation "no es".
        /// </summary>
        public static bool IS(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "is" ||
                keyword == "est" ||
                keyword == "es" ||
                keyword == "é";
        }

        /// <summary>
        /// Words for "invalid" are accepted alongside the colour words, so either kind of word
        /// gives the same true result.
        /// </summary>
        public static bool Red(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "red" ||
                keyword == "rouge" ||
                keyword == "rojo" ||
                keyword == "invalid" || 
                keyword == "invalide" ||
                keyword == "inválido";
        }

        public static bool When (string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "when" ||
                   keyword == "lorsque" ||
                   keyword == "quand" ||
                   keyword == "cuando" ||
                   keyword == "quando";
        }

        public static bool Must(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "must" ||
                    keyword == "doit" ||
                    keyword == "debe" ||
                    keyword == "deve" ;
        }

        public static bool Be(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "be" ||
                keyword == "etre" ||
                keyword == "être" ||
                keyword == "ser" ||
                keyword == "estar";
        }

        /// <summary>
        /// Entries that contain a space, such as "not applicable" or "não aplicável", only match
        /// when the caller passes a string that still holds that space, not a single space-split
        /// token. The hyphenated and joined spellings cover the same phrase written as one token.
        /// </summary>
        public static bool NA(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "na" ||
                keyword == "n/a" ||
                keyword == "nan" ||
                keyword == "non applicable" ||
                keyword == "non-applicable" ||
                keyword == "nonapplicable" ||
                keyword == "not applicable" ||
                keyword == "not-applicable" ||
                keyword == "notapplicable" ||
                keyword == "no aplicable" ||
                keyword == "no-aplicable" ||
                keyword == "noaplicable" ||
                keyword == "não aplicável" ||
                keyword == "nãoaplicável" ||
                keyword == "nao aplicavel" ||
                keyword == "naoaplicavel";
        }

        public static bool Fills(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "fills" ||
                keyword == "remplit" ||
                keyword == "rempli" ||
                keyword == "llenar" ||
                keyword == "preenche";
        }

        public static bool Increment(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "increment" ||
                keyword == "incremented" ||
                keyword == "incrément" ||
                keyword == "incrémenté" ||
                keyword == "incrementado" ||
                keyword == "incremento";
        }

        /// <summary>
        /// "table" appears once and serves more than one language, so a single token "table" is
        /// enough for a match.
        /// </summary>
        public static bool Grid(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "grid" ||
                keyword == "table" ||
                keyword == "grille" ||
                keyword == "tableau" ||
                keyword == "tabla" ||
                keyword == "matriz" ||
                keyword == "grade" ||
                keyword == "tabela";
        }

        /// <summary>
        /// "de" is the only non-English spelling, and it matches wherever a caller asks for From.
        /// </summary>
        public static bool From(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "from" ||
                keyword == "de";
        }

        /// <summary>
        /// "con" is accepted here and also by By, so a caller testing both on the same token gets
        /// true from each.
        /// </summary>
        public static bool With(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "with" ||
                keyword == "avec" ||
                keyword == "con" ||
                keyword == "com";
        }

        public static bool Updated(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "updated" ||
                keyword == "modifié" ||
                keyword == "modifie" ||
                keyword == "modifier" ||
                keyword == "modificar" ||
                keyword == "actualizado" ||
                keyword == "atualizado";
        }


        /// <summary>
        /// Shares "con" with With, as noted above.
        /// </summary>
        public static bool By(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "by" ||
                keyword == "par" ||
                keyword == "por" ||
                keyword == "con";
        }

        /// <summary>
        /// "instruction" is accepted alongside "label", so either word starts a label.
        /// </summary>
        public static bool Label(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "label" ||
                keyword == "instruction" ||
                keyword == "étiquette" ||
                keyword == "etiquette" ||
                keyword == "instrucción" ||
                keyword == "instruccion" ||
                keyword == "etiqueta";
        }

        /// <summary>
        /// Tries to read a "greater than" phrase at the start of keywords. On a match it returns
        /// true, sets nextIndex to the index of the first token after the phrase (normally the
        /// compared value) and sets orEqual to whether the phrase included equality. On false,
        /// nextIndex stays -1 and orEqual stays false. Example: ["mayor", "o", "igual", "que",
        /// "10"] gives true, orEqual true and nextIndex 4, so keywords[4] is "10".
        /// </summary>
        public static bool GreaterThan(
            string[] keywords, out bool orEqual, out int nextIndex)
        {
            nextIndex = -1;
            orEqual = false;
            // Even the one-token symbol forms need a second token, so a bare ">" with nothing
            // after it is rejected.
            if(keywords.Length < 2)
            { 
                return false; 
            }

            var firstWord = keywords[0].ToLowerInvariant();
            //Symbol format
            // >
            // >=
            //English format
            // greater than
            // greater than or equal to

            if(firstWord == ">")
            {
                nextIndex = 1;
                return true;
            }
            // "≥" is treated the same as ">=", and both use one token.
            if(firstWord == ">=" || firstWord == "≥")
            {
                nextIndex = 1;
                orEqual = true;
                return true;
            }

            // Every word form needs at least two words plus a token after them, which is why three
            // tokens are required before secondWord is read.
            if (keywords.Length < 3)
            { 
                return false; 
            }

            var secondWord = keywords[1].ToLowerInvariant();

            if (firstWord == "greater" && secondWord == "than")
            {
                nextIndex = 2;
                // The equality words are only taken when five tokens are present plus at least one
                // after them; otherwise the plain form with nextIndex 2 is kept. Example:
                // ["greater", "than", "or", "equal", "to", "3"] gives nextIndex 5 and orEqual
                // true.
                if(keywords.Length > 5
                    && keywords[2].ToLowerInvariant() == "or"
                    && keywords[3].ToLowerInvariant() == "equal"
                    && keywords[4].ToLowerInvariant() == "to"
                    )
                {
                    nextIndex = 5;
                    orEqual = true;
                }
                return true;
            }

            //Spanish format
            // mayor que
            // mayor que o igual a
            // mayor o igual que

            if (firstWord == "mayor" )
            {
                // Spanish accepts equality either after "que" ("mayor que o igual a") or before it
                // ("mayor o igual que"). The second layout is four tokens long, so nextIndex
                // becomes 4.
                if(secondWord == "que")
                {
                    nextIndex = 2;
                    if (keywords.Length > 5
                        && keywords[2].ToLowerInvariant() == "o"
                        && keywords[3].ToLowerInvariant() == "igual"
                        && keywords[4].ToLowerInvariant() == "a"
                        )
                    {
                        orEqual = true;
                        nextIndex = 5;
                    }
                }
                else if(secondWord == "o"
                        && keywords.Length > 4
                        && keywords[2].ToLowerInvariant() == "igual"
                        && keywords[3].ToLowerInvariant() == "que")
                {
                    nextIndex = 4;
                    orEqual = true;
                }
                else
                {
                    // "mayor" followed by any other word returns false at once, without trying the
                    // remaining languages.
                    return false;
                }

                return true;
            }


            // French
            // plus grand que
            // plus grand que ou égal à
            // plus grand que ou égal a
            // plus grand ou égal à
            // plus grand ou égal a

            if (firstWord == "plus" && secondWord =="grand")
            {
                //Que is optional
                int additionalIndex = 0;
                // Reading keywords[2] cannot go out of range here because arrays shorter than
                // three were already rejected. additionalIndex shifts every later position by one
                // when "que" is present. For example, "plus grand que ou égal à 7" gives orEqual
                // true and nextIndex 6, while "plus grand ou égal a 7" gives nextIndex 5.
                if (keywords[2].ToLowerInvariant() == "que")
                {
                    additionalIndex = 1;
                    nextIndex = 3;
                }

                if(keywords.Length > 5 + additionalIndex
                    && keywords[2 + additionalIndex].ToLowerInvariant() == "ou"
                    && keywords[3 + additionalIndex].ToLowerInvariant() == "égal"
                    && (keywords[4 + additionalIndex].ToLowerInvariant() == "à"
                        || keywords[4 + additionalIndex].ToLowerInvariant() == "a"))
                {
                    orEqual = true;
                    nextIndex = 5 + additionalIndex;
                }    
                else if(additionalIndex == 0)
                {
                    // Without "que", "plus grand" is only accepted when the equality words follow,
                    // so "plus grand 7" returns false.
                    return false;
                }

                return true;
            }

            //Portuguese
            if (firstWord == "maior")
            {
                // Portuguese uses the same two layouts as Spanish with "ou" in place of "o":
                // "maior que ou igual a" and "maior ou igual que".
                if (secondWord == "que")
                {
                    nextIndex = 2;
                    if (keywords.Length > 5
                        && keywords[2].ToLowerInvariant() == "ou"
                        && keywords[3].ToLowerInvariant() == "igual"
                        && keywords[4].ToLowerInvariant() == "a"
                        )
                    {
                        orEqual = true;
                        nextIndex = 5;
                    }
                }
                else if (secondWord == "ou"
                        && keywords.Length > 4
                        && keywords[2].ToLowerInvariant() == "igual"
                        && keywords[3].ToLowerInvariant() == "que")
                {
                    nextIndex = 4;
                    orEqual = true;
                }
                else
                {
                    return false;
                }

                return true;
            }

            // No language matched, so nextIndex is still -1.
            return false;
        }

        /// <summary>
        /// Same contract, length rules and token layouts as GreaterThan, for "&lt;", "&lt;=", "≤",
        /// "lesser than", "menor" and "plus petit". Example: ["&lt;=", "4"] gives true, orEqual
        /// true and nextIndex 1.
        /// </summary>
        public static bool LesserThan(
            string[] keywords, out bool orEqual, out int nextIndex)
        {
            nextIndex = -1;
            orEqual = false;
            if (keywords.Length < 2)
            {
                return false;
            }

            var firstWord = keywords[0].ToLowerInvariant();
            //Symbol format
            // <
            // <=
            //English format
            // lesser than
            // lesser than or equal to

            if (firstWord == "<")
            {
                nextIndex = 1;
                return true;
            }
            if (firstWord == "<=" || firstWord == "≤")
            {
                nextIndex = 1;
                orEqual = true;
                return true;
            }

            if (keywords.Length < 3)
            { 
                return false; 
            }

            var secondWord = keywords[1].ToLowerInvariant();

            if (firstWord == "lesser" && secondWord == "than")
            {
                nextIndex = 2;
                if (keywords.Length > 5
                    && keywords[2].ToLowerInvariant() == "or"
                    && keywords[3].ToLowerInvariant() == "equal"
                    && keywords[4].ToLowerInvariant() == "to"
                    )
                {
                    nextIndex = 5;
                    orEqual = true;
                }
                return true;
            }

            //Spanish and Portuguese format
            // menor que
            // menor que o igual a
            // menor o igual que
            // menor que ou igual a
            // menor ou igual que

            if (firstWord == "menor")
            {
                // One "menor" branch serves both Spanish and Portuguese by accepting either "o" or
                // "ou" as the joining word. That is why this method has no separate Portuguese
                // branch, unlike GreaterThan.
                if (secondWord == "que")
                {
                    nextIndex = 2;
                    if (keywords.Length > 5
                        && (keywords[2].ToLowerInvariant() == "o" || keywords[2].ToLowerInvariant() == "ou")
                        && keywords[3].ToLowerInvariant() == "igual"
                        && keywords[4].ToLowerInvariant() == "a"
                        )
                    {
                        orEqual = true;
                        nextIndex = 5;
                    }
                }
                else if ((secondWord == "o" || secondWord == "ou")
                        && keywords.Length > 4
                        && keywords[2].ToLowerInvariant() == "igual"
                        && keywords[3].ToLowerInvariant() == "que")
                {
                    nextIndex = 4;
                    orEqual = true;
                }
                else
                {
                    return false;
                }

                return true;
            }

            // French
            // plus petit que
            // plus petit que ou égal à
            // plus petit que ou égal a
            // plus petit ou égal à
            // plus petit ou égal a

            if (firstWord == "plus" && secondWord == "petit")
            {
                //Que is optional
                int additionalIndex = 0;
                // As in the French branch of GreaterThan, "que" is optional: "plus petit que 2"
                // gives nextIndex 3, and "plus petit 2" returns false.
                if (keywords[2].ToLowerInvariant() == "que")
                {
                    additionalIndex = 1;
                    nextIndex = 3;
                }

                if (keywords.Length > 5 + additionalIndex
                    && keywords[2 + additionalIndex].ToLowerInvariant() == "ou"
                    && keywords[3 + additionalIndex].ToLowerInvariant() == "égal"
                    && (keywords[4 + additionalIndex].ToLowerInvariant() == "à"
                        || keywords[4 + additionalIndex].ToLowerInvariant() == "a"))
                {
                    orEqual = true;
                    nextIndex = 5 + additionalIndex;
                }
                else if (additionalIndex == 0)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The phrase is a single token, so a match always sets nextIndex to 1; an empty array
        /// returns false with nextIndex -1.
        /// </summary>
        public static bool Modified(string[] keywords, out int nextIndex)
        {
            nextIndex = -1;
            if(keywords.Length < 1)
            {
                return false;
            }

            if (Modified(keywords[0]))
            {
                nextIndex = 1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts the masculine and feminine French participles with and without accents.
        /// "modifier" is also accepted by Updated.
        /// </summary>
        public static bool Modified(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "modified" ||
               keyword == "modifié" ||
               keyword == "modifiée" ||
               keyword == "modifie" ||
               keyword == "modifiee" ||
               keyword == "modifier" ||
               keyword == "modificado";
        }

        /// <summary>
        /// Words for "today" are accepted alongside "now", so either gives the same true result.
        /// </summary>
        public static bool Now(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "now" ||
               keyword == "maintenant" ||
               keyword == "today" ||
               keyword == "aujourd'hui" ||
               keyword == "aujourdhui" ||
               keyword == "ahora" ||
               keyword == "hoy" ||
               keyword == "agora" ||
               keyword == "hoje";
        }

        public static bool Between(string keyword) 
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "between" || keyword == "entre";
        }

        //This one is language-agnostic!
        public static bool And(string keyword) 
        {
            // The single letters "y" and "e" are accepted, so a token "y" also matches
            // ChartYParameter.
            keyword = keyword.ToLowerInvariant();
            return keyword == "and" || keyword == "et" || keyword == "y" || keyword == "e";
        }

        public static bool Or (string keyword) 
        {
            // The single letter "o" is the same token the Spanish comparison phrases use as their
            // joining word.
            keyword = keyword.ToLowerInvariant();
            return keyword == "or" || keyword == "ou" || keyword == "o";
        }

        public static bool Empty(string keyword)
        {
            keyword = keyword.ToLowerInvariant();

            // Spanish is listed with the accent on either vowel as well as without one, since
            // matching is exact.
            return keyword == "empty" ||
                keyword == "vide" ||
                keyword == "vacío" ||
                keyword == "vació" ||
                keyword == "vacio" ||
                keyword == "vazio";
        }

        public static bool If(string keyword)
        {
            keyword = keyword.ToLowerInvariant();

            // "si" also returns true from IgnoreNaEnabler.
            return keyword == "if" ||
                keyword == "si" ||
                keyword == "se";
        }

        public static bool Set(string keyword)
        {
            keyword = keyword.ToLowerInvariant();

            return keyword == "set" ||
                keyword == "mettre" ||
                keyword == "programmer" ||
                keyword == "hacer" ||
                keyword == "programa" ||
                keyword == "configure" ||
                keyword == "definir";
        }

        public static bool Copy(string keyword)
        {
            keyword = keyword.ToLowerInvariant();  

            return keyword == "copy" ||
                keyword == "copie" ||
                keyword == "copier" ||
                keyword == "copia" ||
                keyword == "copiar" ||
                keyword == "cópia";
        }

        public static bool Optional(string keyword)
        {
            keyword = keyword.ToLowerInvariant();

            return keyword == "optional" ||
                keyword == "optionnel" ||
                keyword == "opcional";
        }

        /// <summary>
        /// Accepts either a one-token spelling in firstWord or a two-token spelling split across
        /// firstWord and secondWord. usedTwoKeywords tells the caller whether to skip one token or
        /// two. secondWord may be an empty string when no further token exists; that simply fails
        /// the pair tests. Example: ("read", "only") gives true with usedTwoKeywords true, while
        /// ("readonly", "x") gives true with it false.
        /// </summary>
        public static bool Readonly(string firstWord, string secondWord, 
            out bool usedTwoKeywords)
        {
            firstWord = firstWord.ToLowerInvariant();
            secondWord = secondWord.ToLowerInvariant();

            var singleKeyword =  firstWord == "readonly" ||
                firstWord == "lectureseule" ||
                firstWord == "sololectura" ||
                firstWord == "sólolectura" ;

            // No one-token spelling equals the first word of a pair, so usedTwoKeywords is true
            // only when a pair itself matched.
            usedTwoKeywords = 
                (firstWord == "read" && secondWord == "only") ||
                (firstWord == "lecture" && secondWord == "seule") ||
                (firstWord == "solo" && secondWord == "lectura") ||
                (firstWord == "sólo" && secondWord == "lectura");

            return singleKeyword || usedTwoKeywords;
        }

        /// <summary>
        /// Unlike the other predicates, this one does not lowercase and tests a prefix rather than
        /// the whole token. A lowercase token that merely begins with one of these words, such as
        /// "roundup(", matches, while "RoundUp" does not.
        /// </summary>
        public static bool StartingWithRoundDownOrRoundUp(string word)
        {
            return word.StartsWith("rounddown") ||
                    word.StartsWith("roundup") ||
                    word.StartsWith("arrondiinf") ||
                    word.StartsWith("arrondisup") ||
                    word.StartsWith("redondearmenos") ||
                    word.StartsWith("redondearmas") ||
                    word.StartsWith("redondeadobaja") ||
                    word.StartsWith("redondeadoarriba");
        }

        /// <summary>
        /// Same one-or-two-token contract as Readonly. Each pair ends in "na", and each single
        /// spelling is the verb with "na" attached.
        /// </summary>
        public static bool IgnoreNA(string firstWord, string secondWord, 
            out bool usedTwoKeywords)
        {
            firstWord = firstWord.ToLowerInvariant();
            secondWord = secondWord.ToLowerInvariant();

            var singleKeyword = firstWord == "ignorena" || 
                firstWord == "ignorerna" || 
                firstWord == "ignorarna" ||
                firstWord == "desatenderna";

            usedTwoKeywords =
                (firstWord == "ignore" && secondWord == "na") ||
                (firstWord == "ignorer" && secondWord == "na") ||
                (firstWord == "ignorar" && secondWord == "na") ||
                (firstWord == "desatender" && secondWord == "na");

            return singleKeyword || usedTwoKeywords;
        }

        /// <summary>
        /// Tells whether a value switches NA ignoring on: "0", "na=0", or one of the listed
        /// affirmative words.
        /// </summary>
        public static bool IgnoreNaEnabler(string keyword) 
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "0" || 
                keyword == "na=0" ||
                keyword == "oui" ||
                keyword == "yes" ||
                keyword == "si" ||
                keyword == "sim";
        }

        public static bool Sticky(string keyword) 
        {
            keyword = keyword.ToLowerInvariant();

            // "freeze" and "fixed" and their translations count as sticky too.
            return keyword == "sticky" ||
                keyword == "freeze" ||
                keyword == "fixed" ||
                keyword == "fixe" ||
                keyword == "figé" ||
                keyword == "figée" ||
                keyword == "congelar" ||
                keyword == "inmovilizar" ||
                keyword == "fixo";
        }

        public static bool Hide(string keyword) 
        {
            keyword = keyword.ToLowerInvariant();

            // Modifiers.ParseRecursive does not treat a match here as the Hidden flag when the
            // next word satisfies When.
            return keyword == "hidden" ||
                    keyword == "hide" ||
                    keyword == "cacher" ||
                    keyword == "cachée" ||
                    keyword == "caché" ||
                    keyword == "cache" ||
                    keyword == "oculta" ||
                    keyword == "oculto" ||
                    keyword == "ocultar";
        }

        public static bool Unhide(string keyword)
        {
            keyword = keyword.ToLowerInvariant();

            // Words for "show" and "display" are accepted as unhide as well as the direct
            // opposites of hide.
            return keyword == "unhide" ||
                keyword == "unhidden" ||
                keyword == "show" ||
                keyword == "décacher" ||
                keyword == "décachée" ||
                keyword == "decachee" ||
                keyword == "décaché" ||
                keyword == "decache" ||
                keyword == "afficher" ||
                keyword == "affichée" ||
                keyword == "affiché" ||
                keyword == "montrer" ||
                keyword == "montrée" ||
                keyword == "montree" ||
                keyword == "montré" ||
                keyword == "montre" ||
                keyword == "revelar" ||
                keyword == "mostrar" ||
                keyword == "exibir";
        }

        public static bool Checked(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "checked" ||
                keyword == "coché" ||
                keyword == "coche" ||
                keyword == "verificado" ||
                keyword == "activado";
        }

        public static bool Unchecked(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            // The spaced entries such as "sin verification" only match a string that still
            // contains the space.
            return keyword == "unchecked" ||
                keyword == "décoché" ||
                keyword == "décoche" ||
                keyword == "decoché" ||
                keyword == "decoche" ||
                keyword == "sinverification" ||
                keyword == "sin verification" ||
                keyword == "desactivado" ||
                keyword == "não verificado" ||
                keyword == "nãoverificado" ||
                keyword == "nao verificado" ||
                keyword == "naoverificado";
        }

        public static bool AiPrompt(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "aiprompt" ||
                keyword == "commandeia";
        }

        public static bool DisplayedQuestionsSectionDelimiter(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            // A match is a whole section marker wrapped in "##" on both sides. The spelled-out
            // forms with an inner space need the caller to pass the whole marker, not a
            // space-split piece of it.
            return keyword == "##displayedquestions##" ||
                keyword == "##displayedquestion##" ||
                keyword == "##displayed questions##" ||
                keyword == "##displayed question##" ||
                keyword == "##questions##" ||
                keyword == "##question##" ||
                keyword == "##display##" ||
                keyword == "##affichage##" ||
                keyword == "##visualizar##" ||
                keyword == "##pregunta##" || 
                keyword == "##preguntas##" ||
                keyword == "##pergunta##" || 
                keyword == "##perguntas##" ||
                keyword == "##question affichée##" ||
                keyword == "##questionaffichée##" ||
                keyword == "##questions affichées##" ||
                keyword == "##questionsaffichées##" ||
                keyword == "##pregunta visible##" ||
                keyword == "##preguntavisible##" ||
                keyword == "##preguntas visibles##" ||
                keyword == "##preguntasvisibles##" ||
                keyword == "##pergunta visíveis##" ||
                keyword == "##perguntavisíveis##" ||
                keyword == "##perguntas visíveis##" ||
                keyword == "##perguntasvisíveis##";
        }
        public static bool InstructionsSectionDelimiter(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            // Same "##" marker rule as DisplayedQuestionsSectionDelimiter, for the instructions
            // section.
            return keyword == "##instructions##" ||
                keyword == "##instruction##" ||
                keyword == "##prompts##" ||
                keyword == "##prompt##" ||
                keyword == "##commande##" ||
                keyword == "##commandes##" ||
                keyword == "##instrucción##" ||
                keyword == "##instruccion##" ||
                keyword == "##instrucciones##" ||
                keyword == "##instrução##" ||
                keyword == "##instruções##" ||
                keyword == "##instrucao##" ||
                keyword == "##instrucoes##";
        }

        public static bool ChartXParameter(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            // A single letter; the lowercasing lets "X" match as well.
            return keyword == "x";
        }

        public static bool ChartYParameter(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            // "y" is also accepted by And, so the caller's order of tests decides its meaning.
            return keyword == "y";
        }

        public static bool ChartMinParameter(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            // Accented short and long forms are listed separately because matching is exact.
            return keyword == "min" ||
                keyword == "minimum" ||
                keyword == "mín" ||
                keyword == "mínimo";
        }

        public static bool ChartMaxParameter(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "max" ||
                keyword == "maximum" ||
                keyword == "máx" ||
                keyword == "máximo";
        }

        public static bool ChartTargetParameter(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            // "obj" is accepted as a short form.
            return keyword == "target" ||
                keyword == "cible" ||
                keyword == "obj" ||
                keyword == "objetivo";
        }

        public static bool Metadata(string keyword)
        {
            // Only the start of the token is tested, so "METADATA(name" matches after lowercasing.
            // Metadata.Parse then reads from the character after this prefix.
            keyword = keyword.ToLowerInvariant();
            //This checks for the METADATA( keyword.
            return keyword.StartsWith(Obberio.Nest.Metadata.Constants.MetadataPrefix);
        }

        public static bool SuggestedTagsForDocument(string firstWord, 
            string secondWord, out bool usedTwoKeywords)
        {
            firstWord = firstWord.ToLowerInvariant();
            secondWord = secondWord.ToLowerInvariant();

            // Same one-or-two-token contract as Readonly. In the French pairs "tags" comes first,
            // so ("tags", "suggérés") and ("tags", "sugeridas") both count as pairs.
            var singleKeyword = firstWord == "suggestedtags" ||
                firstWord == "tagssuggérés" ||
                firstWord == "tagssuggeres";

            usedTwoKeywords =
                //English
                (firstWord == "suggested" && secondWord == "tags") ||
                //French
                (firstWord == "tags" && secondWord == "suggérés") ||
                (firstWord == "tags" && secondWord == "suggeres") ||
                //Spanish
                (firstWord == "etiquetas" && secondWord == "sugeridas") ||
                //Other
                (firstWord == "tags" && secondWord == "sugeridas");

            return singleKeyword || usedTwoKeywords;
        }

        public static bool FooterLeft(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            // Each footer predicate accepts one compound token per language, with no spaced forms.
            return keyword == "footerleft" ||
                keyword == "pieddepagegauche" ||
                keyword == "piedepaginaizquierdo" ||
                keyword == "rodapéesquerdo" ;
        }

        public static bool FooterCenter(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "footercenter" ||
                keyword == "pieddepagecentre" ||
                keyword == "piedepaginacentral" ||
                keyword == "rodapécentro";
        }

        public static bool FooterRight(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "footerright" ||
                keyword == "pieddepagedroit" ||
                keyword == "piedepaginaderecho" ||
                keyword == "rodapédireito";
        }

        /// <summary>
        /// Reports a negation at the start of keywords and sets skipCount to the number of tokens
        /// it used. ["not", ...] or ["pas", ...] gives 1, and ["no", "es", ...] or ["não", "está",
        /// ...] gives 2. On false, skipCount stays -1.
        /// </summary>
        internal static bool Not(string[] keywords, out int skipCount)
        {
            skipCount = -1;

            if (keywords.Length < 1)
            {
                return false;
            }

            var firstWord = keywords[0].ToLowerInvariant();

            if(firstWord == "not" || firstWord == "pas")
            {
                skipCount = 1;
                return true;
            }

            if (keywords.Length < 2)
            {
                return false;
            }

            var secondWord = keywords[1].ToLowerInvariant();

            // A lone "no" is not a negation; it needs a following Esta word. Any No word pairs
            // with any Esta word, so "no está" and "não es" also match.
            if(No(firstWord) && Esta(secondWord))
            {
                skipCount = 2;
                return true;
            }

            return false;
        }

        internal static bool No(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "no" || keyword == "não";
        }

        internal static bool Esta(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "está" || keyword == "es";
        }

        internal static bool Hourly(string keyword)
        {
            keyword = keyword.ToLowerInvariant();

            // "par heure" and "por hora" contain a space, so they only match a string that still
            // holds it, while "hora" matches as a single token.
            return keyword == "hourly" ||
                keyword == "par heure" ||
                keyword == "hora" ||
                keyword == "por hora";
        }
    }
}
