/*
 * Draws and animates the in-game HUD: a frame-based health display, an optional vertical health
 * bar, an avatar sprite, floating damage and recovery numbers, the timer or note count, and the
 * ancient call icon and screen flash. Game code triggers effects through the feedback methods,
 * which only set timers or queue entries. Update advances those timers and the avatar each frame,
 * and Draw renders from them. The constructor needs the engine's input already set. LoadContent
 * must run before Update, Draw or UpdateHealth can reach the sprites they use.
 */
namespace ValviVan.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using ValviVan;
    using ValviVan.GameScreens;


    class Ui
    {
        #region Fields

        GameEngine engineReference;
        Texture2D windCharge;
        Sprite healthDisplay;
        SpriteSheet healthDisplaySheet;
        Sprite avatar;
        SpriteSheet avatarSheet;
        Texture2D healthbar_border, healthbar_bar, healthbar_bg;
        Texture2D ancientCallCharge, ancientCallNoCharge;
        /// <summary>
        /// The flash and icon timers count down from their totals to zero. Draw divides the time
        /// left by the total to get a progress value from 1 to 0 for alpha, position and scale.
        /// </summary>
        TimeSpan ancientCallFlashTotal;
        TimeSpan ancientCallFlashTime;
        TimeSpan ancientCallIconTotal;
        TimeSpan ancientCallIconTime;

        private Vector2 healthbarPosition;
        Texture2D keyKey;

        /// <summary>
        /// Wind charge count seen on the previous Update. It is compared with the current input
        /// value to detect a newly gained charge.
        /// </summary>
        int lastWindCharges;
        /// <summary>
        /// Zero means idle. A positive value means the gain animation is running, and it counts up
        /// until it passes windAnimateTimeTotal (700 ms).
        /// </summary>
        TimeSpan windAnimateTime;
        TimeSpan windAnimateTimeTotal = new TimeSpan(0, 0, 0, 0, 700);
        
        #endregion


        #region Initialization

        public Ui(GameEngine engine)
        {
            // The flash lasts 180 ms and the icon fly-in lasts 550 ms. These totals are the
            // denominators Draw uses for its progress ratios.
            ancientCallFlashTotal = new TimeSpan(0, 0, 0, 0, 180);
            ancientCallIconTotal = new TimeSpan(0, 0, 0, 0, 550);
            this.engineReference = engine;
            // Reset reads engine.input, so the engine must have its input set before a Ui is
            // constructed.
            this.Reset();
        }
        
        public void Reset()
        {
            windAnimateTime = TimeSpan.Zero;
            // Seeding with the current count keeps charges already held from triggering the gain
            // animation on the first Update.
            this.lastWindCharges = engineReference.input.windCharges;

            ancientCallFlashTime = TimeSpan.Zero;
            
            // Recreating the list drops any damage numbers still on screen.
            this.damages = new List<DamageText>();
        }

        public void LoadContent()
        {
            windCharge = Global.gameProperties.content.Load<Texture2D>("Engine/Ui/windicon");
            ancientCallCharge = Global.gameProperties.content.Load<Texture2D>("Engine/Ui/ancientcallicon");
            ancientCallNoCharge = Global.gameProperties.content.Load<Texture2D>("Engine/Ui/ancientcallnotready");
            healthDisplaySheet = Global.gameProperties.content.Load<SpriteSheet>("Engine/Ui/Healthdisplay/healthdisplay_frames");
            avatarSheet = Global.gameProperties.content.Load<SpriteSheet>("Engine/Ui/Avatar/avatar_frames");
            healthbar_border = Global.gameProperties.content.Load<Texture2D>("Engine/Ui/healthbar_border");
            healthbar_bar = Global.gameProperties.content.Load<Texture2D>("Engine/Ui/healthbar_bar");
            healthbar_bg = Global.gameProperties.content.Load<Texture2D>("Engine/Ui/healthbar_bg");

            keyKey = Global.gameProperties.content.Load<Texture2D>("Engine/Ui/keykey");

            healthDisplay = new Sprite(healthDisplaySheet);

            avatar = new Sprite(avatarSheet);
            // The avatar starts on the looping idle animation, which Update also returns to
            // whenever another animation ends.
            avatar.PlayAnimation("idle");
            avatar.Loop();

            // This needs healthDisplay created first. It places the bar half the display's width
            // plus 3 px left of the right edge and 200 px above the bottom; Draw then subtracts
            // the title-safe margins.
            healthbarPosition = new Vector2(Global.gameProperties.virtualWidth - healthDisplay.Width / 2 - 3, Global.gameProperties.virtualHeight - 200);
        }
        #endregion

        #region UI feedback methods
        public void HandleInput(InputState input)
        {
        }

        public void AvatarPlayAnimation(string animation)
        {
            avatar.PlayAnimation(animation);
        }

        public void DoAncientCall()
        {
            // Restarting the countdown at its full 180 ms makes the white flash begin at full
            // opacity.
            this.ancientCallFlashTime = this.ancientCallFlashTotal;
        }

        public void AwardAncientCall()
        {
            // Starts the icon's fly-in from the screen centre to its corner slot, run down by
            // Update and drawn by Draw.
            this.ancientCallIconTime = this.ancientCallIconTotal;
        }
        #endregion

        List<DamageText> damages;
        
        public void Damage(int damage)
        {
            // Each call queues its own floating number, so rapid hits show several numbers at
            // once.
            this.damages.Add(new DamageText(damage, Color.Red));
        }

        public void Recover(int health)
        {
            this.damages.Add(new DamageText(health, Color.Green));
        }

        #region Updating ui method
        public void Update(GameTime gameTime)
        {
            // The timer runs only once it has been started; while positive it gains each frame's
            // elapsed time.
            if (this.windAnimateTime > TimeSpan.Zero)
                this.windAnimateTime += gameTime.ElapsedGameTime;

            // A rise in charges starts the animation only when it is idle. Seeding it with this
            // frame's elapsed time makes it positive, so the block above keeps it counting on
            // later frames.
            if (this.lastWindCharges < engineReference.input.windCharges &&
                this.windAnimateTime == TimeSpan.Zero)
                this.windAnimateTime = gameTime.ElapsedGameTime;

            // After more than 700 ms the animation ends, and a later charge gain can restart it.
            if (this.windAnimateTime > windAnimateTimeTotal)
                this.windAnimateTime = TimeSpan.Zero;

            this.lastWindCharges = engineReference.input.windCharges;

            // Both countdowns clamp at zero so Draw's ratios never go negative.
            this.ancientCallFlashTime -= gameTime.ElapsedGameTime;
            if (this.ancientCallFlashTime <= TimeSpan.Zero)
                this.ancientCallFlashTime = TimeSpan.Zero;

            this.ancientCallIconTime -= gameTime.ElapsedGameTime;
            if (this.ancientCallIconTime <= TimeSpan.Zero)
                this.ancientCallIconTime = TimeSpan.Zero;

            // One-shot animations started through AvatarPlayAnimation fall back to the looping
            // idle once they finish.
            if (!avatar.isPlaying)
            {
                avatar.PlayAnimation("idle");
                avatar.Loop();
            }

            // Ages each floating number by the frame time. When one reaches DamageText.animTime,
            // an entry is removed from the list.
            for (int a = 0; a < this.damages.Count; ++a)
            {
                this.damages[a].Update(gameTime);
                if (this.damages[a].elapsedTime >= DamageText.animTime)
                {
                    this.damages.RemoveAt(0);
                }
            }
        }
        #endregion

        #region Functions that update the life hud based off of the tiki's current status
        public void UpdateHealth()
        {
            // Until LoadContent has created healthDisplay, the frame and the map's health update
            // are both skipped.
            if (healthDisplay != null)
            {
                // Maps health to a "wilt" frame as max(0, ceil(frames * health / max) - 1). With
                // 10 frames and health at 45% of the maximum, ceil(4.5) = 5 gives frame 4. Zero
                // health gives -1, which is clamped to frame 0.
                healthDisplay.SetFrame("wilt", (int)Math.Max(0, Math.Ceiling(healthDisplaySheet.FrameCount("wilt") * (engineReference.tikiHealth / (double)GameEngine.TIKIHEALTHMAX)) - 1));
                engineReference.map.UpdateHealth();
            }
        }
        #endregion

        #region Draw ui
        public void Draw(SpriteBatch batch, GameTime gameTime)
        {
            if (Global.IsTrial)
            {
                // Trial builds show the purchase prompt at the title-safe top left.
                Global.gameProperties.gameFont.DrawString(batch, "(BACK): BUY FULL GAME", new Vector2(Global.gameProperties.TitleSafeLeft + 10, Global.gameProperties.TitleSafeTop + 10), 0.6f, BitmapFont.Justification.LEFT, Color.White);
            }
            
            // Damage numbers are drawn first, so the rest of the HUD is drawn over them.
            foreach (DamageText damage in this.damages)
                damage.Draw(batch, Global.gameProperties.damageFont);

            // Anchored by its bottom-right corner to the title-safe bottom-right of the virtual
            // screen.
            healthDisplay.Draw(batch, new Vector2(Global.gameProperties.virtualWidth - healthDisplay.Width - Global.gameProperties.TitleSafeRight,
                Global.gameProperties.virtualHeight - healthDisplay.Height - Global.gameProperties.TitleSafeBottom), Color.White);

            if (Global.gameProperties.showHealthBar)
            {
                batch.Draw(healthbar_bg, healthbarPosition - new Vector2(Global.gameProperties.TitleSafeRight, Global.gameProperties.TitleSafeBottom), Color.White);

                // The colour runs from pure green at full health to pure red at zero; at half
                // health, red and green are both 0.5.
                Color c = new Color(1 - (engineReference.tikiHealth / (float)GameEngine.TIKIHEALTHMAX),
                                                     engineReference.tikiHealth / (float)GameEngine.TIKIHEALTHMAX, 0);
                int h;
                Rectangle dest;
                Rectangle src;

                // h is the filled height in pixels: the bar texture's height scaled by the health
                // fraction.
                h = (int)(healthbar_bar.Height * engineReference.tikiHealth / (double)GameEngine.TIKIHEALTHMAX);

                // The destination is bottom-aligned to the border and capped at the border's
                // height, so the fill grows upward. With bar and border both 200 px tall and half
                // health, h = 100: the rectangle starts 100 px below the border's top and is 100
                // px tall.
                dest = new Rectangle((int)(healthbarPosition.X - Global.gameProperties.TitleSafeRight),
                    (int)(healthbarPosition.Y + healthbar_border.Height - Math.Min(h, healthbar_border.Height) - Global.gameProperties.TitleSafeBottom),
                    healthbar_bar.Width,
                    Math.Min(h, healthbar_border.Height));
                // When h exceeds the border height, the source starts h minus that height rows
                // down so its size matches the destination. Otherwise it takes the top h rows of
                // the bar texture.
                src = new Rectangle(0, Math.Max(0, h - healthbar_border.Height),
                    healthbar_bar.Width, Math.Min(h, healthbar_border.Height));

                batch.Draw(healthbar_bar, dest, src, c);
                // The border is drawn after the fill so it overlays it.
                batch.Draw(healthbar_border, healthbarPosition - new Vector2(Global.gameProperties.TitleSafeRight, Global.gameProperties.TitleSafeBottom), Color.White);

                // The numeric health sits 30 px right of the border, at half the border's height.
                Global.gameProperties.damageFont.DrawString(batch, engineReference.tikiHealth.ToString(),
                    healthbarPosition + new Vector2(healthbar_border.Width + 30, healthbar_border.Height / 2) - new Vector2(Global.gameProperties.TitleSafeRight, Global.gameProperties.TitleSafeBottom),
                    1, BitmapFont.Justification.LEFT, Color.White);
            }


            // The origin is the bottom-centre of the frame, so the avatar stands on the title-safe
            // bottom edge with its left side at the title-safe left.
            avatar.Draw(batch, new Vector2(avatar.Width / 2 + Global.gameProperties.TitleSafeLeft,
                Global.gameProperties.virtualHeight - Global.gameProperties.TitleSafeBottom),
                Color.White, 0, new Vector2(avatar.Width / 2, avatar.Height),
                1);

            // Infinite mode shows the note count at the top right.
            if (engineReference.IsInfinite == true)
            {
                Global.gameProperties.gameFont.DrawString(batch, "NOTES: " +
                    BitmapFont.FormatNumber(engineReference.notes.ToString()),
                    new Vector2(Global.gameProperties.virtualWidth - Global.gameProperties.TitleSafeRight - 10, 10 + Global.gameProperties.TitleSafeTop),
                    1.4f, BitmapFont.Justification.RIGHT, Color.White);
            }

            // The timer uses the same top-right spot and is drawn when not in infinite mode, and
            // also in trial builds.
            if (engineReference.IsInfinite == false || Global.IsTrial)
            {
                Global.gameProperties.gameFont.DrawString(batch, BitmapFont.FormatTime(engineReference.timeLeft.ToString()),
                    new Vector2(Global.gameProperties.virtualWidth - Global.gameProperties.TitleSafeRight - 10, 10 + Global.gameProperties.TitleSafeTop),
                    1.4f, BitmapFont.Justification.RIGHT, Color.White);
            }

            if (engineReference.input.ancientCallAllowed)
            {
                Texture2D tx;
                if (engineReference.ancientCallAvailable)
                    tx = ancientCallCharge;
                else
                    tx = ancientCallNoCharge;

                // progress goes from 1, when AwardAncientCall fires, down to 0 over 550 ms; it
                // stays 0 once the countdown is over.
                float progress = (float)(ancientCallIconTime.TotalMilliseconds / ancientCallIconTotal.TotalMilliseconds);

                // origin is the corner slot's offset from the screen centre, so pos moves from the
                // centre at progress 1 to the slot at progress 0. The slot is computed from the
                // charged icon's width for either texture.
                Vector2 origin = new Vector2(Global.gameProperties.virtualWidth - Global.gameProperties.TitleSafeRight - ancientCallCharge.Width, Global.gameProperties.TitleSafeTop + 160) -
                    new Vector2(Global.gameProperties.virtualWidth / 2, Global.gameProperties.virtualHeight / 2);
                Vector2 pos = new Vector2(Global.gameProperties.virtualWidth / 2, Global.gameProperties.virtualHeight / 2) +
                    origin * (1 - progress);

                // Once the fly-in is over, the icon is placed at the slot directly.
                if (this.ancientCallIconTime == TimeSpan.Zero)
                    pos = new Vector2(Global.gameProperties.virtualWidth - Global.gameProperties.TitleSafeRight - ancientCallCharge.Width, Global.gameProperties.TitleSafeTop + 160);

                // Drawn around its own centre with alpha 1 - progress and scale 1 + 7 * progress.
                // It starts invisible at 8 times its size and settles opaque at size 1.
                batch.Draw(tx,
                    pos,
                    null,
                    new Color(1, 1, 1, 1 - progress),
                    0, new Vector2(tx.Width / 2, tx.Height / 2), 1 + progress * 7, SpriteEffects.None, 0);
            }

            // A full-screen white quad whose alpha falls from 1 to 0 as the 180 ms flash runs out.
            if (ancientCallFlashTime > TimeSpan.Zero)
                batch.Draw(Global.gameProperties.white, new Rectangle(0, 0, Global.gameProperties.virtualWidth, Global.gameProperties.virtualHeight),
                    new Color(1, 1, 1, (float)(ancientCallFlashTime.TotalMilliseconds / ancientCallFlashTotal.TotalMilliseconds)));
        }
        #endregion

        /// <summary>
        /// A number that floats above the screen centre and fades out over its lifetime. Ui ages it
        /// in Update and removes entries there once elapsedTime reaches animTime.
        /// </summary>
        private class DamageText
        {
            /// <summary>
            /// Shared by every number: lifts them all 100 px above the screen centre.
            /// </summary>
            public static Vector2 staticOffset = new Vector2(0, -100);
            int damage;

            Color color;
            public TimeSpan elapsedTime;
            /// <summary>
            /// Shared by all instances and set to 600 ms by every constructor, so it stays zero
            /// until the first number is created.
            /// </summary>
            public static TimeSpan animTime;

            float animProgress
            {
                get
                {
                    // Runs from 0 at creation to 1 at animTime.
                    return (float)(this.elapsedTime.TotalMilliseconds / animTime.TotalMilliseconds);
                }
            }

            public DamageText(int damage, Color color)
            {
                this.damage = damage;
                this.color = color;
                this.elapsedTime = TimeSpan.Zero;
                animTime = new TimeSpan(0, 0, 0, 0, 600);
            }

            public void Update(GameTime gameTime)
            {
                this.elapsedTime += gameTime.ElapsedGameTime;
            }

            public void Draw(SpriteBatch batch, BitmapFont font)
            {
                // 60 * p * (p - 1) is 0 at both ends and -15 at p = 0.5, so the number rises 15 px
                // and sinks back.
                Vector2 offset = new Vector2(0, 60 * this.animProgress * (this.animProgress - 1));
                // Alpha fades linearly from 255 to 0 while the scale grows from 0.8 to 1.3.
                this.color.A = (byte)(255 * (1 - this.animProgress));
                font.DrawString(batch, this.damage + "", new Vector2(Global.gameProperties.virtualWidth / 2, Global.gameProperties.virtualHeight / 2) + offset + staticOffset,
                   0.8f + this.animProgress / 2f, BitmapFont.Justification.CENTER, this.color);
            }
        }
    }
}
