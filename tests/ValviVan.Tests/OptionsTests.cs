/*
 * Exercises the options menu, the display size and display lag calibration screens, and
 * Config.Read against the options file named by SavedState. Press reads the menu's private values
 * and currentChoice by reflection, so it can wait out the animation of the current row before each
 * key. The tests set globals directly, drive the screens, and then either read the written lines
 * back or call Config.Read and compare the restored values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ValviVan.GameScreens;
using Xunit;

namespace ValviVan.Tests
{
    [Collection("Game")]
    public class OptionsTests
    {
        readonly GameFixture game;

        public OptionsTests(GameFixture game)
        {
            this.game = game;
        }

        T Open<T>(T screen) where T : GameScreen
        {
            Global.gameProperties.screenManager.AddScreen(screen, PlayerIndex.One);
            return screen;
        }

        /// <summary>
        /// Lets the value animation of the current row end (it blocks input), then presses.
        /// </summary>
        void Press(OptionsMenu menu, params Keys[] keys)
        {
            BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
            // values holds one SlotText per row. A row without one is null, and the wait below
            // treats that row as ready.
            SlotText[] values = (SlotText[])typeof(OptionsMenu).GetField("values", field).GetValue(menu);
            FieldInfo choice = typeof(Menu).GetField("currentChoice", field);
            foreach (Keys key in keys)
            {
                // currentChoice is read again on every frame, so the wait follows whichever row
                // the previous key moved to.
                game.FramesUntil(() => values[(int)choice.GetValue(menu)] == null || !values[(int)choice.GetValue(menu)].IsPlaying);
                menu.playTime = TimeSpan.Zero;
                menu.HandleInput(GameFixture.Press(key));
            }
        }

        [Fact]
        public void ApplyWritesTheOptionsThatReadRestoresAndCancelRestoresTheVolumes()
        {
            game.Run(() =>
            {
                game.Reset();
                using (SavedState saved = new SavedState(game))
                {
                    MusicManager.MusicVolume = 0.4f;
                    MusicManager.SoundVolume = 0.5f;
                    Config.colorBlind = false;
                    Global.gameProperties.showHealthBar = true;
                    Global.gameProperties.titleSafeArea = new Rectangle(96, 54, 1728, 972);
                    Config.displayOffsetMs = 42;
                    OptionsMenu menu = Open(new OptionsMenu(false));
                    // Music down, sound up, (resolution and full screen are hidden) colour-blind
                    // on, health bar off, then APPLY.
                    Press(menu, Keys.Left, Keys.Down, Keys.Right, Keys.Down, Keys.Right, Keys.Down, Keys.Right,
                        Keys.Down, Keys.Down, Keys.Down, Keys.Enter);

                    Assert.DoesNotContain(menu, GameFixture.Screens);
                    string[] lines = File.ReadAllLines(saved.OptionsFile);
                    // Volumes are written as whole percentages: 0.4 lowered one step becomes 30,
                    // and 0.5 raised one step becomes 60.
                    Assert.Contains("volume=30", lines);
                    Assert.Contains("soundvolume=60", lines);
                    Assert.Contains("colorblind=1", lines);
                    Assert.Contains("healthbar=0", lines);

                    // Every value is moved off its saved setting and titleSafeSet is cleared. Read
                    // alone must then bring each one back, including the untouched title safe area
                    // and the 42 ms offset.
                    MusicManager.MusicVolume = MusicManager.SoundVolume = 1;
                    Config.colorBlind = false;
                    Global.gameProperties.showHealthBar = true;
                    Global.gameProperties.titleSafeArea = Rectangle.Empty;
                    Config.displayOffsetMs = 0;
                    Config.titleSafeSet = false;
                    Config.Read();
                    Assert.Equal(0.3f, MusicManager.MusicVolume);
                    Assert.Equal(0.6f, MusicManager.SoundVolume);
                    Assert.True(Config.colorBlind);
                    Assert.False(Global.gameProperties.showHealthBar);
                    Assert.True(Config.titleSafeSet);
                    Assert.Equal(new Rectangle(96, 54, 1728, 972), Global.gameProperties.titleSafeArea);
                    Assert.Equal(42, Config.displayOffsetMs);

                    menu = Open(new OptionsMenu(false));
                    // Right raises the music volume to 0.4 straight away, before any APPLY.
                    Press(menu, Keys.Right);
                    game.Frames(1);
                    Assert.Equal(0.4f, MusicManager.MusicVolume);
                    // A display size calibration confirmed meanwhile saves with the live volume;
                    // CANCEL saves the volume from before again.
                    Open(new TitleSafeCalibration(false)).HandleInput(GameFixture.Press(Keys.Enter));
                    Assert.Contains("volume=40", File.ReadAllLines(saved.OptionsFile));
                    // Escape cancels: the volume returns to 0.3 and the file is written again with
                    // 30.
                    Press(menu, Keys.Escape);
                    Assert.Equal(0.3f, MusicManager.MusicVolume);
                    Assert.Contains("volume=30", File.ReadAllLines(saved.OptionsFile));
                    Assert.DoesNotContain(menu, GameFixture.Screens);
                }
            });
        }

        [Fact]
        public void DisplaySizeCalibrationStoresTheTitleSafeAreaAndLagCalibrationAveragesThePresses()
        {
            game.Run(() =>
            {
                game.Reset();
                using (SavedState saved = new SavedState(game))
                {
                    // titleSafeSet starts false, so the confirmation below must be what sets it.
                    Config.titleSafeSet = false;
                    TitleSafeCalibration size = Open(new TitleSafeCalibration(false));
                    // Held keys: wider up to the whole width, lower down to 80 % of the height.
                    for (int i = 0; i < 62; i++)
                    {
                        size.HandleInput(GameFixture.Hold(new[] { Keys.Left, Keys.Down }));
                        game.Frames(1);
                    }
                    size.HandleInput(GameFixture.Press(Keys.Enter));
                    // The held keys end at the full 1920 width and a height of 864, which is 80 %
                    // of 1080, centred at top 108 = (1080 − 864) / 2.
                    Assert.Equal(new Rectangle(0, 108, 1920, 864), Global.gameProperties.titleSafeArea);
                    Assert.True(Config.titleSafeSet);
                    Assert.Contains("titlesafeheight=864", File.ReadAllLines(saved.OptionsFile));

                    DisplayLagCalibration lag = new DisplayLagCalibration(false, false);
                    // sum adds the stopwatch reading at each press, so sum / 5 is the test's own
                    // mean press time.
                    Stopwatch clock = Stopwatch.StartNew();
                    Open(lag);
                    long sum = 0;
                    // Two presses at once, three 60 ms later: all within 70 ms of the mean, so kept.
                    for (int i = 0; i < 5; i++)
                    {
                        // For example, presses near 0, 0, 60, 60 and 60 ms give a mean of 36 ms.
                        // The offset must match that within 3 ms, and 36 also lies in the 30 to 75
                        // range.
                        if (i == 2)
                            Thread.Sleep(60);
                        sum += clock.ElapsedMilliseconds;
                        lag.HandleInput(GameFixture.Press(Keys.Enter));
                    }
                    // A sixth Enter finishes the calibration: it stores the offset, writes it to
                    // the file and closes the screen.
                    lag.HandleInput(GameFixture.Press(Keys.Enter));
                    Assert.InRange(Config.displayOffsetMs, sum / 5 - 3, sum / 5 + 3);
                    Assert.InRange(Config.displayOffsetMs, 30, 75);
                    Assert.Contains("displayoffset=" + Config.displayOffsetMs, File.ReadAllLines(saved.OptionsFile));
                    Assert.DoesNotContain(lag, GameFixture.Screens);
                }
            });
        }

        [Fact]
        public void ConfigReadMatchesKeysInAnyCaseSkipsUnknownOnesAndCentresTheTitleSafeArea()
        {
            game.Run(() =>
            {
                game.Reset();
                using (SavedState saved = new SavedState(game))
                {
                    // fullscreen starts true, so the test shows that the value yes leaves it
                    // false.
                    Global.fullscreen = true;
                    // The lines mix key cases, a decimal volume, a # line and an unknown key. The
                    // width and height are odd numbers, which shows how centring rounds.
                    File.WriteAllLines(saved.OptionsFile, new[] { "VOLUME=40", "SoundVolume=70.5", "# note", "bogus=5",
                        "fullscreen=yes", "colorblind=1", "healthbar=0", "titlesafewidth=1601", "titlesafeheight=901",
                        "displayoffset=-12" });
                    Config.Read();
                    Assert.Equal(0.4f, MusicManager.MusicVolume);
                    Assert.Equal(0.705f, MusicManager.SoundVolume);
                    Assert.False(Global.fullscreen);
                    Assert.True(Config.colorBlind);
                    Assert.False(Global.gameProperties.showHealthBar);
                    // Centring 1601 × 901: (1920 − 1601) / 2 = 159.5 gives x 160, and (1080 − 901)
                    // / 2 = 89.5 gives y 90.
                    Assert.Equal(new Rectangle(160, 90, 1601, 901), Global.gameProperties.titleSafeArea);
                    // A negative offset is kept as it is.
                    Assert.Equal(-12, Config.displayOffsetMs);
                }
            });
        }
    }
}
