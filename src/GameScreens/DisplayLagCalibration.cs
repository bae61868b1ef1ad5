/*
 * Measures display lag by having the player press select as moving bars pass a red crosshair, then
 * saves the averaged timing error to Config. Update spawns a bar every lineInterval milliseconds
 * and restarts the shared Stopwatch at each spawn, so the time HandleInput reads is the press time
 * within the current interval. HandleInput collects those offsets, drops outliers, and switches to
 * DONE once enough consistent points remain. A further press then writes the average and exits.
 * Music is paused on construction and resumed on exit only when gameRunning is false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Diagnostics;

namespace ValviVan.GameScreens
{
    class DisplayLagCalibration : GameScreen
    {
        enum RunMode
        {
            DISPLAY,
            SOUND,
            DONE
        }

        const int crosshairSize = 100;
        /// <summary>
        /// With lineSpeed 200 px/s, a bar starting 320 px left of center needs 1.6 s (two
        /// intervals) to reach the crosshair, so bars cross it close to when the timer restarts.
        /// </summary>
        const double lineInterval = 800.0;
        const float lineSpeed = 200;
        const int lineSegments = 2;
        const int minimumDataPoints = 5;
        const float dataPointTol = 70;
        Vector2 lineSize = new Vector2(30, 75);

        RunMode currentRunMode = RunMode.DISPLAY;
        Stopwatch timer;
        bool forceCompletion = false, gameRunning;
        List<Vector2> lines;
        List<double> offsets;

        /// <summary>
        /// Mean of the collected offsets. Each is cast to int before summing, which loses nothing
        /// because they are whole milliseconds. With no offsets the division is 0/0 and yields NaN.
        /// </summary>
        private float averageOffset
        {
            get
            {
                int sum = 0;
                foreach (double offset in offsets)
                    sum += (int)offset;
                float avg = (float)sum / offsets.Count;
                return avg;
            }
        }

        /// <summary>
        /// Bars start 320 px left of screen center, and Update removes them at 320 px right of it.
        /// </summary>
        private int SpawnPoint
        {
            get
            {
                return Global.gameProperties.virtualWidth / 2 - 320;
            }
        }

        public override void ExitScreen()
        {
            if (!gameRunning)
                MusicManager.ResumeMusic();
            base.ExitScreen();
        }

        public DisplayLagCalibration(bool forceCompletion, bool gameRunning)
        {
            this.forceCompletion = forceCompletion;
            this.gameRunning = gameRunning;
            currentRunMode = RunMode.DISPLAY;
            lines = new List<Vector2>();
            offsets = new List<double>();
            timer = Stopwatch.StartNew();

            MusicManager.PauseMusic();
        }

        public override void HandleInput(InputState input)
        {
            if (currentRunMode == RunMode.DISPLAY)
            {
                if (input.IsMenuSelect(ControllingPlayer))
                {
                    // Offsets above 400 ms count as early presses for the next crossing, so a
                    // press 760 ms after the last restart becomes -40 ms. This keeps offsets near
                    // the range -400 to 400.
                    double offset = timer.ElapsedMilliseconds;
                    if (offset > 400)
                        offset -= lineInterval;
                    offsets.Add(offset);

                    if (offsets.Count >= minimumDataPoints) //check for data set quality
                    {
                        float avg = averageOffset;

                        // The mean is taken once before this loop, and the loop runs backwards so
                        // RemoveAt skips no entries. For example, offsets 20, 30, 25, 35 and 300
                        // average 82. Only 300 is more than 70 away from that and is removed,
                        // leaving four points, so another press is needed.
                        for (int i = offsets.Count - 1; i >= 0; i--)
                        {
                            if (Math.Abs(offsets[i] - avg) > dataPointTol)
                                offsets.RemoveAt(i);
                        }

                        if (offsets.Count >= minimumDataPoints)
                        {
                            currentRunMode = RunMode.DONE;
                        }
                    }   
                }

                if (input.IsMenuCancel(ControllingPlayer))
                {
                    // With forceCompletion set, the player cannot back out of the measuring phase.
                    if (!forceCompletion)
                        this.ExitScreen();
                }
            }
            else if (currentRunMode == RunMode.DONE)
            {
                if (input.IsMenuCancel(ControllingPlayer) || input.IsMenuSelect(ControllingPlayer))
                {
                    // The average is recomputed here over the filtered offsets, truncated to whole
                    // milliseconds, saved and written out.
                    Config.displayOffsetMs = (int)averageOffset;
                    Config.Write();
                    this.ExitScreen();
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (currentRunMode == RunMode.DISPLAY)
            {
                // Restarting the timer at each spawn ties HandleInput's elapsed time to the bar
                // cadence. Any time past 800 ms in the frame that spawns is dropped.
                if (timer.ElapsedMilliseconds >= lineInterval)
                {
                    lines.Add(new Vector2(SpawnPoint, Global.gameProperties.virtualHeight / 2));
                    timer.Reset();
                    timer.Start();
                }

                // Bars advance by lineSpeed times the frame's elapsed seconds, so their speed does
                // not depend on frame rate; iterating backwards keeps RemoveAt from skipping bars.
                for (int i = lines.Count - 1; i >= 0; i--)
                {
                    lines[i] = new Vector2(lines[i].X + (float)(lineSpeed * gameTime.ElapsedGameTime.TotalSeconds),
                        lines[i].Y);

                    if (lines[i].X >= Global.gameProperties.virtualWidth / 2 + 320)
                        lines.RemoveAt(i);
                }
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime)
        {
            batch.Draw(Global.gameProperties.white, new Rectangle(0, 0, Global.gameProperties.virtualWidth, Global.gameProperties.virtualHeight),
                Color.Black);

            if (currentRunMode == RunMode.DISPLAY)
            {
                Global.gameProperties.damageFont.DrawString(batch, "Press the A button when the line reaches the " +
                    "crosshairs.", new Vector2(Global.gameProperties.virtualWidth / 2, 400), 1f, BitmapFont.Justification.CENTER
                    , Color.White);
                foreach (Vector2 line in lines)
                {
                    batch.Draw(Global.gameProperties.white, new Rectangle((int)(line.X - lineSize.X / 2),
                        (int)(line.Y - lineSize.Y / 2), (int)lineSize.X, (int)lineSize.Y), Color.White);
                }
                // Two 3 px red bars of crosshairSize length form the crosshair. The following four
                // one-pixel edges outline a bar-sized box at screen center, marking where a bar
                // should be when select is pressed.
                batch.Draw(Global.gameProperties.white, new Rectangle(Global.gameProperties.virtualWidth / 2,
                    Global.gameProperties.virtualHeight / 2 - crosshairSize / 2, 3, crosshairSize), Color.Red);
                batch.Draw(Global.gameProperties.white, new Rectangle(Global.gameProperties.virtualWidth / 2 - crosshairSize/2,
                    Global.gameProperties.virtualHeight / 2, crosshairSize, 3), Color.Red);
                batch.Draw(Global.gameProperties.white, new Rectangle(Global.gameProperties.virtualWidth / 2 - (int)lineSize.X/2,
                    Global.gameProperties.virtualHeight / 2 - (int)lineSize.Y / 2, (int)lineSize.X, 1), Color.Red);
                batch.Draw(Global.gameProperties.white, new Rectangle(Global.gameProperties.virtualWidth / 2 + (int)lineSize.X/2,
                    Global.gameProperties.virtualHeight / 2 - (int)lineSize.Y/2, 1, (int) lineSize.Y), Color.Red);
                batch.Draw(Global.gameProperties.white, new Rectangle(Global.gameProperties.virtualWidth / 2 - (int)lineSize.X / 2,
                    Global.gameProperties.virtualHeight / 2 + (int)lineSize.Y / 2, (int)lineSize.X, 1), Color.Red);
                batch.Draw(Global.gameProperties.white, new Rectangle(Global.gameProperties.virtualWidth / 2 - (int)lineSize.X / 2,
                    Global.gameProperties.virtualHeight / 2 - (int)lineSize.Y/2, 1, (int) lineSize.Y), 
                    Color.Red);
            }
            else if (currentRunMode == RunMode.DONE)
            {
                Global.gameProperties.damageFont.DrawString(batch, "Done. Press the A button to continue.", 
                    new Vector2(Global.gameProperties.virtualWidth / 2, 400), 1f, BitmapFont.Justification.CENTER,
                    Color.White);
            }
        }
    }
}
