using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace ValviVan
{
    /// <summary>
    /// Draws characters 32 to 131 (100 glyphs) from a 10 by 10 grid in one texture, or from one
    /// texture per character when isSplit is set.
    /// </summary>
    class BitmapFont
    {
        public enum Justification { LEFT, RIGHT, CENTER }

        /// <summary>
        /// Pixels added after every glyph before scaling, so a scaled string also scales its
        /// spacing.
        /// </summary>
        public const int kern = 2;

        private const int ASCII_FIRST = 32;
        /// <summary>
        /// 131 - 32 + 1 = 100 characters, which fills the 10 by 10 grid exactly.
        /// </summary>
        private const int ASCII_LAST = 131;

        //This is a texture containing the font.
        private Texture2D[] image;

        /// <summary>
        /// When true, each file in the folder is one character and is named by its decimal ASCII
        /// code.
        /// </summary>
        private bool isSplit;

        //This dictionary maps a character to it's position in the font.
        //For example. '0' might be stored at (32, 0, 32, 32) in the image texture.
        private Dictionary<byte, Rectangle> grids;

        //This is the size of a single character.
        private Vector2 gridSize;

        private string filename;

        private int tilesAcross;
        private int tilesDown;

        /// <summary>
        /// Height of the image
        /// </summary>
        public int Height { get { return image[0].Height; } }

        /// <summary>
        /// Loads a font, generating the dictionary. Assumes that the grid is composed of size x size squares
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="isSplit">Whether each character is stored in its own file.</param>
        public BitmapFont(string filename, bool isSplit)
        {
            this.filename = filename;
            this.isSplit = isSplit;
            tilesAcross = 10;
            tilesDown = 10;
            LoadContent();
        }

        public void LoadContent()
        {
            // Load the image from a file
            if (isSplit)
            {
                // Every file name without its extension must parse as an integer, e.g. "65.png"
                // lands at index 33; the texture is then loaded by folder and name through the
                // content manager.
                string[] filenames = System.IO.Directory.GetFiles("Content/" + filename);
                image = new Texture2D[tilesAcross * tilesDown];

                foreach (string file in filenames)
                {
                    image[ConvertToIndex(Convert.ToInt32(Path.GetFileNameWithoutExtension(file)))] = Global.gameProperties.content.Load<Texture2D>(filename + "/" + Path.GetFileNameWithoutExtension(file));
                }

                //find the first instance in our font set to use as the gridSize
                int index = 0;
                // The first loaded character sets the cell size used for every character.
                while (image[index] == null && index < image.Length)
                    index++;

                gridSize = new Vector2(image[index].Width, image[index].Height);

            }
            else
            {
                //loads the image from a single file
                image = new Texture2D[1];
                image[0] = Global.gameProperties.content.Load<Texture2D>(filename);
                // A 320 by 320 sheet gives 32 by 32 cells.
                gridSize = new Vector2(image[0].Width / tilesAcross, image[0].Height / tilesDown);
            }

            grids = new Dictionary<byte, Rectangle>();

            //This iterates through every character known
            for (byte c = ASCII_FIRST; c <= ASCII_LAST; c++)
            {
                int index = 0;

                //Gets the index of the tileset that the character goes in.
                if (isSplit)
                    index = ConvertToIndex(c);

                // In sheet mode index stays 0, so every character reads from the single texture.
                if (image[index] != null)
                {
                    // Get the pixel buffer for this character.
                    int gridArea = (int)(gridSize.X * gridSize.Y);
                    Color[] data = new Color[gridArea];
                    image[index].GetData<Color>(0, GetGrid((char)c), data, 0, gridArea);

                    //first, find the numbe rof pixels that are transparent on the left side
                    int startCrop = (int)gridSize.X;
                    // startCrop becomes the leftmost column (i % cell width) that holds any pixel
                    // with alpha above zero.
                    for (int i = 0; i < data.Length; i++)
                    {
                        if ((data[i].A > 0) && (i % (int)gridSize.X < startCrop))
                            startCrop = i % (int)gridSize.X;
                    }

                    //second, find the numbe rof pixels that are transparent on the right side
                    int endCrop = 0;
                    // endCrop becomes the rightmost column that holds any pixel with alpha above
                    // zero.
                    for (int i = 0; i < data.Length; i++)
                    {
                        if ((data[i].A > 0) && (i % (int)gridSize.X > endCrop))
                            endCrop = i % (int)gridSize.X;
                    }

                    //Now create the rectangle, but cropped.
                    Rectangle rect = GetGrid((char)c);
                    rect.X += startCrop;
                    // Width becomes endCrop - startCrop + 1, since endCrop is inked too; in a 32
                    // wide cell with ink in columns 5 to 20 this gives X + 5 and width 16.
                    rect.Width -= (startCrop + ((int)gridSize.X - endCrop - 1));

                    //hardcoding the space width
                    if (c == ASCII_FIRST)
                    {
                        // A space has no visible pixels to measure, so its rectangle is set by
                        // hand: its own cell, the first one, reusing the value 32 as its width.
                        rect.X = 0;
                        rect.Width = ASCII_FIRST;
                    }
                    //Add the cropped rectangle to our dictionary.
                    grids.Add(c, rect);
                }
                else
                {
                    //this is an empty image. Create a null rectangle.
                    grids.Add(c, Rectangle.Empty);
                }
            }
        }

        /// <summary>
        /// Character code to slot: ' ' gives 0, 'A' (65) gives 33.
        /// </summary>
        public int ConvertToIndex(int ascii)
        {
            return (ascii - ASCII_FIRST);
        }

        public int ConvertToAscii(int index)
        {
            return (index + ASCII_FIRST);
        }

        /// <summary>
        /// Puts a comma before every third character counted from the right, never before the
        /// first: "1234567" gives "1,234,567".
        /// </summary>
        public static string FormatNumber(string text)
        {
            string newString = "";

            char[] temp = text.ToCharArray();
            int counter = 0;
            for (int i = temp.Length - 1; i >= 0; i--)
            {
                counter++;
                newString = temp[i] + newString;

                if (counter % 3 == 0 && i != 0)
                {
                    newString = "," + newString;
                }
            }

            return newString;
        }

        public static string FormatTime(string time)
        {
            if (time.Length <= 1)
                return time;

            // Takes 5 characters starting at index 3, so longer input needs at least 8 characters;
            // "00:01:23.45" gives "01:23".
            time = time.Substring(3, 5);//simple, right?
            return time;
        }

        /// <summary>
        /// Draw a string.
        /// </summary>
        public void DrawStringVertical(SpriteBatch batch, string text, Vector2 position, float scale, Justification align, Color color)
        {
            // Holds the total height here, since characters are stacked downward using each
            // glyph's cropped height.
            int width = 0;
            char[] textChar = text.ToCharArray();
            for (int i = 0; i < textChar.Length; i++)
            {
                // Glyphs are looked up by (byte)char, so text may only contain characters 32 to
                // 131; any other key is missing from grids.
                width += grids[(byte)textChar[i]].Height + kern;
            }

            width = (int)(width * scale);

            //Justification
            switch (align)
            {
                case Justification.CENTER:
                    // Centering moves the start up by half the scaled total height.
                    position -= new Vector2(0, width / 2);
                    break;
                case Justification.RIGHT:
                    position -= new Vector2(0, width);
                    break;
                default:
                    break;
            }
            //End justification

            int textX = 0;
            for (int i = 0; i < textChar.Length; i++)
            {
                int index = 0;

                if (isSplit)
                    index = ConvertToIndex((byte)textChar[i]);

                // In split mode a character with no image is skipped and does not move the next
                // one.
                if (image[index] != null)
                {
                    batch.Draw(image[index],
                        position + new Vector2(0, textX),
                        grids[(byte)textChar[i]],
                        color, 0, Vector2.Zero, scale, SpriteEffects.None, 0); //get the letter, find its grid, and draw it!
                    // Each step is truncated after scaling, so the drawn total can fall short of
                    // the width measured above; at scale 1.5 a step of 31 + 2 becomes 49.
                    textX += (int)((kern + grids[(byte)textChar[i]].Height) * scale);
                }
            }
        }

        /// <summary>
        /// Sums cropped width plus kern for every glyph, trailing kern included, then scales once:
        /// widths 10 and 12 at scale 2 give 52.
        /// </summary>
        public int GetStringWidth(string str, float scale)
        {
            char[] textChar = str.ToCharArray();
            int width = 0;
            for (int i = 0; i < textChar.Length; i++)
            {
                width += grids[(byte)textChar[i]].Width + kern;
            }
            return (int)(width * scale);
        }
        /// <summary>
        /// Draw a string.
        /// </summary>
        public void DrawString(SpriteBatch batch, string text, Vector2 position, float scale, Justification align, Color color)
        {
            // Zero-filled arrays, so every glyph is drawn unrotated and without offset.
            DrawString(batch, new float[text.Length], new Vector2[text.Length], text, position, scale, align, color);
        }

        public void DrawString(SpriteBatch batch, string text, Vector2 position, Justification align)
        {
            DrawString(batch, text, position, 1f, align);
        }

        public void DrawString(SpriteBatch batch, string text, Vector2 position, float scale, Justification align)
        {
            DrawString(batch, text, position, scale, align, Color.White);
        }

        /// <summary>
        /// When given, charAngles and charOffsets are read per character and must be at least as
        /// long as text; null becomes all zeros.
        /// </summary>
        public void DrawString(SpriteBatch batch, float[] charAngles, Vector2[] charOffsets, string text, Vector2 position, float scale, Justification align, Color color)
        {
            int width = 0;
            char[] textChar = text.ToCharArray();
            if (charAngles == null)
                charAngles = new float[textChar.Length];
            if (charOffsets == null)
                charOffsets = new Vector2[textChar.Length];

            width = GetStringWidth(text, scale);

            //Justification
            switch (align)
            {
                case Justification.CENTER:
                    position -= new Vector2(width / 2, 0);
                    break;
                case Justification.RIGHT:
                    position -= new Vector2(width, 0);
                    break;
                default:
                    break;
            }
            //End justification

            int textX = 0;
            for (int i = 0; i < textChar.Length; i++)
            {
                int index = 0;

                if (isSplit)
                    index = ConvertToIndex((byte)textChar[i]);

                if (image[index] != null)
                {
                    // The origin is half the glyph's rectangle (it is measured from the source
                    // rectangle) and the position is moved by that half scaled, so at angle zero
                    // the glyph keeps nearly the same top-left while rotation pivots around the
                    // glyph's centre.
                    batch.Draw(image[index],
                        position + new Vector2(textX, 0) + charOffsets[i] + scale * new Vector2(grids[(byte)textChar[i]].Width, grids[(byte)textChar[i]].Height) / 2,
                        grids[(byte)textChar[i]],
                        color, charAngles[i], new Vector2(grids[(byte)textChar[i]].Width / 2, grids[(byte)textChar[i]].Height / 2), scale, SpriteEffects.None, 0); //get the letter, find its grid, and draw it!
                    textX += (int)((kern + grids[(byte)textChar[i]].Width) * scale);
                }
            }
        }

        /// <summary>
        /// Draw a string inside a rectangle.
        /// </summary>
        public void DrawString(SpriteBatch batch, string text, Rectangle destination, Justification align, Color color)
        {
            int width = 0;
            int height = 0;
            char[] textChar = text.ToCharArray();
            for (int i = 0; i < textChar.Length; i++)
            {
                width += grids[(byte)textChar[i]].Width + kern;
                // The height comes from the last character; in sheet mode all cells share one
                // height.
                height = grids[(byte)textChar[i]].Height;
            }

            // scale fits both sides while yScale fills the height: text 100 by 32 into 50 by 64
            // gives widths at 0.5 and heights at 2.
            float scale = Math.Min((float)destination.Height / height,
                (float)destination.Width / width);

            float yScale = (float)destination.Height / height;

            // Justified by the width the glyphs take once scaled.
            width = (int)(width * scale);
            switch (align)
            {
                case Justification.CENTER:
                    destination.X = destination.X - width / 2 + destination.Width / 2;
                    break;
                case Justification.RIGHT:
                    destination.X = destination.X - width + destination.Width;
                    break;
                default:
                    break;
            }

            int textX = 0;
            for (int i = 0; i < textChar.Length; i++)
            {
                int index = 0;

                if (isSplit)
                    index = ((byte)textChar[i]) - ASCII_FIRST;

                // In split mode a character with no image is skipped, as in the other draws.
                if (image[index] != null)
                {
                    batch.Draw(image[index],
                        new Rectangle(destination.X + textX, destination.Y, (int)(grids[(byte)textChar[i]].Width * scale), (int)(grids[(byte)textChar[i]].Height * yScale)),
                        grids[(byte)textChar[i]],
                        color, 0, Vector2.Zero, SpriteEffects.None, 0); //get the letter, find its grid, and draw it!

                    textX += (int)((kern + grids[(byte)textChar[i]].Width) * scale);
                }
            }
        }

        /// <summary>
        /// This function returns a rectangle based on the character given.
        /// </summary>
        /// <param name="character">The character.</param>
        /// <returns></returns>
        private Rectangle GetGrid(char character)
        {
            // Split mode uses the whole image of the character; sheet mode uses its cell.
            if (isSplit)
            {
                if (image[ConvertToIndex(character)] != null)
                    return new Rectangle(0, 0, image[ConvertToIndex(character)].Width, image[ConvertToIndex(character)].Height);

                else
                    return Rectangle.Empty;
            }

            // Slot 33 ('A') with 32 pixel cells gives column 3, row 3, i.e. (96, 96, 32, 32).
            return new Rectangle(
                        ((ConvertToIndex(character)
                        % tilesAcross) * (int)gridSize.X),
                        ((int)Math.Floor((double)ConvertToIndex(character) / tilesAcross)) * (int)gridSize.Y,
                        (int)gridSize.X,
                        (int)gridSize.Y);
        }
    }

    /// <summary>
    /// Reveals text letter by letter: a new letter starts every letterAnimDelay, and each letter's
    /// progress counts down from letterAnimTime to zero.
    /// </summary>
    abstract class BitmapFontAnimation
    {
        public string text;
        public BitmapFont font;
        protected TimeSpan letterAnimTime;
        TimeSpan letterAnimDelay;
        TimeSpan nextLetter;
        protected int currentLetter;
        protected TimeSpan[] progresses;

        /// <summary>
        /// Becomes false once the last letter has started, while earlier letters may still be
        /// counting down.
        /// </summary>
        public bool IsPlaying { get { return currentLetter < progresses.Length; } }

        public BitmapFontAnimation(BitmapFont font, string text, TimeSpan letterAnimTime, TimeSpan letterAnimDelay)
        {
            this.text = text;
            this.font = font;
            progresses = new TimeSpan[text.Length];
            for (int i = 0; i < progresses.Length; i++)
            {
                progresses[i] = TimeSpan.Zero;
            }

            this.letterAnimTime = letterAnimTime;
            this.letterAnimDelay = letterAnimDelay;
            // Starts as finished, so nothing moves until Animate is called.
            this.currentLetter = progresses.Length;
        }

        /// <summary>
        /// Sets the text
        /// </summary>
        /// <param name="text">New text</param>
        public virtual void SetText(string text)
        {
            this.text = text;
            // The new array is all zero, so every letter rests, and currentLetter is left as it
            // was.
            this.progresses = new TimeSpan[text.Length];
        }

        abstract public void Draw(SpriteBatch batch, Vector2 position, float scale, BitmapFont.Justification align, Color color);

        /// <summary>
        /// Needs non-empty text, since the first letter is started at index 0.
        /// </summary>
        public void Animate()
        {
            currentLetter = 0;
            progresses[currentLetter] = letterAnimTime;
            nextLetter = letterAnimDelay;
        }

        public void Update(GameTime gameTime)
        {
            // At most one new letter starts per update, however long the frame took.
            nextLetter -= gameTime.ElapsedGameTime;
            if (nextLetter <= TimeSpan.Zero)
            {
                nextLetter = letterAnimDelay;
                currentLetter++;
                if (currentLetter < progresses.Length)
                    progresses[currentLetter] = letterAnimTime;
            }

            for (int i = 0; i < progresses.Length; i++)
            {
                // Clamped at zero so finished letters draw at rest.
                progresses[i] -= gameTime.ElapsedGameTime;
                if (progresses[i] <= TimeSpan.Zero)
                    progresses[i] = TimeSpan.Zero;
            }
        }
    }

    class WiggleText : BitmapFontAnimation
    {
        public WiggleText(BitmapFont font, string text, TimeSpan letterAnimTime, TimeSpan letterAnimDelay)
            : base(font, text, letterAnimTime, letterAnimDelay)
        {
        }
        public override void Draw(SpriteBatch batch, Vector2 position, float scale, BitmapFont.Justification align, Color color)
        {
            float[] charAngles = new float[text.Length];
            for (int i = 0; i < charAngles.Length; i++)
            {
                // Swings at 40 radians per second with an amplitude of 0.2 radians; zero progress
                // gives no tilt.
                charAngles[i] = (float)Math.Sin(progresses[i].TotalSeconds * 40) / 5;
            }
            font.DrawString(batch, charAngles, null, text, position, scale, align, color);
        }
    }

    class BounceText : BitmapFontAnimation
    {
        public BounceText(BitmapFont font, string text, TimeSpan letterAnimTime, TimeSpan letterAnimDelay)
            : base(font, text, letterAnimTime, letterAnimDelay)
        {
        }
        public override void Draw(SpriteBatch batch, Vector2 position, float scale, BitmapFont.Justification align, Color color)
        {
            Vector2[] charOffsets = new Vector2[text.Length];
            for (int i = 0; i < charOffsets.Length; i++)
            {
                // 3000 t (t - T) is negative while 0 < t < T, so letters rise; with T = 0.2 s the
                // peak at t = 0.1 s is 30 pixels up.
                charOffsets[i] = new Vector2(0, (float)(3000 * progresses[i].TotalSeconds * (progresses[i].TotalSeconds - letterAnimTime.TotalSeconds)));
            }
            font.DrawString(batch, new float[text.Length], charOffsets, text, position, scale, align, color);
        }
    }

    class SlotText : BitmapFontAnimation
    {
        public string oldText;

        public SlotText(BitmapFont font, string text, string oldText, TimeSpan letterAnimTime, TimeSpan letterAnimDelay)
            : base(font, text, letterAnimTime, letterAnimDelay)
        {
            this.oldText = oldText;
        }

        public override void SetText(string text)
        {
            base.SetText(text);
            // Sized to the longer of the two texts so every column can animate.
            this.progresses = new TimeSpan[Math.Max(text.Length, oldText.Length)];
        }

        public override void Draw(SpriteBatch batch, Vector2 position, float scale, BitmapFont.Justification align, Color color)
        {
            {
                // Pads the shorter text with spaces so old and new line up column by column;
                // padding the new text goes through SetText, which zeroes progresses, but only
                // while it is still shorter.
                int length = Math.Max(oldText.Length, text.Length);

                if (oldText.Length < length)
                {
                    for (int i = oldText.Length; i < length; i++)
                    {
                        oldText += " ";
                    }
                }

                if (text.Length < length)
                {
                    string temp = "";

                    for (int i = 0; i < length - text.Length; i++)
                    {
                        temp += " ";
                    }

                    SetText(text + temp);
                }
            }

            Vector2[] charOffsets = new Vector2[text.Length];
            for (int i = 0; i < Math.Min(progresses.Length, charOffsets.Length); i++)
            {
                // -1000 t (t - T) is positive, so letters drop; with T = 0.2 s the peak is 10
                // pixels down.
                charOffsets[i] = new Vector2(0, (float)(-1000 * progresses[i].TotalSeconds * (progresses[i].TotalSeconds - letterAnimTime.TotalSeconds)));
            }
            // Letters before currentLetter show the new text, the rest the old: "1234" to "5678"
            // at currentLetter 2 shows "5634".
            font.DrawString(batch, new float[text.Length], charOffsets,
                (text.Length > currentLetter) ? ((text.Substring(0, currentLetter)) + (oldText.Substring(currentLetter))) : text,
                position, scale, align, color);
        }
    }
}
