/*
 * Recognises the fixed keywords of the rule language, with English, French, Spanish and Portuguese
 * spellings side by side. Most predicates take one word, lower it with ToLowerInvariant and
 * compare it to a fixed set. GreaterThan, LesserThan, Modified and Not work on an array instead:
 * they look at words from its start and report through an out value how many words the match used,
 * so the caller can skip past the operator and read what follows. Readonly and IgnoreNA take the
 * current word and the next one and say whether both were consumed.
 */
using System.Linq;

namespace Obberio.Nest
{
    internal static class Is
    {
        /// <summary>
        /// "es" is also one of the words Esta accepts, so it can satisfy both checks.
        /// </summary>
        public static bool IS(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "is" || keyword == "est" || keyword == "es" || keyword == "é";
        }

        /// <summary>
        /// Red also covers "invalid". Autofill, AutoincrementIdUpdate and ListIdUpdate end an ID at
        /// any word accepted here.
        /// </summary>
        public static bool Red(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "red" || keyword == "rouge" || keyword == "rojo" || keyword == "invalid" ||
                   keyword == "invalide" || keyword == "inválido";
        }

        /// <summary>
        /// Modifiers uses this to stop a hide word that is followed by a condition from being taken
        /// as the Hidden modifier.
        /// </summary>
        public static bool When(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "when" || keyword == "lorsque" || keyword == "quand" || keyword == "cuando" ||
                   keyword == "quando";
        }

        /// <summary>
        /// Another word that ends an ID in the clause parsers of this code.
        /// </summary>
        public static bool Must(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "must" || keyword == "doit" || keyword == "debe" || keyword == "deve";
        }

        public static bool Be(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "be" || keyword == "etre" || keyword == "être" || keyword == "ser" || keyword == "estar";
        }

        /// <summary>
        /// Entries that contain a space, such as "not applicable" or "não aplicável", can only
        /// match when the caller passes the whole phrase as one string.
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

        /// <summary>
        /// First of the four words Autofill.Parse requires.
        /// </summary>
        public static bool Fills(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "fills" || keyword == "remplit" || keyword == "rempli" || keyword == "llenar" ||
                   keyword == "preenche";
        }

        /// <summary>
        /// Accepts both the noun and past-participle forms. AutoincrementIdUpdate.Parse needs one
        /// of them as its first word.
        /// </summary>
        public static bool Increment(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "increment" || keyword == "incremented" || keyword == "incrément" ||
                   keyword == "incrémenté" || keyword == "incrementado" || keyword == "incremento";
        }

        /// <summary>
        /// Second word of an autofill clause. Words for "table" are accepted as well as words for
        /// grid.
        /// </summary>
        public static bool Grid(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "grid" || keyword == "table" || keyword == "grille" || keyword == "tableau" ||
                   keyword == "tabla" || keyword == "matriz" || keyword == "grade" || keyword == "tabela";
        }

        /// <summary>
        /// From and With are interchangeable as the third word of an autofill clause.
        /// </summary>
        public static bool From(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "from" || keyword == "de";
        }

        /// <summary>
        /// "con" is accepted here and also by By. Its meaning therefore depends on which check a
        /// parser makes at that position: in ListIdUpdate.Parse it passes as By in the second slot
        /// and starts the target after the ID.
        /// </summary>
        public static bool With(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "with" || keyword == "avec" || keyword == "con" || keyword == "com";
        }

        /// <summary>
        /// Shares "modifié", "modifie" and "modifier" with Modified, so those words pass both
        /// checks.
        /// </summary>
        public static bool Updated(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "updated" || keyword == "modifié" || keyword == "modifie" || keyword == "modifier" ||
                   keyword == "modificar" || keyword == "actualizado" || keyword == "atualizado";
        }


        public static bool By(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "by" || keyword == "par" || keyword == "por" || keyword == "con";
        }

        /// <summary>
        /// Accepts words for label and for instruction alike.
        /// </summary>
        public static bool Label(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "label" || keyword == "instruction" || keyword == "étiquette" || keyword == "etiquette" ||
                   keyword == "instrucción" || keyword == "instruccion" || keyword == "etiqueta";
        }

        /// <summary>
        /// Returns true when the array starts with a greater-than operator. nextIndex is set to the
        /// first word after the operator, and orEqual is set for the inclusive forms. Two words are
        /// required even for a bare symbol, so the operator can never be the last word; on failure
        /// nextIndex stays -1.
        /// </summary>
        public static bool GreaterThan(string[] keywords, out bool orEqual, out int nextIndex)
        {
            nextIndex = -1;
            orEqual = false;
            if (keywords.Length < 2)
            {
                return false;
            }

            var first = keywords[0].ToLowerInvariant();
            if (first == ">")
            {
                nextIndex = 1;
                return true;
            }
            if (first == ">=" || first == "≥")
            {
                nextIndex = 1;
                orEqual = true;
                return true;
            }

            // Every worded form needs a third word, so a two-word array can only match a symbol.
            if (keywords.Length < 3)
            {
                return false;
            }
            var second = keywords[1].ToLowerInvariant();

            if (first == "greater" && second == "than")
            {
                nextIndex = 2;
                // Length > 5 demands a word after "to". ["greater","than","or","equal","to","10"]
                // gives nextIndex 5, pointing at "10". The same five words without "10" keep the
                // strict meaning, with nextIndex 2.
                if (keywords.Length > 5)
                {
                    if (keywords[2].ToLowerInvariant() == "or" && keywords[3].ToLowerInvariant() == "equal" &&
                        keywords[4].ToLowerInvariant() == "to")
                    {
                        nextIndex = 5;
                        orEqual = true;
                    }
                }
                return true;
            }
            // Spanish forms are "mayor que", optionally followed by "o igual a", and "mayor o
            // igual que". Any other second word rejects the match.
            if (first == "mayor")
            {
                if (second == "que")
                {
                    nextIndex = 2;
                    if (keywords.Length > 5)
                    {
                        if (keywords[2].ToLowerInvariant() == "o" && keywords[3].ToLowerInvariant() == "igual" &&
                            keywords[4].ToLowerInvariant() == "a")
                        {
                            orEqual = true;
                            nextIndex = 5;
                        }
                    }
                }
                else if (second == "o")
                {
                    // "mayor o igual que" needs a word after "que" (Length > 4), so nextIndex 4
                    // always points at an existing word.
                    if (keywords.Length > 4 && keywords[2].ToLowerInvariant() == "igual" &&
                        keywords[3].ToLowerInvariant() == "que")
                    {
                        nextIndex = 4;
                        orEqual = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            // "plus grand" must be followed by "que", by "ou égal à", or by both, and offset moves
            // the inclusive check past an optional "que". For "plus grand que ou égal à 5", offset
            // is 1, words 3 to 5 match and nextIndex becomes 6.
            if (first == "plus" && second == "grand")
            {
                var offset = 0;
                if (keywords[2].ToLowerInvariant() == "que")
                {
                    offset = 1;
                    nextIndex = 3;
                }
                if (keywords.Length > 5 + offset &&
                    keywords[2 + offset].ToLowerInvariant() == "ou" &&
                    keywords[3 + offset].ToLowerInvariant() == "égal" &&
                    (keywords[4 + offset].ToLowerInvariant() == "à" ||
                     keywords[4 + offset].ToLowerInvariant() == "a"))
                {
                    orEqual = true;
                    nextIndex = 5 + offset;
                }
                else if (offset == 0)
                {
                    // Without "que", only the inclusive form is accepted.
                    return false;
                }

                return true;
            }
            // Portuguese forms are "maior que", optionally followed by "ou igual a", and "maior ou
            // igual que", with the same length rules as the Spanish branch.
            if (first == "maior")
            {
                if (second == "que")
                {
                    nextIndex = 2;
                    if (keywords.Length > 5)
                    {
                        if (keywords[2].ToLowerInvariant() == "ou" && keywords[3].ToLowerInvariant() == "igual" &&
                            keywords[4].ToLowerInvariant() == "a")
                        {
                            orEqual = true;
                            nextIndex = 5;
                        }
                    }
                }
                else if (second == "ou")
                {
                    if (keywords.Length > 4 && keywords[2].ToLowerInvariant() == "igual" &&
                        keywords[3].ToLowerInvariant() == "que")
                    {
                        nextIndex = 4;
                        orEqual = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Less-than counterpart of GreaterThan, with the same meaning for nextIndex and orEqual
        /// and the same minimum lengths.
        /// </summary>
        public static bool LesserThan(string[] keywords, out bool orEqual, out int nextIndex)
        {
            nextIndex = -1;
            orEqual = false;
            if (keywords.Length < 2)
            {
                return false;
            }

            var first = keywords[0].ToLowerInvariant();
            if (first == "<")
            {
                nextIndex = 1;
                return true;
            }
            if (first == "<=" || first == "≤")
            {
                nextIndex = 1;
                orEqual = true;
                return true;
            }

            if (keywords.Length < 3)
            {
                return false;
            }

            var second = keywords[1].ToLowerInvariant();
            if (first == "lesser" && second == "than")
            {
                nextIndex = 2;
                if (keywords.Length > 5)
                {
                    if (keywords[2].ToLowerInvariant() == "or" && keywords[3].ToLowerInvariant() == "equal" &&
                        keywords[4].ToLowerInvariant() == "to")
                    {
                        nextIndex = 5;
                        orEqual = true;
                    }
                }
                return true;
            }
            if (first == "menor")
            {
                if (second == "que")
                {
                    nextIndex = 2;
                    if (keywords.Length > 5)
                    {
                        // "menor" accepts both "o" and "ou", so this one branch covers the Spanish
                        // and Portuguese spellings.
                        if ((keywords[2].ToLowerInvariant() == "o" || keywords[2].ToLowerInvariant() == "ou") &&
                            keywords[3].ToLowerInvariant() == "igual" &&
                            keywords[4].ToLowerInvariant() == "a")
                        {
                            orEqual = true;
                            nextIndex = 5;
                        }
                    }
                }
                else if (second == "o" || second == "ou")
                {
                    if (keywords.Length > 4 && keywords[2].ToLowerInvariant() == "igual" &&
                        keywords[3].ToLowerInvariant() == "que")
                    {
                        nextIndex = 4;
                        orEqual = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            // Same "que" and "ou égal à" rules as "plus grand", including the rejection of a bare
            // "plus petit".
            if (first == "plus" && second == "petit")
            {
                var offset = 0;
                if (keywords[2].ToLowerInvariant() == "que")
                {
                    offset = 1;
                    nextIndex = 3;
                }
                if (keywords.Length > 5 + offset &&
                    keywords[2 + offset].ToLowerInvariant() == "ou" &&
                    keywords[3 + offset].ToLowerInvariant() == "égal" &&
                    (keywords[4 + offset].ToLowerInvariant() == "à" ||
                     keywords[4 + offset].ToLowerInvariant() == "a"))
                {
                    orEqual = true;
                    nextIndex = 5 + offset;
                }
                else if (offset == 0)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Array form: nextIndex is 1 when the first word is a modified keyword and -1 otherwise,
        /// including for an empty array.
        /// </summary>
        public static bool Modified(string[] keywords, out int nextIndex)
        {
            nextIndex = -1;
            if (keywords.Length < 1)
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

        public static bool Modified(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "modified" || keyword == "modifié" || keyword == "modifiée" || keyword == "modifie" ||
                   keyword == "modifiee" || keyword == "modifier" || keyword == "modificado";
        }

        /// <summary>
        /// Words for "today" count the same as "now".
        /// </summary>
        public static bool Now(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "now" || keyword == "maintenant" || keyword == "today" || keyword == "aujourd'hui" ||
                   keyword == "aujourdhui" || keyword == "ahora" || keyword == "hoy" || keyword == "agora" ||
                   keyword == "hoje";
        }

        /// <summary>
        /// Between, And and Or compare the word exactly as given, without lowering it, so "Entre"
        /// or "And" do not match.
        /// </summary>
        public static bool Between(string keyword)
        {
            return keyword == "between" || keyword == "entre";
        }

        /// <summary>
        /// The single letters "y" and "e" count as "and".
        /// </summary>
        public static bool And(string keyword)
        {
            return keyword == "and" || keyword == "et" || keyword == "y" || keyword == "e";
        }

        public static bool Or(string keyword)
        {
            return keyword == "or" || keyword == "ou" || keyword == "o";
        }

        public static bool Empty(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "empty" || keyword == "vide" || keyword == "vacío" || keyword == "vació" ||
                   keyword == "vacio" || keyword == "vazio";
        }

        /// <summary>
        /// "si" is also accepted by IgnoreNaEnabler, so the same word can answer both checks.
        /// </summary>
        public static bool If(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "if" || keyword == "si" || keyword == "se";
        }

        /// <summary>
        /// Another stop word for IDs in the clause parsers.
        /// </summary>
        public static bool Set(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "set" || keyword == "mettre" || keyword == "programmer" || keyword == "hacer" ||
                   keyword == "programa" || keyword == "configure" || keyword == "definir";
        }

        public static bool Optional(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "optional" || keyword == "optionnel" || keyword == "opcional";
        }

        /// <summary>
        /// Recognises read-only written as one word or as two. usedTwoKeywords is true only for the
        /// two-word spellings, which tells the caller to skip the second word as well. Both words
        /// are lowered, so neither may be null; Modifiers passes an empty string when there is no
        /// second word.
        /// </summary>
        public static bool Readonly(string firstWord, string secondWord, out bool usedTwoKeywords)
        {
            firstWord = firstWord.ToLowerInvariant();
            secondWord = secondWord.ToLowerInvariant();
            usedTwoKeywords = ((firstWord == "read" && secondWord == "only") || (firstWord == "lecture" && secondWord == "seule") ||
                               (firstWord == "solo" && secondWord == "lectura") || (firstWord == "sólo" && secondWord == "lectura"));

            return firstWord == "readonly" || firstWord == "lectureseule" || firstWord == "sololectura" ||
                   firstWord == "sólolectura" || usedTwoKeywords;
        }

        /// <summary>
        /// A case-sensitive prefix test, so only lower-case names count. Any text may follow the
        /// prefix, such as an opening parenthesis.
        /// </summary>
        public static bool StartingWithRoundDownOrRoundUp(string word)
        {
            return word.StartsWith("rounddown") || word.StartsWith("roundup") || word.StartsWith("arrondiinf") ||
                   word.StartsWith("arrondisup") || word.StartsWith("redondearmenos") || word.StartsWith("redondearmas")
                   || word.StartsWith("redondeadobaja") || word.StartsWith("redondeadoarriba");
        }

        /// <summary>
        /// Same one-or-two-word scheme as Readonly, where the second word must be "na".
        /// </summary>
        public static bool IgnoreNA(string firstWord, string secondWord, out bool usedTwoKeywords)
        {
            firstWord = firstWord.ToLowerInvariant();
            secondWord = secondWord.ToLowerInvariant();
            usedTwoKeywords = ((firstWord == "ignore" && secondWord == "na") || (firstWord == "ignorer" && secondWord == "na") || 
                               (firstWord == "ignorar" && secondWord == "na") || (firstWord == "desatender" && secondWord == "na"));

            return firstWord == "ignorena" || firstWord == "ignorerna" || firstWord == "ignorarna" ||
                   firstWord == "desatenderna" || usedTwoKeywords;
        }

        /// <summary>
        /// Values that switch ignoring NA on: "0", "na=0" or a yes word.
        /// </summary>
        public static bool IgnoreNaEnabler(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "0" || keyword == "na=0" || keyword == "oui" || keyword == "yes" || keyword == "si" ||
                   keyword == "sim";
        }

        /// <summary>
        /// Words for sticky, freeze and fixed are all treated alike.
        /// </summary>
        public static bool Sticky(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "sticky" || keyword == "freeze" || keyword == "fixed" || keyword == "fixe" ||
                   keyword == "figé" || keyword == "figée" || keyword == "congelar" || keyword == "inmovilizar" ||
                   keyword == "fixo";
        }

        /// <summary>
        /// Accepts both the verb and the past-participle forms of hide.
        /// </summary>
        public static bool Hide(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "hidden" || keyword == "hide" || keyword == "cacher" || keyword == "cachée" ||
                   keyword == "caché" || keyword == "cache" || keyword == "oculta" || keyword == "oculto" ||
                   keyword == "ocultar";
        }

        public static bool Unhide(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "unhide" || keyword == "unhidden" || keyword == "show" || keyword == "décacher" ||
                   keyword == "décachée" || keyword == "decachee" || keyword == "décaché" || keyword == "decache" ||
                   keyword == "afficher" || keyword == "affichée" || keyword == "affiché" || keyword == "montrer" ||
                   keyword == "montrée" || keyword == "montree" || keyword == "montré" || keyword == "montre" ||
                   keyword == "revelar" || keyword == "mostrar" || keyword == "exibir";
        }

        public static bool Checked(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "checked" || keyword == "coché" || keyword == "coche" || keyword == "verificado" ||
                   keyword == "activado";
        }

        public static bool Unchecked(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "unchecked" || keyword == "décoché" || keyword == "décoche" || keyword == "decoché" ||
                   keyword == "decoche" || keyword == "sinverification" || keyword == "sin verification" ||
                   keyword == "desactivado" || keyword == "não verificado" || keyword == "nãoverificado" ||
                   keyword == "nao verificado" || keyword == "naoverificado";
        }

        /// <summary>
        /// Each footer position is a single joined word in each language.
        /// </summary>
        public static bool FooterLeft(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "footerleft" || keyword == "pieddepagegauche" || keyword == "piedepaginaizquierdo" ||
                   keyword == "rodapéesquerdo";
        }

        public static bool FooterCenter(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "footercenter" || keyword == "pieddepagecentre" || keyword == "piedepaginacentral" ||
                   keyword == "rodapécentro";
        }

        public static bool FooterRight(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "footerright" || keyword == "pieddepagedroit" || keyword == "piedepaginaderecho" ||
                   keyword == "rodapédireito";
        }
        
        /// <summary>
        /// Returns true with skipCount 1 for "not" or "pas", or with skipCount 2 when a No word is
        /// followed by an Esta word, as in "no está". On failure skipCount stays -1.
        /// </summary>
        internal static bool Not(string[] keywords, out int skipCount)
        {
            skipCount = -1;
            if (keywords.Length < 1)
            {
                return false;
            }

            var first = keywords[0].ToLowerInvariant();
            if (first == "not" || first == "pas")
            {
                skipCount = 1;
                return true;
            }

            if (keywords.Length < 2)
            {
                return false;
            }

            var second = keywords[1].ToLowerInvariant();
            if (No(first) && Esta(second))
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


        /// <summary>
        /// Two-word entries such as "por hora" only match when they are passed as one string.
        /// </summary>
        internal static bool Hourly(string keyword)
        {
            keyword = keyword.ToLowerInvariant();
            return keyword == "hourly" || keyword == "par heure" || keyword == "hora" || keyword == "por hora";
        }
    }
}
