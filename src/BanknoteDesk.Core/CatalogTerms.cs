/*
 * Translates French catalogue vocabulary for display when English mode is on, and maps displayed
 * English labels back to the stored French names. Country, issuer, period, material and grade
 * names use exact, case-insensitive dictionary lookups. Free text goes through an ordered chain of
 * regex rewrites and then a date conversion. Each forward translation reads the English flag at
 * call time through a host-supplied callback, so switching language needs no reset. The three
 * reverse maps are built from the forward ones when the class initialises, so the order of the
 * static fields and the uniqueness of the English values both matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BanknoteDesk.Core
{
    public static class CatalogTerms
    {
        /// <summary>
        /// Set by the host to report whether English is wanted. It is invoked on every read of
        /// English, so its answer can change from one call to the next.
        /// </summary>
        public static Func<bool> IsEnglishProvider { get; set; }

        /// <summary>
        /// With no provider assigned this is false, so every forward method returns its French
        /// input unchanged until the host sets one.
        /// </summary>
        public static bool English => IsEnglishProvider?.Invoke() ?? false;

        /// <summary>
        /// Keys are the stored French names. Lookups ignore case, so "france" or "ITALIE" also
        /// match. Names spelled the same in both languages map to themselves, which keeps them
        /// reachable through the reverse map.
        /// </summary>
        static Dictionary<string, string> CountriesEn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Algérie française"] = "French Algeria",
            ["Allemagne"] = "Germany",
            ["Canada"] = "Canada",
            ["Côte française des Somalis"] = "French Somaliland",
            ["Espagne"] = "Spain",
            ["France"] = "France",
            ["Indochine française"] = "French Indochina",
            ["Italie"] = "Italy",
            ["Nouvelle-Calédonie"] = "New Caledonia",
            ["Royaume-Uni"] = "United Kingdom",
            ["Russie"] = "Russia",
            ["Suisse"] = "Switzerland",
            ["URSS"] = "USSR",
            ["Établissements français de l'Inde"] = "French India",
            ["États-Unis"] = "United States",
        };

        /// <summary>
        /// This inverse is built during static initialisation, so it must stay below CountriesEn or
        /// it would read a null map. If two French keys ever share an English value, ToDictionary
        /// throws and the whole class fails to initialise.
        /// </summary>
        static Dictionary<string, string> CountriesFr = CountriesEn.ToDictionary(kv => kv.Value, kv => kv.Key, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Both spellings of the treasury map to one English name. That is allowed here only
        /// because no reverse map is built from issuers; adding one would hit the duplicate-key
        /// rule described for CountriesFr.
        /// </summary>
        static Dictionary<string, string> IssuersEn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Banque de l'Algérie"] = "Bank of Algeria",
            ["Banque de l'Indochine"] = "Bank of Indochina",
            ["Banque d'État de l'URSS"] = "State Bank of the USSR",
            ["Banque nationale suisse"] = "Swiss National Bank",
            ["Tresor"] = "French Treasury",
            ["Trésor"] = "French Treasury",
            ["Assemblée nationale"] = "National Assembly",
            ["Royaume d'Italie"] = "Kingdom of Italy",
            ["Empire russe"] = "Russian Empire",
            ["Empire du Japon (occupation)"] = "Empire of Japan (occupation)",
            ["Institut d'émission des États du Cambodge, du Laos et du Viêt Nam"] = "Issuing Institute of the States of Cambodia, Laos and Vietnam",
            ["République française"] = "French Republic",
        };

        static Dictionary<string, string> PeriodsEn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Billets grand format (avant 1929)"] = "Large-size notes (before 1929)",
            ["Billets petit format (depuis 1929)"] = "Small-size notes (since 1929)",
            ["Ancien franc (avant 1960)"] = "Old franc (before 1960)",
            ["Nouveau franc (1960-2001)"] = "New franc (1960-2001)",
            ["Révolution (assignats)"] = "French Revolution (assignats)",
        };

        /// <summary>
        /// This is the same inversion as CountriesFr: English period labels must stay unique, and
        /// the map must stay below PeriodsEn.
        /// </summary>
        static Dictionary<string, string> PeriodsFr = PeriodsEn.ToDictionary(kv => kv.Value, kv => kv.Key, StringComparer.OrdinalIgnoreCase);

        static Dictionary<string, string> MaterialsEn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Papier"] = "Paper",
            ["Papier filigrané"] = "Watermarked paper",
            ["Papier fiduciaire"] = "Banknote paper",
            ["Papier de sûreté"] = "Security paper",
            ["Papier coton"] = "Cotton paper",
            ["Polymère"] = "Polymer",
            ["Hybride"] = "Hybrid",
            ["Carton"] = "Cardboard",
            ["Soie"] = "Silk",
            ["Cuir"] = "Leather",
        };

        /// <summary>
        /// This follows the same inversion rule: each English material name may appear only once in
        /// MaterialsEn.
        /// </summary>
        static Dictionary<string, string> MaterialsFr = MaterialsEn.ToDictionary(kv => kv.Value, kv => kv.Key, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Codes keep their French abbreviation and gain an English gloss, so "ttb" becomes "TTB
        /// (Very Fine)". No reverse map exists, so the gloss is for display only.
        /// </summary>
        static Dictionary<string, string> GradesEn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["B"] = "B (Good)",
            ["TB"] = "TB (Fine)",
            ["TTB"] = "TTB (Very Fine)",
            ["SUP"] = "SUP (Extremely Fine)",
            ["SPL"] = "SPL (About Uncirculated)",
            ["NEUF"] = "NEUF (Uncirculated)",
        };

        /// <summary>
        /// Indexes line up with MonthsEn: the date callbacks find a French month's position here
        /// and read the English name at that same index. This array must be declared before the two
        /// date regexes, which join it into their patterns during initialisation.
        /// </summary>
        static string[] MonthsFr = { "janvier", "février", "mars", "avril", "mai", "juin", "juillet", "août", "septembre", "octobre", "novembre", "décembre" };
        static string[] MonthsEn = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

        /// <summary>
        /// Rules run one after another, each on the output of the one before. A longer phrase must
        /// therefore come before any shorter rule that would consume part of it. For example,
        /// "\bdepuis le\b" must run before "\bdepuis\b", or "depuis le 1er" would become "since le
        /// 1er". Matching is case-sensitive, which is why colours are listed in both capitalised
        /// and lower-case forms.
        /// </summary>
        static (Regex pattern, string replacement)[] Phrases = Compile(new[]
        {
            // ordered: longest/most specific first
            ("N'a plus cours / de collection", "No longer legal tender / collectible"),
            (@"N'a plus cours l[ée]gal", "No longer legal tender"),
            (@"\bA cours légal\b", "Legal tender"),
            ("démonétisé, remplacé par les mandats territoriaux en", "demonetised, replaced by the territorial mandates in"),
            ("privé de cours légal le", "demonetised on"),
            ("retiré du cours forcé en", "forced circulation ended in"),
            ("démonétisé en", "demonetised in"),
            ("échangeable jusqu'au", "exchangeable until"),
            ("échange jusqu'au", "exchangeable until"),
            ("échange jusqu'en", "exchangeable until"),
            (@"\bdepuis le\b", "since"),
            (@"\bdepuis\b", "since"),
            ("Noir sur papier vert", "Black on green paper"),
            ("numéro de contrôle en noir", "control number in black"),
            ("signatures en noir", "signatures in black"),
            ("signatures en bleu", "signatures in blue"),
            ("numéros en noir", "numbers in black"),
            ("texte en noir", "text in black"),
            ("indices noirs", "black indices"),
            (@"\bavec numéros\b", "with numbers"),
            (@"\bavec date\b", "with date"),
            (@"\bnuméros\b", "numbers"),
            (@"\bsignatures\b", "signatures"),
            (@"\bquadrichromie\b", "four-colour print"),
            ("type modifié", "modified type"),
            (@"\brecoloré\b", "recoloured"),
            ("Bleu céleste", "Sky blue"),
            ("bleu-bistre", "blue-bistre"),
            ("Jaune pâle", "Pale yellow"),
            (@"\bPolychrome\b", "Multicoloured"),
            ("Sceau brun et surimpression HAWAII", "Brown seal and HAWAII overprint"),
            ("Sceau jaune", "Yellow seal"),
            (@"\bsceau rouge\b", "red seal"),
            (@"\bsceau bleu\b", "blue seal"),
            (@"\bsceau or\b", "gold seal"),
            ("usage interbancaire uniquement", "interbank use only"),
            (@"\(surcharge NF\)", "(NF overprint)"),
            (@"Drapeau \(Militaire Allie\)", "Flag (Allied Military)"),
            ("Caisse de comptes courants", "Caisse des comptes courants"),
            ("Émissions Banque de l'Indochine", "Bank of Indochina issues"),
            ("Banque de l'Indochine", "Bank of Indochina"),
            ("Banque du Canada", "Bank of Canada"),
            ("Dominion du Canada", "Dominion of Canada"),
            ("Émissions de Pondichéry", "Pondicherry issues"),
            ("Emission provisoire nouveau franc", "Provisional new franc issue"),
            ("Émissions régulières", "Regular issues"),
            ("Première émission URSS", "First USSR issue"),
            ("Première émission", "First issue"),
            ("Première série", "First series"),
            ("Réforme monétaire", "Monetary reform"),
            ("Guerre civile / Billet basque", "Civil War / Basque note"),
            ("Seconde République", "Second Republic"),
            ("Roi Juan Carlos I", "King Juan Carlos I"),
            (@"Tresorerie aux Armees", "Army Treasury"),
            (@"Tresor \(expedition de Suez\)", "Treasury (Suez expedition)"),
            (@"Tresor Francais", "French Treasury"),
            (@"Franc algérien", "Algerian franc"),
            (@"\bÉmission (?=[\wА-я])", "Issue "),
            (@"\b1re série\b", "1st series"),
            (@"\b2e série\b", "2nd series"),
            (@"\b3e série\b", "3rd series"),
            (@"\b(\d+)e série\b", "$1th series"),
            (@"\bSérie\b", "Series"),
            (@"«\s*", "“"),
            (@"\s*»", "”"),
            (@"\bBillet colonial\b", "Colonial note"),
            (@"\bBillet de banque\b", "Banknote"),
            (@"\bBillet d'État\b", "State note"),
            (@"\bBillet provincial\b", "Provincial note"),
            (@"\bBillet de règlement\b", "Settlement note"),
            (@"\bBillet du Trésor\b", "Treasury note"),
            (@"\bBillet-or\b", "Gold note"),
            (@"\bMandat territorial de\b", "Territorial mandate of"),
            (@"\bMandat territorial\b", "Territorial mandate"),
            (@"\bAssignat de\b", "Assignat of"),
            (@"\bFrance Libre\b", "Free France"),
            (@"\bCinq timbres de\b", "Five stamps of"),
            (@"\bDix timbres de\b", "Ten stamps of"),
            (@"\bTimbre de\b", "Stamp of"),
            (@"\bAigle vert\b", "Green eagle"),
            (@"\bCuirassé\b", "Battleship"),
            (@"\bcommémoratif\b", "commemorative"),
            (@"\bProvisoire\b", "Provisional"),
            (@"\bnouveaux francs\b", "new francs"),
            (@"\bnouveau franc\b", "new franc"),
            (@"\bTrésor\b", "Treasury"),
            (@"\(Comptoirs\)", "(trading posts)"),
            (@"\(succursales\)", "(branch offices)"),
            (@"— Indochine\b", "— Indochina"),
            (@"— Écosse\b", "— Scotland"),
            (@"— Pondichéry\b", "— Pondicherry"),
            (@"— Nouvelle-Calédonie\b", "— New Caledonia"),
            (@"— Côte française des Somalis\b", "— French Somaliland"),
            (@"\bSaïgon\b", "Saigon"),
            (@"\broupies\b", "rupees"),
            (@"\broupie\b", "rupee"),
            (@"\btchervonets\b", "chervonets"),
            (@"\bTchervonets\b", "Chervonets"),
            (@"\bNoir\b", "Black"),
            (@"\bnoir\b", "black"),
            (@"\bBleu\b", "Blue"),
            (@"\bbleu\b", "blue"),
            (@"\bRouge\b", "Red"),
            (@"\brouge\b", "red"),
            (@"\bVert\b", "Green"),
            (@"\bvert\b", "green"),
            (@"\bJaune\b", "Yellow"),
            (@"\bjaune\b", "yellow"),
            (@"\bBrun\b", "Brown"),
            (@"\bbrun\b", "brown"),
            (@"\bRose\b", "Pink"),
            (@"\brose\b", "pink"),
            (@"\bViolet\b", "Violet"),
            (@"\bviolet\b", "violet"),
            (@"\bmarron\b", "maroon"),
            (@"\bmauve\b", "mauve"),
            (@"\bGris\b", "Grey"),
            (@"\bgris\b", "grey"),
            (@"\bblanc\b", "white"),
            (@"\bcrème\b", "cream"),
            (@"\bbistre\b", "bistre"),
            (@"\bfuchsia\b", "fuchsia"),
            (@"\borange\b", "orange"),
            (@"\bet\b", "and"),
        });

        /// <summary>
        /// These rules are used only for United Kingdom text and run before Phrases, so "livre"
        /// becomes "pound" there but stays untouched for other countries.
        /// </summary>
        static (Regex pattern, string replacement)[] PoundPhrases = Compile(new[]
        {
            (@"\blivres\b", "pounds"),
            (@"\blivre\b", "pound"),
        });

        /// <summary>
        /// This matches a day, an optional "er" ordinal, a lower-case French month and a four-digit
        /// year. The "er" group is not captured, so "1er mars 1870" becomes "1 March 1870".
        /// </summary>
        static Regex FrenchDate = new Regex(@"\b(\d{1,2})(?:er)? (" + string.Join("|", MonthsFr) + @") (\d{4})\b", RegexOptions.CultureInvariant);
        /// <summary>
        /// This catches months with no day in front, such as "février 1857". It only sees text that
        /// FrenchDate has already rewritten.
        /// </summary>
        static Regex FrenchMonthYear = new Regex(@"\b(" + string.Join("|", MonthsFr) + @") (\d{4})\b", RegexOptions.CultureInvariant);

        /// <summary>
        /// Each pattern is turned into a culture-invariant Regex once, at type initialisation, so
        /// Text does not rebuild patterns on every call.
        /// </summary>
        static (Regex, string)[] Compile((string p, string r)[] pairs)
        {
            return pairs
                .Select(p => (new Regex(p.p, RegexOptions.CultureInvariant), p.r))
                .ToArray();
        }

        static string Translate(Dictionary<string, string> map, string french)
        {
            // Null or blank input, or French mode, returns the argument untouched.
            if (string.IsNullOrWhiteSpace(french) || !English) return french;
            string t = french.Trim();
            // The lookup uses the trimmed text, but on a miss the original untrimmed string is
            // returned, so unknown values fall back to French as given.
            return map.TryGetValue(t, out var e) ? e : french;
        }

        public static string Country(string french)
        {
            return Translate(CountriesEn, french);
        }

        /// <summary>
        /// This maps a shown English label back to the stored French name whatever the English flag
        /// says. Text that is not an English key comes back unchanged: "Italie" stays "Italie",
        /// while "italy" becomes "Italie".
        /// </summary>
        public static string CountryFromDisplay(string display)
        {
            if (string.IsNullOrWhiteSpace(display)) return display;
            string t = display.Trim();
            return CountriesFr.TryGetValue(t, out var f) ? f : display;
        }

        public static string Issuer(string french)
        {
            return Translate(IssuersEn, french);
        }

        public static string Period(string french)
        {
            return Translate(PeriodsEn, french);
        }

        public static string PeriodFromDisplay(string display)
        {
            // This is the same reverse lookup as CountryFromDisplay, applied to period labels.
            if (string.IsNullOrWhiteSpace(display)) return display;
            string t = display.Trim();
            return PeriodsFr.TryGetValue(t, out var f) ? f : display;
        }

        public static string Material(string french)
        {
            return Translate(MaterialsEn, french);
        }

        public static string MaterialFromDisplay(string display)
        {
            // This is the same reverse lookup as CountryFromDisplay, applied to material labels.
            if (string.IsNullOrWhiteSpace(display)) return display;
            string t = display.Trim();
            return MaterialsFr.TryGetValue(t, out var f) ? f : display;
        }

        public static string Grade(string code)
        {
            // Grade codes pass through the same flag check and trimmed, case-insensitive lookup as
            // the other names.
            return Translate(GradesEn, code);
        }

        /// <summary>Translate a user-supplied (data) text such as the catalogue. French fallback.</summary>
        public static string Text(string french, string countryFr = null)
        {
            // Unlike Translate, the text is not trimmed. Words that no rule matches simply stay
            // French, so the result can mix both languages.
            if (string.IsNullOrWhiteSpace(french) || !English) return french;
            string t = french;

            // countryFr must be the stored French name. Passing the displayed "United Kingdom"
            // would skip the pound rules.
            if (string.Equals(countryFr, "Royaume-Uni", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var (regex, repl) in PoundPhrases)
                    t = regex.Replace(t, repl);
            }

            // After this phrase pass, full dates are converted before bare month-year pairs. In
            // the reverse order, "1er mars 1870" would end up as "1er March 1870", because the
            // month-year pattern leaves the day and its suffix behind. IndexOf cannot return -1 in
            // either callback, since the alternation only matches entries of MonthsFr.
            foreach (var (regex, repl) in Phrases)
                t = regex.Replace(t, repl);

            // French dates: "23 février 1857" -> "23 February 1857"
            t = FrenchDate.Replace(t, m => m.Groups[1].Value + " " + MonthsEn[System.Array.IndexOf(MonthsFr, m.Groups[2].Value)] + " " + m.Groups[3].Value);
            // "février 1857" -> "February 1857"
            t = FrenchMonthYear.Replace(t, m => MonthsEn[System.Array.IndexOf(MonthsFr, m.Groups[1].Value)] + " " + m.Groups[2].Value);
            return t;
        }

        public static string Category(BanknoteCategory category)
        {
            // Banque de France is a proper name and is returned the same in both languages. Any
            // enum value without its own case falls to Other or Autre.
            switch (category)
            {
                case BanknoteCategory.BanqueDeFrance: return "Banque de France";
                case BanknoteCategory.Tresor: return English ? "Treasury" : "Trésor";
                // The singular label is identical in both languages; only CategoryPlural adds the
                // mandates wording.
                case BanknoteCategory.Assignat: return "Assignats";
                case BanknoteCategory.NationalIssue: return English ? "National issue" : "Émission nationale";
                case BanknoteCategory.Exceptional: return English ? "Exceptional issue" : "Émission exceptionnelle";
                case BanknoteCategory.EssaySpecimen: return English ? "Essay / specimen" : "Essai / spécimen";
                default: return English ? "Other" : "Autre";
            }
        }

        /// <summary>
        /// This is the plural counterpart of Category, for labels that name a group. Banque de
        /// France and Treasury keep the same text as the singular, while the other cases pluralise
        /// and Autre becomes Autres.
        /// </summary>
        public static string CategoryPlural(BanknoteCategory category)
        {
            switch (category)
            {
                case BanknoteCategory.BanqueDeFrance: return "Banque de France";
                case BanknoteCategory.Tresor: return English ? "Treasury" : "Trésor";
                case BanknoteCategory.Assignat: return English ? "Assignats / mandates" : "Assignats / mandats";
                case BanknoteCategory.NationalIssue: return English ? "National issues" : "Émissions nationales";
                case BanknoteCategory.Exceptional: return English ? "Exceptional issues" : "Émissions exceptionnelles";
                case BanknoteCategory.EssaySpecimen: return English ? "Essays / specimens" : "Essais / spécimens";
                default: return English ? "Other" : "Autres";
            }
        }
    }
}
