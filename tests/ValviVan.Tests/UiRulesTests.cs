/*
 * Tests rules behind the interface. They cover InputState's keys for lanes, elements and digits,
 * Direction wrapping and enemy-to-element mapping, and BitmapFont number and time formatting. They
 * also cover glyph widths, justified, partial and rotated drawing, SlotText, and Sprite frame
 * timing over a SpriteSheet. Ink renders a draw into a 400 by 200 target through
 * GameFixture.Render and returns the bounds of its non-transparent pixels for the font checks.
 * FrameOf reads a sprite's private frame index through reflection, and Step feeds the sprite
 * updates of the given lengths.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValviVan.Engine;
using ValviVan.GameScreens;
using Xunit;

namespace ValviVan.Tests
{
    [Collection("Game")]
    public class UiRulesTests
    {
        readonly GameFixture game;

        public UiRulesTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void KeysGiveLanesWhileHeldElementsAndNumbersOnlyWhenNew()
        {
            game.Run(() =>
            {
                // In Direction order (N, NE, ... NW) and in Element order (EARTH, FIRE, WATER, WIND).
                Keys[] letters = { Keys.W, Keys.E, Keys.D, Keys.C, Keys.S, Keys.Z, Keys.A, Keys.Q };
                Keys[] numbers = { Keys.NumPad8, Keys.NumPad9, Keys.NumPad6, Keys.NumPad3, Keys.NumPad2, Keys.NumPad1, Keys.NumPad4, Keys.NumPad7 };
                Keys[] elements = { Keys.K, Keys.L, Keys.J, Keys.I }, arrows = { Keys.Down, Keys.Right, Keys.Left, Keys.Up };
                // Lanes come from a key that is only held.
                Func<Keys, Direction?> lane = key => GameFixture.Hold(new[] { key }).GetDirectionPressed(PlayerIndex.One);
                // Elements are read with W held as a lane and the element key passed as Hold's
                // second argument.
                Func<Keys, Element?> element = key => GameFixture.Hold(new[] { Keys.W }, key).GetElementPressed(PlayerIndex.One);
                for (int i = 0; i < 8; i++)
                {
                    Assert.Equal((Direction)i, lane(letters[i]));
                    Assert.Equal((Direction)i, lane(numbers[i]));
                }
                // X gives S as well, the same lane as the S key.
                Assert.Equal(Direction.S, lane(Keys.X));
                // K is an element key, so it gives no lane.
                Assert.Null(lane(Keys.K));
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal((Element)i, element(elements[i]));
                    Assert.Equal((Element)i, element(arrows[i]));
                }
                // With L only held and no lane key, no element is reported.
                Assert.Null(GameFixture.Hold(new[] { Keys.L }).GetElementPressed(PlayerIndex.One));

                PlayerIndex player;
                // IsKeyPress accepts a held key, while IsNewKeyPress accepts only a press, which
                // Press gives and Hold does not.
                Assert.True(GameFixture.Hold(new[] { Keys.A }).IsKeyPress(Keys.A, null, out player));
                Assert.False(GameFixture.Hold(new[] { Keys.A }).IsNewKeyPress(Keys.A, null, out player));
                Assert.True(GameFixture.Press(Keys.A).IsNewKeyPress(Keys.A, null, out player));

                Assert.Equal(3, GameFixture.Press(Keys.D3).GetNumberPressed());
                Assert.Equal(0, GameFixture.Press(Keys.D0).GetNumberPressed());
                // With D2 and D1 both pressed, 1 is reported, the lower digit rather than the
                // first one listed.
                Assert.Equal(1, GameFixture.Press(Keys.D2, Keys.D1).GetNumberPressed());
                // A digit that is only held reports nothing.
                Assert.Null(GameFixture.Hold(new[] { Keys.D0 }).GetNumberPressed());
            });
        }

        [Fact]
        public void DirectionsWrapAndEnemiesResolveToTheirElement()
        {
            game.Run(() =>
            {
                game.Reset();
                // IsDirection wraps any int into 0..7: -2 gives 6 (W), -9 gives 7 (NW), 10 gives 2
                // (E) and 7 stays NW.
                Assert.Equal(Direction.W, (-2).IsDirection());
                Assert.Equal(Direction.NW, (-9).IsDirection());
                Assert.Equal(Direction.E, 10.IsDirection());
                Assert.Equal(Direction.NW, 7.IsDirection());

                GameEngine engine = new GameEngine("Song/Rain/Rain", 0);
                EnemyManager manager = new EnemyManager(engine);
                TimeSignature time = new TimeSignature(4, 4);
                Assert.Equal(Element.FIRE, Methods.EnemyToElement(new FireEnemy(manager, engine, time, Direction.N, false)));
                Assert.Equal(Element.WATER, Methods.EnemyToElement(new WaterEnemy(manager, engine, time, Direction.N, false)));
                Assert.Equal(Element.EARTH, Methods.EnemyToElement(new EarthEnemy(manager, engine, time, Direction.N, false)));
                // A triangle enemy resolves by its currentType, so changing the type changes its
                // element.
                TriangleEnemy triangle = new TriangleEnemy(manager, engine, time, Direction.N, false);
                triangle.currentType = EnemyType.WATER;
                Assert.Equal(Element.WATER, Methods.EnemyToElement(triangle));
                triangle.currentType = EnemyType.FIRE;
                Assert.Equal(Element.FIRE, Methods.EnemyToElement(triangle));
                // An enemy with no element gives null.
                Assert.Null(Methods.EnemyToElement(new BeatChangeEnemy(manager, engine, time, Direction.N, false)));
                Global.gameProperties.engineReference = null;
            });
        }

        [Fact]
        public void FontFormatsNumbersAndTimesAndMeasuresCroppedGlyphsWithKern()
        {
            game.Run(() =>
            {
                // Commas go every three digits from the right, and a string under four digits is
                // left as it is.
                Assert.Equal("1,234,567", BitmapFont.FormatNumber("1234567"));
                Assert.Equal("123,456", BitmapFont.FormatNumber("123456"));
                Assert.Equal("12", BitmapFont.FormatNumber("12"));
                // A TimeSpan string keeps only mm:ss, dropping hours and the fraction, and a
                // string not in that form comes back unchanged.
                Assert.Equal("01:23", BitmapFont.FormatTime("00:01:23.4500000"));
                Assert.Equal("5", BitmapFont.FormatTime("5"));

                // Every placeholder glyph is inked across its 24 columns, all kept; a space is 32.
                BitmapFont font = Global.gameProperties.gameFont;
                // Each A is 24 ink columns plus 2 kern and the space is 32 plus 2: 86 × 2 = 172 at
                // scale 2, trailing kern included.
                Assert.Equal((24 + 2 + 32 + 2 + 24 + 2) * 2, font.GetStringWidth("A A", 2));
                // 2 × 26 = 52 at scale 1.3 is 67.6, which is cut to 67, not rounded to 68.
                Assert.Equal(67, font.GetStringWidth("AA", 1.3f));
            });
        }

        /// <summary>
        /// The bounds of what the draw inks on a 400 by 200 target.
        /// </summary>
        static Rectangle Ink(Action<SpriteBatch> draw)
        {
            Color[] pixels = GameFixture.Render(400, 200, Color.Transparent, draw);
            // The bounds start inverted so the first inked pixel sets all four, and right stays -1
            // when nothing is inked.
            int left = 400, top = 200, right = -1, bottom = -1;
            for (int i = 0; i < pixels.Length; i++)
                if (pixels[i].A > 0)
                {
                    // Pixels are row-major, so i % 400 is the column and i / 400 the row.
                    left = Math.Min(left, i % 400);
                    right = Math.Max(right, i % 400);
                    top = Math.Min(top, i / 400);
                    bottom = Math.Max(bottom, i / 400);
                }
            // Width and height add 1 because right and bottom are inclusive.
            return right < 0 ? Rectangle.Empty : new Rectangle(left, top, right - left + 1, bottom - top + 1);
        }

        [Fact]
        public void FontsJustifyTextInARectangleByItsScaledWidthTurnGlyphsInPlaceAndSlotTextGrows()
        {
            game.Run(() =>
            {
                // "AA" measures 2 * (24 + 2) by 40, so a 300 by 80 box draws it at scale 2: 100
                // inked columns, the trailing kern (4) left blank.
                BitmapFont font = Global.gameProperties.gameFont;
                Rectangle box = new Rectangle(50, 20, 300, 80);
                // Right-justified, the 104 scaled columns end at the box edge 350, so ink spans
                // 246 to 345; centred, 50 + (300 - 104) / 2 = 148.
                Assert.Equal(new Rectangle(246, 20, 100, 80), Ink(batch => font.DrawString(batch, "AA", box, BitmapFont.Justification.RIGHT, Color.White)));
                Assert.Equal(new Rectangle(148, 20, 100, 80), Ink(batch => font.DrawString(batch, "AA", box, BitmapFont.Justification.CENTER, Color.White)));

                // A split font whose folder has no image for 'B' skips it.
                string folder = Path.Combine("Content", "Engine", "Ui", "gamefont-part");
                Directory.CreateDirectory(folder);
                try
                {
                    // Copies a single glyph file, so the new folder has no image for 'B'.
                    File.Copy(Path.Combine("Content", "Engine", "Ui", "gamefont", "65.xnb"), Path.Combine(folder, "65.xnb"));
                    BitmapFont part = new BitmapFont("Engine/Ui/gamefont-part", true);
                    // The skipped B takes no space, so A is drawn at the left edge, 24 × 2 = 48
                    // columns wide.
                    Assert.Equal(new Rectangle(50, 20, 48, 80), Ink(batch => part.DrawString(batch, "BA", box, BitmapFont.Justification.LEFT, Color.White)));
                }
                finally
                {
                    // Deleting even on failure lets the next run create and copy into the folder
                    // again, since File.Copy will not overwrite.
                    Directory.Delete(folder, true);
                }

                // A sheet font's 24 by 32 glyph turns about its own centre.
                Rectangle turned = Ink(batch => Global.gameProperties.damageFont.DrawString(batch, new[] { 0.2f }, null, "0", new Vector2(100, 100), 1, BitmapFont.Justification.LEFT, Color.White));
                Assert.InRange(turned.Center.X, 111, 113);
                Assert.InRange(turned.Center.Y, 115, 117);
                Assert.True(turned.Width > 24 && turned.Height > 32);

                // Slot text from "1" to "12345", four letters in: "1234" and the old text's padding.
                SlotText slot = new SlotText(font, "12345", "1", TimeSpan.FromMilliseconds(120), TimeSpan.FromMilliseconds(40));
                slot.Animate();
                for (int i = 0; i < 4; i++)
                    slot.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(40)));
                // 4 × 26 = 104 columns of digits plus the 32-column padding make 136.
                Assert.Equal(4 * (24 + 2) + 32, Ink(batch => slot.Draw(batch, new Vector2(10, 100), 1, BitmapFont.Justification.LEFT, Color.White)).Width);
            });
        }

        static int FrameOf(Sprite sprite)
        {
            return (int)typeof(Sprite).GetField("frame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sprite);
        }

        static void Step(Sprite sprite, params int[] milliseconds)
        {
            foreach (int ms in milliseconds)
                sprite.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms)));
        }

        /// <summary>
        /// NoInlining keeps the new Sprite inside this method's frame, so nothing in the test still
        /// refers to it when the collector runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static WeakReference Dropped(SpriteSheet sheet)
        {
            return new WeakReference(new Sprite(sheet));
        }

        [Fact]
        public void SpriteFramesCarryTheirOvershootStopOrLoopAtTheEndAndStretch()
        {
            game.Run(() =>
            {
                // A one-texture sheet whose animation has three frames of 100, 100 and 200 ms, 400
                // ms in all.
                SpriteSheet sheet = new SpriteSheet(new Vector2(1, 1));
                sheet.textures.Add(Global.gameProperties.white);
                Animation play = new Animation("play");
                play.AddFrame(new Frame(0, 100, 0));
                play.AddFrame(new Frame(1, 100, 0));
                play.AddFrame(new Frame(1, 200, 0));
                sheet.AddAnimation(play);
                Sprite sprite = new Sprite(sheet);

                sprite.PlayAnimation("play");
                // 90 + 16 = 106 passes frame 0's 100 ms, and the 6 ms overshoot is carried into
                // frame 1.
                Step(sprite, 90, 16);
                Assert.Equal(1, FrameOf(sprite));
                // 6 + 93 = 99 is still short of 100, and 2 more make 101, moving to frame 2 with 1
                // ms carried.
                Step(sprite, 93);
                Assert.Equal(1, FrameOf(sprite));
                Step(sprite, 2);
                Assert.Equal(2, FrameOf(sprite));
                // 1 + 198 = 199 of 200 keeps playing, and 2 more end the animation, which stays on
                // its last frame.
                Step(sprite, 198);
                Assert.True(sprite.isPlaying);
                Step(sprite, 2);
                Assert.False(sprite.isPlaying);
                Assert.Equal(2, FrameOf(sprite));

                sprite.PlayAnimation("play");
                sprite.Loop();
                // After Loop, 400 ms is exactly one pass, so the sprite is back on frame 0 and
                // still playing.
                Step(sprite, 100, 100, 200);
                Assert.Equal(0, FrameOf(sprite));
                Assert.True(sprite.isPlaying);

                // 800 ms over a 400 ms animation doubles every frame length, the first one too.
                sprite.PlayAnimation("play", TimeSpan.FromMilliseconds(800));
                // The frames stretch to 200, 200 and 400 ms: 199 stays on frame 0, 1 more moves
                // on, and each later frame needs its full doubled length.
                Step(sprite, 199);
                Assert.Equal(0, FrameOf(sprite));
                Step(sprite, 1, 199);
                Assert.Equal(1, FrameOf(sprite));
                Step(sprite, 1, 399);
                Assert.Equal(2, FrameOf(sprite));
                Assert.True(sprite.isPlaying);
                Step(sprite, 1);
                Assert.False(sprite.isPlaying);

                // A sprite the game no longer holds is collected.
                WeakReference dropped = Dropped(sheet);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                Assert.False(dropped.IsAlive);

                // A batch of its own is begun and ended around the draws, so the throwing calls
                // run inside Begin and End.
                SpriteBatch batch = new SpriteBatch(Global.game.GraphicsDevice);
                batch.Begin();
                sheet.Draw(batch, Vector2.Zero, 0, 1, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None);
                Assert.Throws<ArgumentOutOfRangeException>(() => sheet.Draw(batch, Vector2.Zero, 0, 2, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None));
                Assert.Throws<ArgumentOutOfRangeException>(() => sheet.Draw(batch, Vector2.Zero, 0, -1, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None));
                batch.End();
            });
        }
    }
}
