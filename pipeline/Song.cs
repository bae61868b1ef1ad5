using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace ValviVan.Pipeline
{
    /// <summary>Build-time form of ValviVan.Song.</summary>
    public class SongContent
    {
        public string Name;
        public int Bpm;
        public int Beats;
        public int NoteValue;
        /// <summary>Letter and mode, e.g. "C Major".</summary>
        public string Key;
        /// <summary>Extra passes over the structure; -1 loops forever.</summary>
        public int Repeat;
        /// <summary>Section letters in play order, e.g. "IABAB".</summary>
        public string Structure;
        public List<SongSection> Sections = new List<SongSection>();
    }

    public class SongSection
    {
        public char Name;
        public List<SongPhrase> Phrases = new List<SongPhrase>();
    }

    public class SongPhrase
    {
        public int PlayTimes;
        /// <summary>Note set under Song/Note/ that enemies play; empty for none.</summary>
        public string EnemyPart;
        public List<SongPart> Parts = new List<SongPart>();
    }

    public struct SongPart
    {
        /// <summary>Folder of the part under Song/&lt;song name&gt;/.</summary>
        public string Name;
        /// <summary>Sound asset in that folder.</summary>
        public string File;
    }

    /// <summary>
    /// Reads one song from a plain XML file:
    /// <code>
    /// &lt;song name="Rain" bpm="120" beats="4" noteValue="4" key="C Major" repeat="0" structure="IA"&gt;
    ///   &lt;section name="I"&gt;
    ///     &lt;phrase playTimes="1" enemyPart=""&gt;
    ///       &lt;part name="drums" file="drums_intro" /&gt;
    ///     &lt;/phrase&gt;
    ///   &lt;/section&gt;
    ///   &lt;section name="A"&gt;
    ///     &lt;phrase playTimes="1" enemyPart="Bell"&gt;
    ///       &lt;part name="drums" file="drums_loop" /&gt;
    ///     &lt;/phrase&gt;
    ///   &lt;/section&gt;
    /// &lt;/song&gt;
    /// </code>
    /// A part's sound is the asset Song/&lt;name&gt;/&lt;part name&gt;/&lt;file&gt;. playTimes
    /// defaults to 1 and enemyPart to "" (no enemy notes).
    /// </summary>
    [ContentImporter(".xml", DisplayName = "Song Importer - ValviVan", DefaultProcessor = "PassThroughProcessor")]
    public class SongImporter : ContentImporter<SongContent>
    {
        public override SongContent Import(string filename, ContentImporterContext context)
        {
            ContentIdentity identity = new ContentIdentity(filename, "SongImporter");
            XElement root = Xml.Load(filename, "song", identity);

            SongContent song = new SongContent();
            song.Name = Xml.String(root, "name", identity);
            if (song.Name.Length == 0)
                throw new InvalidContentException("The song name is empty.", identity);
            song.Bpm = Xml.Int(root, "bpm", identity, 1);
            song.Beats = Xml.Int(root, "beats", identity, 1);
            song.NoteValue = Xml.Int(root, "noteValue", identity, 1);
            song.Key = Xml.String(root, "key", identity).Trim();
            if (song.Key.Split(' ').Length != 2)
                throw new InvalidContentException("The key must be a letter and a mode, e.g. \"C Major\".", identity);
            song.Repeat = Xml.Int(root, "repeat", identity, -1);
            song.Structure = Xml.String(root, "structure", identity).Trim();
            if (song.Structure.Length == 0)
                throw new InvalidContentException("The structure is empty.", identity);

            HashSet<char> names = new HashSet<char>();
            foreach (XElement sectionElement in root.Elements("section"))
            {
                string name = Xml.String(sectionElement, "name", identity);
                if (name.Length != 1 || !names.Add(name[0]))
                    throw new InvalidContentException("Section name '" + name + "' is not one character or is used twice.", identity);

                SongSection section = new SongSection();
                section.Name = name[0];
                foreach (XElement phraseElement in sectionElement.Elements("phrase"))
                {
                    SongPhrase phrase = new SongPhrase();
                    phrase.PlayTimes = Xml.OptionalInt(phraseElement, "playTimes", 1, identity);
                    phrase.EnemyPart = Xml.OptionalString(phraseElement, "enemyPart", "").Trim();

                    HashSet<string> partNames = new HashSet<string>(StringComparer.Ordinal);
                    foreach (XElement partElement in phraseElement.Elements("part"))
                    {
                        SongPart part;
                        part.Name = Xml.String(partElement, "name", identity);
                        part.File = Xml.String(partElement, "file", identity);
                        if (part.Name.Length == 0 || part.File.Length == 0 || !partNames.Add(part.Name))
                            throw new InvalidContentException("Section " + name + " has a part with an empty name or file, or two parts named '" + part.Name + "' in one phrase.", identity);
                        phrase.Parts.Add(part);
                    }
                    // Phrase.LoadContent takes the phrase length from its parts.
                    if (phrase.Parts.Count == 0)
                        throw new InvalidContentException("Section " + name + " has a phrase with no part.", identity);
                    section.Phrases.Add(phrase);
                }
                if (section.Phrases.Count == 0)
                    throw new InvalidContentException("Section " + name + " has no phrase.", identity);
                song.Sections.Add(section);
            }

            foreach (char letter in song.Structure)
                if (!names.Contains(letter))
                    throw new InvalidContentException("The structure names section '" + letter + "', which is not defined.", identity);

            return song;
        }
    }

    /// <summary>
    /// Writes exactly what ValviVan.XmlSongReader reads: name, bpm, beats, note value, key,
    /// repeat, structure, section count, then per section its name (a char) and phrase count, per
    /// phrase playTimes, enemy part note set and part count, and per part its name and file.
    /// </summary>
    [ContentTypeWriter]
    public class SongWriter : ContentTypeWriter<SongContent>
    {
        protected override void Write(ContentWriter output, SongContent value)
        {
            output.Write(value.Name);
            output.Write(value.Bpm);
            output.Write(value.Beats);
            output.Write(value.NoteValue);
            output.Write(value.Key);
            output.Write(value.Repeat);
            output.Write(value.Structure);

            output.Write(value.Sections.Count);
            foreach (SongSection section in value.Sections)
            {
                output.Write(section.Name);
                output.Write(section.Phrases.Count);
                foreach (SongPhrase phrase in section.Phrases)
                {
                    output.Write(phrase.PlayTimes);
                    output.Write(phrase.EnemyPart ?? "");
                    output.Write(phrase.Parts.Count);
                    foreach (SongPart part in phrase.Parts)
                    {
                        output.Write(part.Name);
                        output.Write(part.File);
                    }
                }
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "ValviVan.XmlSongReader, ValviVan";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "ValviVan.Song, ValviVan";
        }
    }
}
