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
            XElement root = XDocument.Load(filename).Root;

            SongContent song = new SongContent();
            song.Name = (string)root.Attribute("name");
            song.Bpm = (int)root.Attribute("bpm");
            song.Beats = (int)root.Attribute("beats");
            song.NoteValue = (int)root.Attribute("noteValue");
            song.Key = (string)root.Attribute("key");
            song.Repeat = (int)root.Attribute("repeat");
            song.Structure = (string)root.Attribute("structure");

            foreach (XElement sectionElement in root.Elements("section"))
            {
                SongSection section = new SongSection();
                section.Name = ((string)sectionElement.Attribute("name"))[0];
                foreach (XElement phraseElement in sectionElement.Elements("phrase"))
                {
                    SongPhrase phrase = new SongPhrase();
                    phrase.PlayTimes = (int?)phraseElement.Attribute("playTimes") ?? 1;
                    phrase.EnemyPart = (string)phraseElement.Attribute("enemyPart") ?? "";
                    foreach (XElement partElement in phraseElement.Elements("part"))
                    {
                        SongPart part;
                        part.Name = (string)partElement.Attribute("name");
                        part.File = (string)partElement.Attribute("file");
                        phrase.Parts.Add(part);
                    }
                    section.Phrases.Add(phrase);
                }
                song.Sections.Add(section);
            }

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
