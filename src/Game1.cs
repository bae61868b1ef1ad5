using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using ValviVan.GameScreens;
using IndependentResolutionRendering;
using DalriNo;
namespace ValviVan
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Game version.
        /// </summary>
        public int gameVersion = 2;

        /// <summary>
        /// Static so screens can stop online sync through Game1.syncManager; it is created here and
        /// registered as a component below, so it receives Update calls from the base game.
        /// </summary>
        public static OnlineDataSyncManager syncManager;

        float runratio;
        bool pressed;

        public Game1()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            syncManager = new OnlineDataSyncManager(gameVersion, this);

            // Guide and SignedInGamers calls in TryBuy and the menus depend on this component
            // being registered.
            Components.Add(new GamerServicesComponent(this));
            Components.Add(syncManager);

        }

        /// <summary>
        /// Blocks until the Guide is closed, then opens the marketplace for the controlling player.
        /// Returns true only if ShowMarketplace did not throw; a privilege error shows a message
        /// box and returns false.
        /// </summary>
        public static bool TryBuy()
        {
            while (Guide.IsVisible) ;
            bool success = false;
            try
            {
                Guide.ShowMarketplace(Global.controllingPlayer);
                success = true;
            }
            catch (GamerPrivilegeException) // privlege error
            {
                Guide.BeginShowMessageBox("Insufficient Permissions",
                    "The signed-in gamer does not have permission to purchase this game. Try signing in to an XBox Live-enabled account.",
                    new List<string>() { "OK" }, 0, MessageBoxIcon.Alert, EndMessageBox, null);
            }
            return success;
        }
        /// <summary>
        /// Completion callback for the message box; ends the async call started in TryBuy.
        /// </summary>
        public static void EndMessageBox(IAsyncResult res)
        {
            Guide.EndShowMessageBox(res);
        }

        /// <summary>
        /// Goes back to the title flow. It waits for any pending sync stop before issuing a new
        /// one, then clears every screen and all music.
        /// </summary>
        public void Restart()
        {
            while (syncManager.isStopping());
            syncManager.stop(null, false);
            Global.wasTrial = false;
            Global.gameProperties.screenManager.RemoveAllScreens();
            MusicManager.Stop();
            MusicManager.StopAll();
            // Same order as in Initialize: the title screen first, then the splash.
            Global.gameProperties.screenManager.AddScreen(new TitleScreen(), PlayerIndex.One);
            Global.gameProperties.screenManager.AddScreen(new Splash(), PlayerIndex.One);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            runratio = 1f;
            Global.game = this;

            //GameProperties
            Global.gameProperties.content = Content;
            Global.gameProperties.graphics = graphics;
            Global.gameProperties.random = new Random();
            Global.gameProperties.spriteManager = new SpriteManager();
            Global.gameProperties.debugFont = Content.Load<SpriteFont>("debug");
            Global.controllingPlayer = PlayerIndex.One;

            // Resolution must be initialised before the virtual and real sizes are set.
            Resolution.Init(ref graphics);

            // The target size is taken from the current display mode.
            Global.gameProperties.mTargetWidth = GraphicsDevice.DisplayMode.Width;
            Global.gameProperties.mTargetHeight = GraphicsDevice.DisplayMode.Height;

            Resolution.SetVirtualResolution(Global.gameProperties.virtualWidth,
                                            Global.gameProperties.virtualHeight);
            Resolution.SetResolution(Global.gameProperties.targetWidth,
                                     Global.gameProperties.targetHeight,
                                     Global.fullscreen);

            // Create the fonts
            Global.gameProperties.gameFont = new BitmapFont("Engine/Ui/gamefont", true);
            Global.gameProperties.damageFont = new BitmapFont("Engine/Ui/damagefont", false);

            //Initialize GameScreens
            Global.gameProperties.screenManager = new ScreenManager(this);
            Global.gameProperties.screenManager.Initialize();
            Global.gameProperties.screenManager.AddScreen(new TitleScreen(), Global.controllingPlayer);
            Global.gameProperties.screenManager.AddScreen(new Splash(), null);

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // A 2x2 all-white texture that is drawn with a tint to fill solid rectangles, such as
            // the fade overlay in MainMenu.
            Global.gameProperties.white = new Texture2D(Global.gameProperties.graphics.GraphicsDevice, 2, 2);
            Color[] colData = new Color[4];
            for (int i = 0; i < 4; i++)
                colData[i] = Color.White;
            Global.gameProperties.white.SetData<Color>(colData);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Speed control: each press of minus or plus changes runratio by 0.1. The pressed
            // latch makes a held key count once until both keys are released.
            if (Config.freeSpeed)
            {
                KeyboardState state = Keyboard.GetState();
                if (state.IsKeyDown(Keys.OemMinus) && !pressed)
                {
                    pressed = true;
                    runratio -= 0.1f;
                    // Clamped at 0 so scaled time never runs backwards; 0 freezes every screen.
                    if (runratio < 0)
                    {
                        runratio = 0;
                    }
                }
                if (state.IsKeyDown(Keys.OemPlus) && !pressed)
                {
                    pressed = true;
                    runratio += 0.1f;
                }
                if (!state.IsKeyDown(Keys.OemMinus) && !state.IsKeyDown(Keys.OemPlus))
                {
                    pressed = false;
                }
            }
            // Elapsed time is scaled by runratio and truncated to whole milliseconds, so 16.67 ms
            // at 0.5 gives 8 ms. Total time stays unscaled, and music below gets the real
            // gameTime.
            GameTime fakeTime = new GameTime(gameTime.TotalGameTime, new TimeSpan(0, 0, 0, 0, (int)(gameTime.ElapsedGameTime.TotalMilliseconds * runratio)));
            // Sprites are not updated while a LoaderScreen is at the top.
            if (!(Global.gameProperties.screenManager.Peek() is LoaderScreen))
            {
                Global.gameProperties.spriteManager.Update(fakeTime);
            }
            Global.gameProperties.screenManager.Update(fakeTime);
            MusicManager.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // BeginDraw runs before any drawing so the virtual-resolution viewport applies to it.
            Resolution.BeginDraw();
            base.Draw(gameTime);
            Global.gameProperties.screenManager.Draw(gameTime);
        }

        
    }
}
