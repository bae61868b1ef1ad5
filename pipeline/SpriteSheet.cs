using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace ValviVan.Pipeline
{
    /// <summary>
    /// Build-time form of ValviVan.SpriteSheet: the tile size, the asset names of the sheet's
    /// textures and its animations.
    /// </summary>
    public class SpriteSheetContent
    {
        public Vector2 TileSize;
        public List<string> Textures = new List<string>();
        public List<SheetAnimation> Animations = new List<SheetAnimation>();
    }

    public class SheetAnimation
    {
        public string Name;
        public List<SheetFrame> Frames = new List<SheetFrame>();
    }

    public struct SheetFrame
    {
        /// <summary>Column of the tile in its texture (the frame's x is Id * tile width).</summary>
        public int Id;
        /// <summary>How long the frame shows, in milliseconds.</summary>
        public int Length;
        /// <summary>Index into SpriteSheetContent.Textures.</summary>
        public int Texture;
    }

    /// <summary>
    /// Reads one sprite sheet from a plain XML file:
    /// <code>
    /// &lt;spritesheet tileWidth="64" tileHeight="64"&gt;
    ///   &lt;texture&gt;Engine/Spell/target_fire_sheet&lt;/texture&gt;
    ///   &lt;animation name="hit"&gt;
    ///     &lt;frame id="0" length="80" /&gt;
    ///     &lt;frame id="1" length="80" texture="0" /&gt;
    ///   &lt;/animation&gt;
    /// &lt;/spritesheet&gt;
    /// </code>
    /// Each texture element holds a texture asset name; the textures are numbered from 0 in
    /// document order and a frame's optional texture attribute (default 0) picks one. The first
    /// animation is the one a new Sprite rests on.
    /// </summary>
    [ContentImporter(".xml", DisplayName = "Sprite Sheet Importer - ValviVan", DefaultProcessor = "PassThroughProcessor")]
    public class SpriteSheetImporter : ContentImporter<SpriteSheetContent>
    {
        public override SpriteSheetContent Import(string filename, ContentImporterContext context)
        {
            ContentIdentity identity = new ContentIdentity(filename, "SpriteSheetImporter");
            XElement root = Xml.Load(filename, "spritesheet", identity);

            SpriteSheetContent sheet = new SpriteSheetContent();
            sheet.TileSize = new Vector2(
                Xml.Int(root, "tileWidth", identity, 1),
                Xml.Int(root, "tileHeight", identity, 1));

            foreach (XElement texture in root.Elements("texture"))
            {
                string name = texture.Value.Trim();
                if (name.Length == 0)
                    throw new InvalidContentException("A texture element is empty.", identity);
                sheet.Textures.Add(name);
            }
            if (sheet.Textures.Count == 0)
                throw new InvalidContentException("The sheet names no texture.", identity);

            HashSet<string> names = new HashSet<string>(StringComparer.Ordinal);
            foreach (XElement animationElement in root.Elements("animation"))
            {
                SheetAnimation animation = new SheetAnimation();
                animation.Name = Xml.String(animationElement, "name", identity);
                if (animation.Name.Length == 0 || !names.Add(animation.Name))
                    throw new InvalidContentException("Animation name '" + animation.Name + "' is empty or used twice.", identity);

                foreach (XElement frameElement in animationElement.Elements("frame"))
                {
                    SheetFrame frame;
                    frame.Id = Xml.Int(frameElement, "id", identity, 0);
                    frame.Length = Xml.Int(frameElement, "length", identity, 1);
                    frame.Texture = Xml.OptionalInt(frameElement, "texture", 0, identity);
                    if (frame.Texture < 0 || frame.Texture >= sheet.Textures.Count)
                        throw new InvalidContentException("Animation '" + animation.Name + "' has a frame with texture " +
                            frame.Texture + " but the sheet has " + sheet.Textures.Count + " textures.", identity);
                    animation.Frames.Add(frame);
                }
                if (animation.Frames.Count == 0)
                    throw new InvalidContentException("Animation '" + animation.Name + "' has no frame.", identity);

                sheet.Animations.Add(animation);
            }
            if (sheet.Animations.Count == 0)
                throw new InvalidContentException("The sheet has no animation.", identity);

            return sheet;
        }
    }

    /// <summary>
    /// Writes exactly what ValviVan.SpriteSheetReader reads: tile size, texture count and names,
    /// animation count, then per animation its name, frame count and per frame id, length (ms) and
    /// texture index.
    /// </summary>
    [ContentTypeWriter]
    public class SpriteSheetWriter : ContentTypeWriter<SpriteSheetContent>
    {
        protected override void Write(ContentWriter output, SpriteSheetContent value)
        {
            output.Write(value.TileSize);

            output.Write(value.Textures.Count);
            foreach (string texture in value.Textures)
                output.Write(texture);

            output.Write(value.Animations.Count);
            foreach (SheetAnimation animation in value.Animations)
            {
                output.Write(animation.Name);
                output.Write(animation.Frames.Count);
                foreach (SheetFrame frame in animation.Frames)
                {
                    output.Write(frame.Id);
                    output.Write(frame.Length);
                    output.Write(frame.Texture);
                }
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "ValviVan.SpriteSheetReader, ValviVan";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "ValviVan.SpriteSheet, ValviVan";
        }
    }

    /// <summary>Small helpers shared by the importers.</summary>
    static class Xml
    {
        public static XElement Load(string filename, string rootName, ContentIdentity identity)
        {
            XDocument document;
            try
            {
                document = XDocument.Load(filename);
            }
            catch (Exception e)
            {
                throw new InvalidContentException("Not readable XML: " + e.Message, identity, e);
            }
            if (document.Root == null || document.Root.Name.LocalName != rootName)
                throw new InvalidContentException("The root element must be <" + rootName + ">.", identity);
            return document.Root;
        }

        public static string String(XElement element, string attribute, ContentIdentity identity)
        {
            XAttribute a = element.Attribute(attribute);
            if (a == null)
                throw new InvalidContentException("<" + element.Name.LocalName + "> lacks the attribute " + attribute + ".", identity);
            return a.Value;
        }

        public static string OptionalString(XElement element, string attribute, string fallback)
        {
            XAttribute a = element.Attribute(attribute);
            return a == null ? fallback : a.Value;
        }

        public static int Int(XElement element, string attribute, ContentIdentity identity, int minimum)
        {
            return Parse(element, attribute, String(element, attribute, identity), identity, minimum);
        }

        public static int OptionalInt(XElement element, string attribute, int fallback, ContentIdentity identity)
        {
            XAttribute a = element.Attribute(attribute);
            return a == null ? fallback : Parse(element, attribute, a.Value, identity, int.MinValue);
        }

        static int Parse(XElement element, string attribute, string text, ContentIdentity identity, int minimum)
        {
            int value;
            if (!int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) || value < minimum)
                throw new InvalidContentException("<" + element.Name.LocalName + "> " + attribute + "=\"" + text +
                    "\" is not a whole number of at least " + minimum + ".", identity);
            return value;
        }
    }
}
