using System;
using System.Collections.Generic;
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
            XElement root = XDocument.Load(filename).Root;

            SpriteSheetContent sheet = new SpriteSheetContent();
            sheet.TileSize = new Vector2((int)root.Attribute("tileWidth"), (int)root.Attribute("tileHeight"));

            foreach (XElement texture in root.Elements("texture"))
                sheet.Textures.Add(texture.Value.Trim());

            foreach (XElement animationElement in root.Elements("animation"))
            {
                SheetAnimation animation = new SheetAnimation();
                animation.Name = (string)animationElement.Attribute("name");
                foreach (XElement frameElement in animationElement.Elements("frame"))
                {
                    SheetFrame frame;
                    frame.Id = (int)frameElement.Attribute("id");
                    frame.Length = (int)frameElement.Attribute("length");
                    frame.Texture = (int?)frameElement.Attribute("texture") ?? 0;
                    animation.Frames.Add(frame);
                }
                sheet.Animations.Add(animation);
            }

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
}
