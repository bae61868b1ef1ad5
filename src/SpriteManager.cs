/*
 * Sprites play frame-timed animations from sprite sheets that the content pipeline reads.
 * SpriteSheetReader builds a SpriteSheet from a tile size, a list of texture names and named
 * animations whose frames give a column, a length in milliseconds and a texture index, then loads
 * those textures. Each Sprite registers itself with the global SpriteManager, whose Update counts
 * down the sprite's current frame time and advances frames; Draw then asks the sheet for that
 * frame's tile. A sheet must hold at least one animation before a Sprite is built on it, since the
 * constructors start on one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ValviVan
{
    /// <summary>
    /// Holds the sprites that register themselves on construction and advances each one every
    /// update. It holds them weakly, so a sprite the game drops can be collected; its finalizer
    /// then removes it on the finalizer thread, hence the lock.
    /// </summary>
    class SpriteManager
    {
        List<WeakReference<Sprite>> sprites;
        public SpriteManager()
        {
            sprites = new List<WeakReference<Sprite>>();
        }
        public void AddSprite(Sprite sprite)
        {
            lock (sprites)
                sprites.Add(new WeakReference<Sprite>(sprite));
        }
        public void RemoveSprite(Sprite sprite)
        {
            // A collected sprite's reference is already empty, so empty ones go too.
            lock (sprites)
                sprites.RemoveAll(reference => !reference.TryGetTarget(out Sprite held) || held == sprite);
        }
        /// <summary>
        /// Walks the list backwards while holding the same lock that AddSprite and RemoveSprite
        /// take. References whose sprite was collected are skipped here and are not removed.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            lock (sprites)
                for (int i = sprites.Count - 1; i >= 0; i--)
                {
                    Sprite sprite;
                    if (sprites[i].TryGetTarget(out sprite))
                        sprite.Update(gameTime);
                }
        }
    }

    class Sprite
    {
        private SpriteSheet sheet;

        public Vector2 position;
        private int frame;
        private string animation;
        private TimeSpan thisFrame;
        /// <summary>
        /// When set, every frame's time is rescaled so the whole animation lasts this long; when
        /// null, each frame keeps its own length.
        /// </summary>
        private TimeSpan? animationLength;
        public void SetSpriteSheet(SpriteSheet sheet)
        {
            this.sheet = sheet;
        }
        public int Width { get { return sheet.Width; } }
        public int Height { get { return sheet.Height; } }
        public bool isPlaying
        {
            get;
            private set;
        }
        public bool isPaused
        {
            get;
            private set;
        }
        public bool isLooping
        {
            get;
            private set;
        }
        public Sprite(SpriteSheet sheet)
        {
            this.sheet = sheet;
            // Starts on whichever key the dictionary enumerates first. ElementAt(0) throws if the
            // sheet has no animations.
            SetFrame(sheet.animations.Keys.ElementAt(0), 0);
            Stop();
            Global.gameProperties.spriteManager.AddSprite(this);
        }
        public Sprite(SpriteSheet sheet, Vector2 position)
        {
            this.sheet = sheet;
            this.position = position;
            SetFrame(sheet.animations.Keys.ElementAt(0), 0);
            Stop();
            Global.gameProperties.spriteManager.AddSprite(this);
        }
        /// <summary>
        /// Runs on the finalizer thread once the sprite is unreachable, which is why SpriteManager
        /// locks its list.
        /// </summary>
        ~Sprite()
        {
            Global.gameProperties.spriteManager.RemoveSprite(this);
        }
        /// <summary>
        /// Clears the loop flag and any length override as well, so Loop must be called after
        /// PlayAnimation and not before it.
        /// </summary>
        public void Stop()
        {
            thisFrame = TimeSpan.Zero;
            isPlaying = false;
            animationLength = null;
            isLooping = false;
            isPaused = false;
        }
        public void Pause()
        {
            isPaused = true;
        }
        public void Resume()
        {
            isPaused = false;
        }
        public void Loop()
        {
            isLooping = true;
        }
        /// <summary>
        /// Advances at most one frame per call. Any overshoot is taken from the next frame's time:
        /// with 10 ms left, 16 ms elapsed and a 100 ms next frame, thisFrame becomes 94 ms. If the
        /// overshoot is longer than that frame, thisFrame goes negative and the next call advances
        /// again, carrying the debt forward.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (isPlaying && !isPaused)
            {
                    if (thisFrame > gameTime.ElapsedGameTime)
                    {
                        thisFrame -= gameTime.ElapsedGameTime;
                    }
                    else
                    {
                        frame++;
                        if (frame >= sheet.animations[animation].frames.Count)
                        {
                            if (!isLooping)
                            {
                                // Steps back so the last frame stays on screen once a non-looping
                                // animation ends.
                                frame--;
                                Stop();
                                return;
                            }
                            frame = 0;
                        }
                        if (animationLength != null)
                        {
                            // Frame length times requested length over the animation's natural
                            // length. For example, a 100 ms frame in a 400 ms animation stretched
                            // to 800 ms lasts 200 ms.
                            thisFrame = new TimeSpan(0, 0, 0, 0, (int)(sheet.animations[animation].frames[frame].length.TotalMilliseconds * animationLength.Value.TotalMilliseconds / sheet.animations[animation].Length.TotalMilliseconds)) -
                                (gameTime.ElapsedGameTime - thisFrame);
                        }
                        else
                        {
                            thisFrame = sheet.animations[animation].frames[frame].length - (gameTime.ElapsedGameTime - thisFrame);
                        }
                    }
            }
        }
        /// <summary>
        /// Shows a fixed frame. The Stop call halts any animation that is playing.
        /// </summary>
        public void SetFrame(string animation, int frame)
        {
            this.animation = animation;
            this.frame = frame;
            Stop();
        }
        /// <summary>
        /// Stop runs before the fields are set because it clears animationLength and isLooping.
        /// Frame is reset to 0 before its length is read.
        /// </summary>
        public void PlayAnimation(string animation)
        {
            isPaused = false;
            Stop();
            this.animation = animation;
            this.animationLength = null;
            this.frame = 0;
            this.isPlaying = true;
            this.thisFrame = sheet.animations[animation].frames[frame].length;
        }
        public void PlayAnimation(string animation, TimeSpan length)
        {
            isPaused = false;
            Stop();
            this.animation = animation;
            this.animationLength = length;
            this.frame = 0;
            this.isPlaying = true;
            // The first frame is stretched like the rest.
            this.thisFrame = new TimeSpan(0, 0, 0, 0, (int)(sheet.animations[animation].frames[frame].length.TotalMilliseconds * length.TotalMilliseconds / sheet.animations[animation].Length.TotalMilliseconds));
        }

        #region SpriteBatch.Draw

        /// <summary>
        /// The current frame supplies both the texture index and the tile column that
        /// SpriteSheet.Draw cuts out.
        /// </summary>
        public void Draw(SpriteBatch batch, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects)
        {
            sheet.Draw(batch, position, sheet.animations[animation].frames[frame].file, sheet.animations[animation].frames[frame].id, color, rotation, origin, scale, effects);
        }

        public void Draw(SpriteBatch batch, Vector2 position, Color color, float rotation, Vector2 origin, float scale)
        {
            sheet.Draw(batch, position, sheet.animations[animation].frames[frame].file, sheet.animations[animation].frames[frame].id, color, rotation, origin, scale, SpriteEffects.None);
        }

        public void Draw(SpriteBatch batch, Color color, float rotation, Vector2 origin, float scale)
        {
            sheet.Draw(batch, position, sheet.animations[animation].frames[frame].file, sheet.animations[animation].frames[frame].id, color, rotation, origin, scale, SpriteEffects.None);
        }

        /// <summary>
        /// Draws at this position with no rotation, a zero origin and a scale of 1.
        /// </summary>
        public void Draw(SpriteBatch batch, Vector2 position, Color color)
        {
            Draw(batch, position, color, 0f, Vector2.Zero, 1f);
        }

        public void Draw(SpriteBatch batch, Color color)
        {
            Draw(batch, position, color);
        }

        #endregion  
    }

    /// <summary>
    /// Each texture holds frames in a single row of equal tiles, all tileSize in size.
    /// </summary>
    class SpriteSheet
    {
        public Dictionary<string, Animation> animations;

        public List<string> files;

        public Vector2 tileSize { get; private set; }
        public List<Texture2D> textures;
        public int Width { get { return (int)tileSize.X; } }
        public int Height { get { return (int)tileSize.Y; } }
        public SpriteSheet(Vector2 tileSize)
        {
            this.tileSize = tileSize;
            animations = new Dictionary<string, Animation>();
            files = new List<string>();
            textures = new List<Texture2D>();
        }
        public int FrameCount(string animation)
        {
            return animations[animation].frames.Count;
        }
        /// <summary>
        /// Loads every named texture in list order, so a frame's file value is an index into both
        /// lists.
        /// </summary>
        public void LoadContent()
        {
            foreach (string file in files)
                textures.Add(Global.gameProperties.content.Load<Texture2D>(file));
        }

        /// <summary>
        /// The source tile is column frame at row 0. With 32-pixel tiles on a 128-pixel-wide
        /// texture, frames 0 to 3 are valid and 4 throws. Every tile is drawn at layer depth 0.9.
        /// </summary>
        public void Draw(SpriteBatch batch, Vector2 position, int file, int frame, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects)
        {
            if (frame * tileSize.X >= textures[file].Width || frame < 0)
                throw new ArgumentOutOfRangeException("frame");
            //             texture,                  position, sourceRectangle,                       color, rotation, origin, scale, effects, layerDepth
            batch.Draw(textures[file], position, new Rectangle((int)(frame * tileSize.X), 0, (int)tileSize.X, (int)tileSize.Y),
                color, rotation, origin, scale, effects, 0.9f);
        }

        public void AddAnimation(Animation animation)
        {
            animations.Add(animation.name, animation);
        }

        public void AddFile(string filename)
        {
            files.Add(filename);
        }
    }
    class Animation
    {
        public string name;
        public List<Frame> frames;
        /// <summary>
        /// Recomputed on every read by summing frame lengths. Scaled playback in Sprite divides by
        /// this value.
        /// </summary>
        public TimeSpan Length
        {
            get
            {
                TimeSpan toReturn = TimeSpan.Zero;
                foreach (Frame frame in frames)
                {
                    toReturn += frame.length;
                }
                return toReturn;
            }
        }
        public Animation(string name)
        {
            this.name = name;
            frames = new List<Frame>();
        }
        public void AddFrame(Frame frame)
        {
            frames.Add(frame);
        }
    }
    struct Frame
    {
        public int id;
        public TimeSpan length;
        public int file;
        /// <summary>
        /// Length arrives in milliseconds and is stored as a TimeSpan.
        /// </summary>
        public Frame(int id, int length, int file)
        {
            this.id = id;
            this.file = file;
            this.length = new TimeSpan(0, 0, 0, 0, length);
        }                            
    }

    class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        /// <summary>
        /// The reads must follow the stored order: tile size, file count and names, then for each
        /// animation its name, frame count and, per frame, id, length and file. The existing
        /// instance is ignored.
        /// </summary>
        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            SpriteSheet toReturn = new SpriteSheet(input.ReadVector2());//size of each frame

            int filesCount = input.ReadInt32();
            for (int i = 0; i < filesCount; i++)//for each file
            {
                toReturn.AddFile(input.ReadString());
            }

            int animationCount = input.ReadInt32();
            for (int i = 0; i < animationCount; i++)//for each animation
            {
                Animation animation = new Animation(input.ReadString());//its name

                int frameCount = input.ReadInt32();
                for (int j = 0; j < frameCount; j++)//for each frame
                {
                    animation.AddFrame(new Frame(input.ReadInt32(), input.ReadInt32(), input.ReadInt32()));//its id, length, and file
                }

                toReturn.AddAnimation(animation);
            }
            // Textures load as the sheet is read, through the global content manager, so the sheet
            // can be drawn as soon as it is returned.
            toReturn.LoadContent();//load all images
            return toReturn;
        }
    }
}
