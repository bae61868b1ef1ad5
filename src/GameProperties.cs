using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using ValviVan;
using ValviVan.GameScreens;

namespace ValviVan
{
	/// <summary>
	/// Settings shared by the screens. All drawing uses the 1920x1080 virtual coordinates.
	/// </summary>
	class GameProperties
	{
		/// <summary>
		/// The screensize that the game runs at
		/// </summary>
		public int virtualWidth = 1920, virtualHeight = 1080;
		/// <summary>
		/// The screen size used for titles
		/// </summary>
		public Rectangle titleSafeArea;
		/// <summary>
		/// The targetted full screen resolution
		/// </summary>
		public int mTargetWidth = 1024, mTargetHeight = 768;
		/// <summary>
		/// A reference to the GameEngine instance so screens can communicate with it
		/// </summary>
		public GameEngine engineReference;

		/// <summary>
		/// Content manager
		/// </summary>
		public ContentManager content;
		/// <summary>
		/// Graphics device manager
		/// </summary>
		public GraphicsDeviceManager graphics;
		/// <summary>
		/// Screen manager
		/// </summary>
		public ScreenManager screenManager;
		/// <summary>
		/// Sprite manager
		/// </summary>
		public SpriteManager spriteManager;
		/// <summary>
		/// Game's Random instance
		/// </summary>
		public Random random;
		/// <summary>
		/// A white pixel
		/// </summary>
		public Texture2D white;
		/// <summary>
		/// The bitmap font for the entire game
		/// </summary>
		public BitmapFont gameFont;
		/// <summary>
		/// The bitmap font for the extended mode damage text
		/// </summary>
		public BitmapFont damageFont;
		/// <summary>
		/// The XNA font used for debugging
		/// </summary>
		public SpriteFont debugFont;

		public bool showHealthBar = true;


		/// <summary>
		/// Creates a new instance of the GameProperties class
		/// </summary>
		public GameProperties()
		{
			// Until calibration replaces it, the safe area is the whole virtual screen.
			titleSafeArea = new Rectangle(0,0,virtualWidth,virtualHeight);
		}

		public int targetWidth
		{
			get{ return mTargetWidth; }
			// Clamped to the device viewport's title safe area. A request of 1024 with a 960-wide
			// safe area stores 960. This needs Global.game's graphics device to exist.
			set{ mTargetWidth = System.Math.Min( value, Global.game.GraphicsDevice.Viewport.TitleSafeArea.Width); }
		}
		public int targetHeight
		{
			get{ return mTargetHeight; }
			set{ mTargetHeight = System.Math.Min( value, Global.game.GraphicsDevice.Viewport.TitleSafeArea.Height); }
		}

		/// <summary>
		/// Margins from each virtual edge to the safe area. An area of (96, 54, 1728, 972) gives
		/// margins of 96 on the left and right and 54 on the top and bottom.
		/// </summary>
		public float TitleSafeLeft{ get { return titleSafeArea.Left; } }
		public float TitleSafeTop{ get { return titleSafeArea.Top; } }
		public float TitleSafeRight{ get { return virtualWidth - titleSafeArea.Right; } }
		public float TitleSafeBottom{ get { return virtualHeight - titleSafeArea.Bottom; } }
	}

}
