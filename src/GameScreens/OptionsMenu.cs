/*
 * Builds a ten-row settings screen of animated labels. The first six rows also get an animated
 * value text, and the player changes them with left/right or select. Each setting sits in a
 * backing field behind a property whose setter also updates and animates that row's value text, so
 * assigning the property changes both the data and the display. The constructor must create the
 * value texts before it assigns any property, and it seeds every field from the current music,
 * config and global state. Input is ignored while the focused row's value text is still animating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ValviVan.GameScreens
{
    /// <summary>
    /// Settings screen. Edits are held in the private fields below. Only APPLY writes them to
    /// Global and Config; the volumes are the exception, pushed to MusicManager every Update so
    /// changes are heard at once. CANCEL restores the volumes captured on entry and writes the
    /// config again.
    /// </summary>
    class OptionsMenu : Menu
    {
        /// <summary>
        /// Row indexes shared by choices, options, values and the base class's shown and enabled
        /// arrays. Draw walks MUSICVOLUME through CANCEL, so they must stay the contiguous range 0
        /// to 9 that the constructor fills.
        /// </summary>
        private const int MUSICVOLUME = 0;
        private const int SOUNDVOLUME = 1;
        private const int RESOLUTION = 2;
        private const int FULLSCREEN = 3;
        private const int COLORBLIND = 4;
        private const int HEALTHBAR = 5;
        private const int CALIBRATEDISPLAY = 6;
        private const int CALIBRATELAG = 7;
        private const int APPLY = 8;
        private const int CANCEL = 9;

        private bool _fullscreen;
        /// <summary>
        /// Every setting property follows one pattern: store the value, copy the displayed text
        /// into oldText, set the new text, then call Animate. The setters index values[...]
        /// directly, so they may only run after the constructor has created the SlotText entries.
        /// </summary>
        private bool fullscreen
        {
            get { return _fullscreen; }
            set {
                _fullscreen = value;
                values[FULLSCREEN].oldText = values[FULLSCREEN].text;
                if(value)
                    values[FULLSCREEN].SetText("ON");
                else
                    values[FULLSCREEN].SetText("OFF");
                values[FULLSCREEN].Animate();
            }
        }

        private int _resolution;
        private int resolution
        {
            get { return _resolution; }
            set {
                _resolution = value;
                values[RESOLUTION].oldText = values[RESOLUTION].text;
                // Shows the mode at this index as width X height, for example 1920X1080; value
                // must be a valid index into resolutions.
                values[RESOLUTION].SetText(resolutions[value].Width + "X" + resolutions[value].Height);
                values[RESOLUTION].Animate();
            }
        }

        private float _volume;
        private float volume
        {
            get { return _volume; }
            set {
                _volume = value;
                values[MUSICVOLUME].oldText = values[MUSICVOLUME].text;
                // Shown as a whole percent: 0.7 becomes Math.Round(70), displayed as 70%.
                values[MUSICVOLUME].SetText(Math.Round(100f * value).ToString() + "%");
                values[MUSICVOLUME].Animate();
            }
        }
        /// <summary>
        /// Music volume as it was on entry; CANCEL puts it back, because Update pushes the edited
        /// volume to MusicManager every frame.
        /// </summary>
        private float startvolume;

        private float _soundvolume;
        private float soundvolume
        {
            get { return _soundvolume; }
            set {
                _soundvolume = value;
                values[SOUNDVOLUME].oldText = values[SOUNDVOLUME].text;
                values[SOUNDVOLUME].SetText(Math.Round(100f * value).ToString() + "%");
                values[SOUNDVOLUME].Animate();
            }
        }
        /// <summary>
        /// Counterpart of startvolume for the sound volume, also restored by CANCEL.
        /// </summary>
        private float startsoundvolume;

        private bool _colorblind;
        private bool colorblind
        {
            get { return _colorblind; }
            set {
                _colorblind = value;
                values[COLORBLIND].oldText = values[COLORBLIND].text;
                if (!value)
                    values[COLORBLIND].SetText("OFF");
                else
                    values[COLORBLIND].SetText("ON");
                values[COLORBLIND].Animate();
            }
        }

        private bool _healthbar;
        private bool healthbar
        {
            get { return _healthbar; }
            set
            {
                _healthbar = value;
                values[HEALTHBAR].oldText = values[HEALTHBAR].text;
                if (!value)
                    values[HEALTHBAR].SetText("OFF");
                else
                    values[HEALTHBAR].SetText("ON");
                values[HEALTHBAR].Animate();
            }
        }

        /// <summary>
        /// Display modes reported by the default adapter, in the adapter's order; the resolution
        /// property is an index into this list.
        /// </summary>
        List<DisplayMode> resolutions;

        /// <summary>
        /// One label animation per row, all ten filled in the constructor.
        /// </summary>
        BitmapFontAnimation[] options;
        /// <summary>
        /// Value text per row. Only the six setting rows get one; the calibration, APPLY and CANCEL
        /// entries stay null, which Update, HandleInput, IsSelection and Draw each check.
        /// </summary>
        SlotText[] values;

        bool fromGame;//if the player is in a game (false means from main menu)

        /// <summary>
        /// The base is given 10 rows and the Menu/bg asset name.
        /// </summary>
        public OptionsMenu(bool fromGame) : base(10, "Menu/bg")
        {
            this.fromGame = fromGame;

            // Rows sit 70 px apart at x 800, with 120 px gaps before the calibration pair and
            // before APPLY/CANCEL so they read as separate groups.
            choices[0] = new Vector2(800, 200);
            choices[1] = new Vector2(800, 270);
            choices[2] = new Vector2(800, 340);
            choices[3] = new Vector2(800, 410);
            choices[4] = new Vector2(800, 480);
            choices[5] = new Vector2(800, 550);
            choices[6] = new Vector2(800, 670);
            choices[7] = new Vector2(800, 740);
            choices[8] = new Vector2(800, 860);
            choices[9] = new Vector2(800, 930);

            options = new BitmapFontAnimation[choices.Length];
            options[MUSICVOLUME] = new WiggleText(Global.gameProperties.gameFont, "MUSIC VOLUME", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[SOUNDVOLUME] = new WiggleText(Global.gameProperties.gameFont, "SOUND VOLUME", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[RESOLUTION] = new WiggleText(Global.gameProperties.gameFont, "RESOLUTION", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[FULLSCREEN] = new WiggleText(Global.gameProperties.gameFont, "FULL SCREEN", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[COLORBLIND] = new WiggleText(Global.gameProperties.gameFont, "COLORBLIND", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[HEALTHBAR] = new WiggleText(Global.gameProperties.gameFont, "HEALTH BAR", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[CALIBRATEDISPLAY] = new WiggleText(Global.gameProperties.gameFont, "CALIBRATE DISPLAY SIZE", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[CALIBRATELAG] = new WiggleText(Global.gameProperties.gameFont, "CALIBRATE DISPLAY LAG", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[APPLY] = new WiggleText(Global.gameProperties.gameFont, "APPLY", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));
            options[CANCEL] = new WiggleText(Global.gameProperties.gameFont, "CANCEL", new TimeSpan(0, 0, 0, 0, 140), new TimeSpan(0, 0, 0, 0, 40));

            // Created before any setting property is assigned below, because each setter writes to
            // its SlotText; every value text starts as a single space.
            values = new SlotText[choices.Length];
            values[MUSICVOLUME] = new SlotText(Global.gameProperties.gameFont, " ", " ", new TimeSpan(0, 0, 0, 0, 120), new TimeSpan(0, 0, 0, 0, 40));
            values[SOUNDVOLUME] = new SlotText(Global.gameProperties.gameFont, " ", " ", new TimeSpan(0, 0, 0, 0, 120), new TimeSpan(0, 0, 0, 0, 40));
            values[RESOLUTION] = new SlotText(Global.gameProperties.gameFont, " ", " ", new TimeSpan(0, 0, 0, 0, 120), new TimeSpan(0, 0, 0, 0, 40));
            values[FULLSCREEN] = new SlotText(Global.gameProperties.gameFont, " ", " ", new TimeSpan(0, 0, 0, 0, 120), new TimeSpan(0, 0, 0, 0, 40));
            values[COLORBLIND] = new SlotText(Global.gameProperties.gameFont, " ", " ", new TimeSpan(0, 0, 0, 0, 120), new TimeSpan(0, 0, 0, 0, 40));
            values[HEALTHBAR] = new SlotText(Global.gameProperties.gameFont, " ", " ", new TimeSpan(0, 0, 0, 0, 120), new TimeSpan(0, 0, 0, 0, 40));

            resolutions = new List<DisplayMode>();
            foreach (DisplayMode mode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
                resolutions.Add(mode);
                

            // The resolution and full-screen rows are passed to HideOptions and DisableOption, and
            // Draw skips any row whose shown flag is off; their fields are still initialised
            // below.
            HideOptions(RESOLUTION);
            HideOptions(FULLSCREEN);
            DisableOption(RESOLUTION);
            DisableOption(FULLSCREEN);

            // Assigning through the setters fills the value texts; the start volumes are read back
            // from the fields, so they equal what MusicManager reported.
            volume = MusicManager.MusicVolume;
            startvolume = volume;

            soundvolume = MusicManager.SoundVolume;
            startsoundvolume = soundvolume;

            colorblind = Config.colorBlind;

            healthbar = Global.gameProperties.showHealthBar;

            fullscreen = Global.fullscreen;

            // Picks the display mode matching the target size. When several modes share that size
            // the last one wins; when none matches, the setter never runs, leaving _resolution at
            // 0 and the value text as its initial single space.
            for (int i = 0; i < resolutions.Count; i++)
            {
                DisplayMode res = resolutions[i];
                if (Global.gameProperties.targetWidth == res.Width && Global.gameProperties.targetHeight == res.Height)
                    resolution = i;
            }

            LoadContent();
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Base update first, then every label and every non-null value text advances its
            // animation.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            foreach (BitmapFontAnimation option in options)
                option.Update(gameTime);

            foreach (SlotText value in values)
                if (value != null)
                    value.Update(gameTime);

            MusicManager.MusicVolume = volume;
            MusicManager.SoundVolume = soundvolume;
        }

        public override void HandleInput(InputState input)
        {
            // While the focused row's value is mid-animation, all input is dropped, including
            // cancel and menu movement, so a new change cannot start before the previous one has
            // finished showing.
            if (values[currentChoice] != null && values[currentChoice].IsPlaying)
                return;

            // Left and right pressed in the same frame cancel out to shift 0, so nothing changes.
            int shift = 0;
            if (input.IsMenuLeft(ControllingPlayer))
                shift--;
            if (input.IsMenuRight(ControllingPlayer))
                shift++;

            if (shift != 0)
            {
                switch (currentChoice)
                {
                    // Steps by 0.1 and rounds to one decimal so float error cannot build up, then
                    // clamps to 0..1. At 1.0 a right press gives 1.1, which clamps to 1; at 0.0 a
                    // left press gives -0.1, which clamps to 0.
                    case MUSICVOLUME:
                        float newvolume = (float)Math.Round(volume + shift * .1f, 1);
                        if (newvolume > 1f)
                            volume = 1f;
                        else if (newvolume < 0f)
                            volume = 0f;
                        else
                            volume = newvolume;
                        break;
                    // Same stepping, rounding and clamping as the music volume.
                    case SOUNDVOLUME:
                        float newSoundVolume = (float)Math.Round(soundvolume + shift * .1f, 1);
                        if (newSoundVolume > 1f)
                            soundvolume = 1f;
                        else if (newSoundVolume < 0f)
                            soundvolume = 0f;
                        else
                            soundvolume = newSoundVolume;
                        break;
                    // Either direction toggles the boolean rows; resolution and the action rows
                    // fall to default and ignore left/right.
                    case FULLSCREEN:
                        fullscreen = !fullscreen;
                        break;
                    case COLORBLIND:
                        colorblind = !colorblind;
                        break;
                    case HEALTHBAR:
                        healthbar = !healthbar;
                        break;
                    default:
                        break;
                }
            }

            // Cancel runs the CANCEL action directly, and base.HandleInput still runs afterwards
            // in the same frame.
            if (input.IsMenuCancel(ControllingPlayer))
                IsSelection(CANCEL);

            base.HandleInput(input);
        }

        public override void IsSelection(int selection)
        {
            // Same animation guard as HandleInput, so a select on a row whose value is still
            // animating is ignored.
            if (values[selection] != null && values[selection].IsPlaying)
                return;

            switch (selection)
            {
                // Select steps up and wraps instead of clamping: 0.9 becomes 1.0, and 1.0 becomes
                // 1.1, which then resets to 0.
                case MUSICVOLUME:
                    volume = (float)Math.Round(volume + 0.1f, 1);
                    if(volume > 1f)
                        volume = 0f;
                    break;
                case SOUNDVOLUME:
                    soundvolume = (float)Math.Round(soundvolume + 0.1f, 1);
                    if (soundvolume > 1f)
                        soundvolume = 0f;
                    break;
                // Cycles through the display modes, going from the last index back to 0; with
                // three modes the sequence is 0, 1, 2, 0.
                case RESOLUTION:
                    if (resolution >= resolutions.Count - 1) 
                        resolution = 0;
                    else 
                        resolution++;
                    break;
                case FULLSCREEN:
                    fullscreen = !fullscreen;
                    break;
                case COLORBLIND:
                    colorblind = !colorblind;
                    break;
                case HEALTHBAR:
                    healthbar = !healthbar;
                    break;
                case CALIBRATEDISPLAY:
                    // The calibration screens are added through the screen manager without exiting
                    // this menu; the lag calibration is also told whether this menu was opened
                    // from a game.
                    Global.gameProperties.screenManager.AddScreen(new TitleSafeCalibration(false), ControllingPlayer);
                    break;
                case CALIBRATELAG:
                    Global.gameProperties.screenManager.AddScreen(new DisplayLagCalibration(false, fromGame), ControllingPlayer);
                    break;
                case APPLY:
                    // This is the only place the edited settings are committed; Config.Write
                    // persists them. CANCEL writes the settings from before again.
                    Global.fullscreen = fullscreen;
                    Config.colorBlind = colorblind;
                    Global.gameProperties.showHealthBar = healthbar;
                    MusicManager.MusicVolume = volume;
                    MusicManager.SoundVolume = soundvolume;
                    Config.Write();
                    ExitScreen();
                    break;
                case CANCEL:
                    // Only the volumes need restoring, since the other settings were never written
                    // outside this screen. A calibration confirmed meanwhile saved the live
                    // volumes with its own setting, so the config is written again.
                    MusicManager.MusicVolume = startvolume;
                    MusicManager.SoundVolume = startsoundvolume;
                    Config.Write();
                    ExitScreen();
                    break;
                default:
                    break;
            }
        }

        public override void IsMoveOnto(int selection)
        {
            // Starts the label's animation when the cursor lands on a row.
            options[selection].Animate();
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime)
        {
            base.Draw(batch, gameTime);

            // Labels and values share scale 1. Each is raised by half the font height so its text
            // is vertically centred on the row's y.
            float titleScale = 1f;
            // The selector sits 30 px left of the label's x, vertically centred on the current
            // row.
            selectorSprite.Draw(batch, new Vector2(choices[currentChoice].X - selectorSprite.Width - 30, choices[currentChoice].Y - selectorSprite.Height / 2), Color.White, 0f, Vector2.Zero, 1f);

            for (int i = MUSICVOLUME; i <= CANCEL; i++)
                if (shown[i])
                {
                    options[i].Draw(batch, choices[i] + new Vector2(0, -Global.gameProperties.gameFont.Height * titleScale / 2f), titleScale, BitmapFont.Justification.LEFT, Color.White);
                    // The value text is drawn 600 px right of its label.
                    if (values[i] != null)
                        values[i].Draw(batch, choices[i] + new Vector2(600, -Global.gameProperties.gameFont.Height * titleScale / 2f), titleScale, BitmapFont.Justification.LEFT, Color.White);
                }

            // Control hint, drawn right-justified at 0.8 scale, 90 px from the right edge and 30
            // px above the bottom of the virtual screen. Adding a char to a string yields a
            // string.
            string s = '_' + " CHANGE " + '`' + " BACK";
            Global.gameProperties.gameFont.DrawString(batch, s, new Vector2(Global.gameProperties.virtualWidth - 90, Global.gameProperties.virtualHeight - 30 - Global.gameProperties.gameFont.Height), .8f, BitmapFont.Justification.RIGHT, Color.White);
        }
    }
}
