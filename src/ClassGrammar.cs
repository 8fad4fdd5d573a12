/*
 * Loads a rule file and a per-language glossary from XML, builds static lookup tables from note
 * attributes to spoken text, and uses those tables to turn note lines into strings and to list
 * every phrase that needs a voice file. Load must run first to fill a Grammar, and
 * CreateTerminology must run next to build the static dictionaries that GenerateNotes, GetTexts
 * and GenerateVoiceFiles read. A rule's Gen string drives both outputs: commas separate notes,
 * plus signs separate parts, and parts starting with $ are replaced by dictionary text.
 * GenerateNotes joins the parts of one concrete note with underscores, while GetTexts joins them
 * with spaces and expands unset rule attributes over every dictionary entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Codriver
{
    /// <summary>
    /// Instances are what XmlSerializer reads from both XML files: the rules file supplies Rules,
    /// the glossary file supplies Glossaries, and Load merges them into the caller's instance. The
    /// static fields are not serialized and hold the terminology that CreateTerminology builds.
    /// </summary>
    public class Grammar
    {
        /// <summary>
        /// Grows by appending in Load. Each Glossary carries its own Language, so one Grammar can
        /// hold several languages, and CreateTerminology picks the matching one.
        /// </summary>
        public Glossary[] Glossaries;
        public Rule[] Rules;
        /// <summary>
        /// Shared by every Load call. Files are read from the folder GetGrammar gives, and missing
        /// ones are copied from the folder GetInstall gives. Both strings are joined straight to
        /// file names, so any path separator has to come from them.
        /// </summary>
        private static DataDirectory _directory = new DataDirectory();


        /// <summary>
        /// These stay null until CreateTerminology finds a glossary in the requested language. Each
        /// call that finds one replaces them with new instances, so every reader sees the most
        /// recent language and notes mode.
        /// </summary>
        public static Dictionary<Direction, string> DirectionDictionary;
        public static Dictionary<Severity, string> SeverityDictionary;
        public static Dictionary<CornerLength, string> CornerLengthDictionary;
        public static Dictionary<CornerProfile, string> CornerProfileDictionary;
        public static Dictionary<Distance, string> DistanceDictionary;
        /// <summary>
        /// Keyed by the comment term's Value rather than by an enum, because note lines carry their
        /// comments as plain strings.
        /// </summary>
        public static Dictionary<string, string> CommentDictionary;

        /// <summary>
        /// Empty arrays matter here because Load reads Glossaries.Length before resizing.
        /// </summary>
        public Grammar() { Glossaries = new Glossary[0]; Rules = new Rule[0]; } // constructor

        /// <summary>
        /// Fills grammar in two steps: Rules are replaced by those in rules.xml, and then the
        /// glossaries of Glossary.{language}.xml are appended after any already present. Either
        /// file is first copied from the install folder if it is absent. Returns false on any copy,
        /// open or parse failure. A failure in the second step still leaves the new Rules in place
        /// and adds no glossary.
        /// </summary>
        public static bool Load(Grammar grammar, string language)
        {
            System.IO.FileStream fs = null;

            string grammarpath = _directory.GetGrammar() + "rules.xml";
            if (!System.IO.File.Exists(grammarpath))
            {
                try
                {
                    // The copy only runs when the target is missing, so edits made to the copy
                    // survive later loads.
                    System.IO.File.Copy(_directory.GetInstall() + "rules.xml", grammarpath);
                }
                catch (Exception) { return false; }
            }


            // One serializer serves both files, since each holds a serialized Grammar. The rules
            // file is used only for its Rules and the glossary file only for its Glossaries.
            XmlSerializer serializer = new XmlSerializer(typeof(Grammar));


            Grammar rulesgrammar = new Grammar();
            // If opening succeeded but parsing failed, the catch closes the stream and reports
            // false instead of throwing.
            try
            {
                fs = new FileStream(grammarpath, FileMode.Open);
                rulesgrammar = (Grammar)serializer.Deserialize(fs);

                grammar.Rules = rulesgrammar.Rules;
                fs.Close();
            }
            catch (Exception e) { if (fs != null) fs.Close(); return false; }


            // For language "en" this is the grammar folder followed by Glossary.en.xml, and the
            // install copy uses the same file name.
            string languagePath = string.Format("{0}Glossary.{1}.xml", _directory.GetGrammar(), language);
            if (!System.IO.File.Exists(languagePath))
            {
                try
                {
                    System.IO.File.Copy(_directory.GetInstall() + string.Format("Glossary.{0}.xml", language), languagePath);
                }
                catch (Exception) { return false; }
            }

            Grammar languageGrammar = new Grammar();
            try
            {
                fs = new FileStream(languagePath, FileMode.Open);
                languageGrammar = (Grammar)serializer.Deserialize(fs);

                fs.Close();
            }
            catch (Exception e) { if (fs != null) fs.Close(); return false; }

            // Appends rather than assigns: a grammar already holding 1 glossary that loads a file
            // with 2 ends up with 3, the old one first. Loading the same language again adds its
            // glossaries a second time, and CreateTerminology, which rebuilds for each match, ends
            // up using the last one.
            int length = grammar.Glossaries.Length;
            Array.Resize(ref grammar.Glossaries, length + languageGrammar.Glossaries.Length);

            for (int i = 0; i < languageGrammar.Glossaries.Length; i++)
            {
                grammar.Glossaries[length + i] = languageGrammar.Glossaries[i];
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the six static dictionaries from each glossary whose Language equals language
        /// exactly. Each category takes its terms from the first group with that Name whose
        /// NotesMode is notesMode or None, so group order decides which group wins: a None group
        /// listed before a mode-specific one is used even in that mode. Comment groups are the
        /// exception, and all qualifying ones are merged. When no glossary matches, the
        /// dictionaries keep their previous contents.
        /// </summary>
        public static void CreateTerminology(Grammar grammar, string language, NotesMode notesMode)
        {
            foreach (Glossary glossary in grammar.Glossaries)
            {
                if (glossary.Language == language)
                {
                    //Direction
                    DirectionDictionary = new Dictionary<Direction, string>();
                    foreach (Group directionGroup in glossary.Groups)
                    {
                        if (directionGroup.Name == "direction")
                        {
                            if (directionGroup.NotesMode == notesMode || directionGroup.NotesMode == NotesMode.None)
                            {
                                foreach (Term term in directionGroup.Terms)
                                {
                                    // Add is unguarded, so a group listing the same direction
                                    // twice throws ArgumentException out of this method and leaves
                                    // the later dictionaries unbuilt. The other categories behave
                                    // the same way.
                                    DirectionDictionary.Add(term.Direction, term.Gen);
                                }
                                // Stops at the first qualifying group; later direction groups,
                                // even ones for the exact mode, are ignored.
                                break;
                            }
                        }
                    }
                    //Severity
                    SeverityDictionary = new Dictionary<Severity, string>();
                    foreach (Group severityGroup in glossary.Groups)
                    {
                        if (severityGroup.Name == "severity")
                        {
                            if (severityGroup.NotesMode == notesMode || severityGroup.NotesMode == NotesMode.None)
                            {
                                foreach (Term term in severityGroup.Terms)
                                {
                                    SeverityDictionary.Add(term.Severity, term.Gen);
                                }
                                break;
                            }
                        }
                    }
                    //Corner Length
                    CornerLengthDictionary = new Dictionary<CornerLength, string>();
                    foreach (Group distanceGroup in glossary.Groups)
                    {
                        if (distanceGroup.Name == "cornerLength")
                        {
                            if (distanceGroup.NotesMode == notesMode || distanceGroup.NotesMode == NotesMode.None)
                            {
                                foreach (Term term in distanceGroup.Terms)
                                {
                                    CornerLengthDictionary.Add(term.CornerLength, term.Gen);
                                }
                                break;
                            }
                        }
                    }
                    //Corner Profile (tightening, opening, etc )
                    CornerProfileDictionary = new Dictionary<CornerProfile, string>();
                    foreach (Group cornerProfileGroup in glossary.Groups)
                    {
                        if (cornerProfileGroup.Name == "cornerProfile")
                        {
                            if (cornerProfileGroup.NotesMode == notesMode || cornerProfileGroup.NotesMode == NotesMode.None)
                            {
                                foreach (Term term in cornerProfileGroup.Terms)
                                {
                                    CornerProfileDictionary.Add(term.CornerProfile, term.Gen);
                                }
                                break;
                            }
                        }
                    }

                    //Distance
                    DistanceDictionary = new Dictionary<Distance, string>();
                    foreach (Group distanceGroup in glossary.Groups)
                    {
                        if (distanceGroup.Name == "distance")
                        {
                            if (distanceGroup.NotesMode == notesMode || distanceGroup.NotesMode == NotesMode.None)
                            {
                                foreach (Term term in distanceGroup.Terms)
                                {
                                    DistanceDictionary.Add(term.Distance, term.Gen);
                                }
                                break;
                            }
                        }
                    }
                    //Comments
                    CommentDictionary = new Dictionary<string, string>();
                    // There is no break after a comment group, so every comment group valid for
                    // this mode adds its terms. The same Value appearing in two such groups makes
                    // Add throw.
                    foreach (Group commentsGroup in glossary.Groups)
                    {
                        if (commentsGroup.Name == "comment")
                        {
                            if (commentsGroup.NotesMode == notesMode || commentsGroup.NotesMode == NotesMode.None)
                            {
                                foreach (Term term in commentsGroup.Terms)
                                {
                                    CommentDictionary.Add(term.Value, term.Gen);
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Appends the strings for one note line to notes, using the first rule in file order whose
        /// set conditions all match; an empty Language and None values act as wildcards. Only
        /// language, direction, notes mode, severity, distance and corner profile are compared. The
        /// rule's Direction is compared with the direction argument, while the spoken direction
        /// comes from noteLine.Direction. Distance likewise comes from the argument. If no rule
        /// matches, notes is left unchanged.
        /// </summary>
        public static void GenerateNotes( ref string[] notes, Grammar grammar, NotesMode notesMode, NotesLine noteLine, Distance distance, string language, Direction direction)
        {

            //Go through each rule. If all the conditions are met, generate a texts for the rule and abort the loop.
            foreach (Rule rule in grammar.Rules)
            {
                //Rules are weighted so the top one has priority.
                //Rule conditions
                if (rule.Language == "" || rule.Language == language)
                {
                    if (rule.Direction == Codriver.Direction.None || rule.Direction == direction)
                    {
                        if (rule.NotesMode == Codriver.NotesMode.None || rule.NotesMode == notesMode)
                        {
                            if (rule.Severity == Codriver.Severity.None || rule.Severity == noteLine.Severity)
                            {
                                if (rule.Distance == Codriver.Distance.None || rule.Distance == distance)
                                {
                                    if (rule.CornerProfile == Codriver.CornerProfile.None || rule.CornerProfile == noteLine.CornerProfile)
                                    {

                                        //Formulate note into array of note strings.
                                        string[] ruleGens = rule.Gen.Split(',');

                                        // Each comma group becomes its own entry, and its trimmed
                                        // plus-separated parts are joined with underscores. If the
                                        // direction term's Gen is "left" and the severity's is
                                        // "three", Gen "$direction+$severity, careful" appends
                                        // "left_three" and then "careful".
                                        foreach (string gen in ruleGens)
                                        {
                                            string[] ruleGen = gen.Split('+');

                                            string note = "";
                                            foreach (string gen2 in ruleGen)
                                            {

                                                // An exception from one part, such as a value
                                                // missing from a dictionary or a dictionary never
                                                // built, drops only that part; the rest of the entry
                                                // is still built.
                                                try
                                                {
                                                    string txt = gen2.Trim();
                                                    //For keys
                                                    if (txt.StartsWith("$"))
                                                    {

                                                        switch (txt)
                                                        {
                                                            //Comments
                                                            case "$commentsBefore":
                                                                // Comment texts go straight into notes as separate
                                                                // entries while the current entry is still being
                                                                // built. They therefore land before it whether the
                                                                // key is commentsBefore or commentsAfter. Placing
                                                                // the key in its own comma group before or after the
                                                                // note controls the real order.
                                                                foreach (string term in noteLine.CommentsBefore.Comment)
                                                                {
                                                                    try
                                                                    {
                                                                        // Looked up first, so a missing comment adds no entry.
                                                                        string comment = CommentDictionary[term];
                                                                        Array.Resize(ref notes, notes.Length + 1);
                                                                        notes[notes.Length - 1] = comment;
                                                                    }
                                                                    catch (Exception) { }
                                                                }
                                                                break;
                                                            case "$commentsAfter":
                                                                foreach (string term in noteLine.CommentsAfter.Comment)
                                                                {
                                                                    try
                                                                    {
                                                                        // Looked up first, so a missing comment adds no entry.
                                                                        string comment = CommentDictionary[term];
                                                                        Array.Resize(ref notes, notes.Length + 1);
                                                                        notes[notes.Length - 1] = comment;
                                                                    }
                                                                    catch (Exception) { }
                                                                }
                                                                break;
                                                            //Normal stuff
                                                            //For Direction
                                                            case "$direction":
                                                                // A None value on the note line adds neither a word
                                                                // nor a separator, so the remaining parts still join
                                                                // cleanly.
                                                                if (noteLine.Direction == Direction.None) { break; }
                                                                if (note != "") note += "_";
                                                                note += DirectionDictionary[noteLine.Direction];
                                                                break;
                                                            case "$severity":
                                                                if (noteLine.Severity == Severity.None) { break; }
                                                                if (note != "") note += "_";
                                                                note += SeverityDictionary[noteLine.Severity];
                                                                break;
                                                            case "$distance":
                                                                // Unlike direction and severity, distance comes from
                                                                // the method argument, not from the note line.
                                                                if (distance == Distance.None) { break; }
                                                                if (note != "") note += "_";
                                                                note += DistanceDictionary[distance];
                                                                break;
                                                            case "$cornerLength":
                                                                // Normal is treated like None and adds nothing.
                                                                if (noteLine.CornerLength == Codriver.CornerLength.None || noteLine.CornerLength == Codriver.CornerLength.Normal) break;
                                                                if (note != "") note += "_";
                                                                note += CornerLengthDictionary[noteLine.CornerLength];
                                                                break;
                                                            case "$cornerProfile":
                                                                if (noteLine.CornerProfile == Codriver.CornerProfile.None) break;
                                                                if (note != "") note += "_";
                                                                note += CornerProfileDictionary[noteLine.CornerProfile];
                                                                break;
                                                            // An unrecognised $ key is kept as literal text,
                                                            // dollar sign included.
                                                            default:
                                                                if (note != "") note += "_";
                                                                note += txt;
                                                                break;
                                                        }
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        if (note != "") note += "_";
                                                        note += txt;
                                                    }
                                                }
                                                catch (Exception) { }


                                            }
                                            // An entry is appended for every comma group, even one
                                            // whose parts added nothing, such as a group holding
                                            // only $commentsBefore, so notes can receive empty
                                            // strings.
                                            Array.Resize(ref notes, notes.Length + 1);
                                            notes[notes.Length - 1] = note;

                                        }
                                        //Once a rule has been found for the current note, skip the rest.
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return;
        }



        //##########################


        public static void GenerateVoiceFiles(Dictionary<string, string> lexiconDictionary, Grammar grammar, NotesMode notesMode)
        {

            // Collects into lexiconDictionary, keyed by wav file name, every phrase the current
            // terminology can speak: the single terms of each static dictionary, every text the
            // rules for this mode expand to, and the comments. It reads the dictionaries built by
            // CreateTerminology, so that must have run first. Entries already present are kept,
            // and on a name clash the first text added wins.
            GenerateVoiceFiles(Grammar.DirectionDictionary, lexiconDictionary);
            GenerateVoiceFiles(Grammar.SeverityDictionary, lexiconDictionary);
            GenerateVoiceFiles(Grammar.CornerProfileDictionary, lexiconDictionary);
            GenerateVoiceFiles(Grammar.DistanceDictionary, lexiconDictionary);
            GenerateVoiceFiles(Grammar.CornerLengthDictionary, lexiconDictionary);

            //Rules

            Dictionary<string, string> RuleDictionary = new Dictionary<string, string>();

            foreach (Rule rule in grammar.Rules)
            {
                // Rules with this mode are expanded here, and those with NotesMode None, which
                // GenerateNotes treats as matching any mode.
                if (rule.NotesMode == notesMode || rule.NotesMode == NotesMode.None)
                {
                    string[] ruleGens = rule.Gen.Split(',');

                    foreach (string gen in ruleGens)
                    {
                        // GetTexts removes items from the list it receives; a fresh list is built
                        // from each comma group.
                        List<string> gens = gen.Split('+').ToList();
                        List<string> texts = Grammar.GetTexts(gens, rule);
                        // Keys and values are the same trimmed text, so duplicates produced by
                        // several rules collapse into one entry. Trimming also drops the trailing
                        // space that GetTexts leaves.
                        foreach (string text in texts) RuleDictionary[text.Trim()] = text.Trim();

                    }
                }
            }

            GenerateVoiceFiles(RuleDictionary, lexiconDictionary);
            GenerateVoiceFiles(Grammar.CommentDictionary, lexiconDictionary);

        }

        /// <summary>
        /// Expands a list of plus-separated parts into every phrase it can produce. It recurses on
        /// the tail first, then prefixes each tail phrase with the head's text and a space. A key
        /// whose attribute the rule fixes uses that single dictionary text; an unset one multiplies
        /// the results by every dictionary entry. With direction and severity both None, two
        /// direction terms and three severity terms give six phrases for "$direction+$severity".
        /// </summary>
        public static List<string> GetTexts(List<string> list, Rule rule)
        {
            List<string> terms = new List<string>();

            string nextTerm = list[0].Trim();
            List<string> nextTerms = new List<string>();
            // With one item left, the tail yields a single empty string, so the last part still
            // produces one phrase, ending in a space.
            if (list.Count > 1)
            {
                // Removing the head mutates the caller's list, so each recursion level sees one
                // item fewer.
                list.RemoveAt(0);
                nextTerms = Grammar.GetTexts(list, rule);
            }
            else nextTerms.Add("");

            switch (nextTerm)
            {
                // An empty part, as in "a++b", passes the tail phrases through unchanged.
                case "":
                    return nextTerms;
                case "$distance":
                    if (rule.Distance != Distance.None)
                        terms.AddRange(nextTerms.Select<string, string>(pTerm => { return Grammar.DistanceDictionary[rule.Distance] + " " + pTerm; }));
                    else
                    {
                        foreach (KeyValuePair<Distance, string> term in Grammar.DistanceDictionary)
                        {
                            try
                            {
                                terms.AddRange(nextTerms.Select<string, string>(pTerm => { return term.Value + " " + pTerm; }));
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                                continue;
                            }
                        }
                    }
                    break;
                case "$direction":
                    if (rule.Direction != Direction.None)
                        terms.AddRange(nextTerms.Select<string, string>(pTerm => { return Grammar.DirectionDictionary[rule.Direction] + " " + pTerm; }));
                    else
                        foreach (KeyValuePair<Direction, string> term in Grammar.DirectionDictionary)
                        {
                            terms.AddRange(nextTerms.Select<string, string>(pTerm => { return term.Value + " " + pTerm; }));
                        }
                    break;
                case "$severity":

                    if (rule.Severity != Severity.None)
                        terms.AddRange(nextTerms.Select<string, string>(pTerm => { return Grammar.SeverityDictionary[rule.Severity] + " " + pTerm; }));
                    else
                        foreach (KeyValuePair<Severity, string> term in Grammar.SeverityDictionary)
                        {
                            terms.AddRange(nextTerms.Select<string, string>(pTerm => { return term.Value + " " + pTerm; }));
                        }
                    break;
                case "$cornerLength":
                    // With no fixed length, this expands over every entry, including a Normal
                    // entry if the glossary has one, although GenerateNotes never speaks Normal.
                    if (rule.CornerLength != CornerLength.None)
                        terms.AddRange(nextTerms.Select<string, string>(pTerm => { return Grammar.CornerLengthDictionary[rule.CornerLength] + " " + pTerm; }));
                    else
                        foreach (KeyValuePair<CornerLength, string> term in Grammar.CornerLengthDictionary)
                        {
                            terms.AddRange(nextTerms.Select<string, string>(pTerm => { return term.Value + " " + pTerm; }));
                        }
                    break;
                case "$cornerProfile":
                    if (rule.CornerProfile != CornerProfile.None)
                        terms.AddRange(nextTerms.Select<string, string>(pTerm => { return Grammar.CornerProfileDictionary[rule.CornerProfile] + " " + pTerm; }));
                    else
                        foreach (KeyValuePair<CornerProfile, string> term in Grammar.CornerProfileDictionary)
                        {
                            terms.AddRange(nextTerms.Select<string, string>(pTerm => { return term.Value + " " + pTerm; }));
                        }
                    break;
                // Comment keys add nothing. Every other case prefixes onto the tail results, so an
                // empty list here empties the whole expansion: any comma group containing a
                // comment key yields no phrases.
                case "$commentsBefore":
                case "$commentsAfter":
                    break;
                default:
                    // Unrecognised $ keys also land here and are kept with their dollar sign.
                    terms.AddRange(nextTerms.Select<string, string>(pTerm => { return nextTerm + " " + pTerm; }));

                    break;
            }

            return terms;
        }

        /// <summary>
        /// Turns each non-empty text into a file name by replacing spaces and dots with
        /// underscores, so "left three." becomes left_three_.wav, then adds the name and text to
        /// lexicon. An existing name makes Add throw, and that exception is swallowed, so the first
        /// text for a name is kept.
        /// </summary>
        private static void GenerateVoiceFiles(Dictionary<string, string> dictionary, Dictionary<string, string> lexicon)
        {
            foreach (KeyValuePair<string, string> kvp in dictionary)
            {
                if (kvp.Value != "")
                {
                    string nameAndFormat = kvp.Value.Replace(' ', '_').Replace('.', '_');
                    string name = string.Format("{0}.wav", nameAndFormat);

                    try { lexicon.Add(name, kvp.Value); }
                    catch (Exception e) { }

                }
            }
        }

        /// <summary>
        /// The enum-keyed overloads differ from the string one only in key type and in replacing
        /// spaces but not dots, so a dot in a term's text stays in its file name.
        /// </summary>
        private static void GenerateVoiceFiles(Dictionary<Severity, string> dictionary, Dictionary<string, string> lexicon)
        {
            foreach (KeyValuePair<Severity, string> kvp in dictionary)
            {
                if (kvp.Value != "")
                {
                    string nameAndFormat = kvp.Value.Replace(' ', '_');
                    string name = string.Format("{0}.wav", nameAndFormat);

                    try { lexicon.Add(name, kvp.Value); }
                    catch (Exception e) { }
                }
            }
        }

        /// <summary>
        /// Same naming as the severity overload: spaces become underscores and empty texts are
        /// skipped.
        /// </summary>
        private static void GenerateVoiceFiles(Dictionary<Direction, string> dictionary, Dictionary<string, string> lexicon)
        {
            foreach (KeyValuePair<Direction, string> kvp in dictionary)
            {
                if (kvp.Value != "")
                {
                    string nameAndFormat = kvp.Value.Replace(' ', '_');
                    string name = string.Format("{0}.wav", nameAndFormat);

                    try { lexicon.Add(name, kvp.Value); }
                    catch (Exception e) { }
                }
            }
        }

        /// <summary>
        /// Same naming as the severity overload, applied to distance terms.
        /// </summary>
        private static void GenerateVoiceFiles(Dictionary<Distance, string> dictionary, Dictionary<string, string> lexicon)
        {
            foreach (KeyValuePair<Distance, string> kvp in dictionary)
            {
                if (kvp.Value != "")
                {
                    string nameAndFormat = kvp.Value.Replace(' ', '_');
                    string name = string.Format("{0}.wav", nameAndFormat);

                    try { lexicon.Add(name, kvp.Value); }
                    catch (Exception e) { }
                }
            }
        }

        /// <summary>
        /// Same naming as the severity overload, applied to corner length terms.
        /// </summary>
        private static void GenerateVoiceFiles(Dictionary<CornerLength, string> dictionary, Dictionary<string, string> lexicon)
        {
            foreach (KeyValuePair<CornerLength, string> kvp in dictionary)
            {
                if (kvp.Value != "")
                {
                    string nameAndFormat = kvp.Value.Replace(' ', '_');
                    string name = string.Format("{0}.wav", nameAndFormat);

                    try { lexicon.Add(name, kvp.Value); }
                    catch (Exception e) { }
                }
            }
        }

        /// <summary>
        /// Same naming as the severity overload, applied to corner profile terms.
        /// </summary>
        private static void GenerateVoiceFiles(Dictionary<CornerProfile, string> dictionary, Dictionary<string, string> lexicon)
        {
            foreach (KeyValuePair<CornerProfile, string> kvp in dictionary)
            {
                if (kvp.Value != "")
                {
                    string nameAndFormat = kvp.Value.Replace(' ', '_');
                    string name = string.Format("{0}.wav", nameAndFormat);

                    try { lexicon.Add(name, kvp.Value); }
                    catch (Exception e) { }
                }
            }
        }
        //##########################


    }

    /// <summary>
    /// Holds one language's terminology as read from a glossary file. Language is matched exactly
    /// against the language passed to CreateTerminology.
    /// </summary>
    public class Glossary
    {
        [XmlAttribute]
        public string Language;
        /// <summary>
        /// Groups are scanned in file order, and that order decides which group wins for each
        /// category.
        /// </summary>
        public Group[] Groups;
    }

    /// <summary>
    /// A single glossary entry. Which key field matters depends on the Name of its group: direction
    /// groups read Direction, severity groups Severity, cornerLength CornerLength, cornerProfile
    /// CornerProfile, distance Distance, and comment groups Value.
    /// </summary>
    public class Term
    {
        /// <summary>
        /// An entry with an empty Gen yields no lexicon entry in GenerateVoiceFiles.
        /// </summary>
        public Term() { Value = ""; Gen = ""; }

        [XmlAttribute]
        public string Value;
        [XmlAttribute]
        public Severity Severity;
        [XmlAttribute]
        public CornerLength CornerLength;
        [XmlAttribute]
        public CornerProfile CornerProfile;
        [XmlAttribute]
        public Direction Direction;
        [XmlAttribute]
        public Distance Distance;

        /// <summary>
        /// Read as a child element rather than an attribute; this is the spoken text that also
        /// becomes the file name.
        /// </summary>
        public string Gen;
    }

    /// <summary>
    /// Name selects which dictionary the terms feed. CreateTerminology ignores names other than
    /// direction, severity, cornerLength, cornerProfile, distance and comment.
    /// </summary>
    public class Group
    {
        public Group()
        {
            Name = "";
            // A group that omits NotesMode keeps None and so serves every notes mode.
            NotesMode = Codriver.NotesMode.None;
            Terms = new Term[0];
        }

        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string Type;
        [XmlAttribute]
        public NotesMode NotesMode;
        public Term[] Terms;
    }

    /// <summary>
    /// Every attribute left out of the XML keeps the wildcard value set by the constructor, so a
    /// rule constrains only what it names.
    /// </summary>
    public class Rule
    {
        public Rule()
        {
            Language = "";
            NotesMode = Codriver.NotesMode.None;
            Severity = Codriver.Severity.None;
            Direction = Codriver.Direction.None;
            // CornerLength fixes the expansion in GetTexts but is not a matching condition in
            // GenerateNotes.
            CornerLength = Codriver.CornerLength.None;
            CornerProfile = Codriver.CornerProfile.None;
            Distance = Codriver.Distance.None;

            Gen = "";
            
        }

        [XmlAttribute]
        public string Language;
        [XmlAttribute]
        public NotesMode NotesMode;
        [XmlAttribute]
        public Severity Severity;
        [XmlAttribute]
        public CornerLength CornerLength;
        [XmlAttribute]
        public CornerProfile CornerProfile;
        [XmlAttribute]
        public Direction Direction;
        [XmlAttribute]
        public Distance Distance;

        /// <summary>
        /// Holds comma groups of plus-separated parts, such as
        /// "$direction+$severity,$commentsAfter". Parts beginning with $ are keys and the others
        /// are literal text.
        /// </summary>
        public string Gen;
    }
}
