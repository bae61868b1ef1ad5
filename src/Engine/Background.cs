using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using ValviVan;
using ValviVan.GameScreens;

namespace ValviVan.Engine
{
	/// <summary>
	/// Represents the background environment
	/// </summary>
	class Background
	{
		/// <summary>
		/// A reference to the GameEngine instance so other elements can interact with it
		/// </summary>
		private GameScreens.GameEngine engineReference;
		/// <summary>
		/// Holds the "waves" animation, which is stepped one frame per qualifying beat.
		/// </summary>
		private SpriteSheet image;
		private Sprite sprite;
		private int currentFrame;

		/// <summary>
		/// Creates a new instance of the Background class
		/// </summary>
		/// <param name="engine">A reference to the GameEngine instance so other elements can interact with it</param>
		public Background(GameScreens.GameEngine engine)
		{
			engineReference = engine;
			currentFrame = 0;
		}

		/// <summary>
		/// Loads the content for the background object
		/// </summary>
		public void LoadContent()
		{
			image = Global.gameProperties.content.Load<SpriteSheet>("Engine/Background/background_frames");
			sprite = new Sprite(image);
			sprite.position = Vector2.Zero;
		}

		/// <summary>
		/// Handles the input
		/// </summary>
		/// <param name="input">An InputState holding the current input states</param>
		public void HandleInput(InputState input)
		{
		}
		
		/// <summary>
		/// Updates the background
		/// </summary>
		/// <param name="gameTime">The XNA GameTime instance, which is used for fram-dependent code</param>
		public void Update(GameTime gameTime)
		{
		}

		/// <summary>
		/// Moves the background forwards a step, used when called by the engine during beat steps
		/// </summary>
		/// <param name="noteValue">The note value of the beat, which is used to decide whether or not the background should move</param>
		/// <param name="sig">The song's time signature</param>
		public void Advance(int noteValue, TimeSignature sig)
		{
			// Steps only on beats whose note value is at most the signature's. If the signature's
			// note value is 4, a 4 or a 2 steps the waves and an 8 does not.
			if (noteValue <= sig.noteValue)
			{
				currentFrame++;
				// After the last "waves" frame it wraps back to frame 0.
				if (currentFrame >= image.FrameCount("waves"))
				{
					currentFrame = 0;
				}
				sprite.SetFrame("waves", currentFrame);
			}
		}

		/// <summary>
		/// Draws the background object
		/// </summary>
		/// <param name="batch">The XNA SpriteBatch instance used to draw images</param>
		/// <param name="gameTime">The XNA GameTime instance, which is used for fram-dependent code</param>
		public void Draw(SpriteBatch batch, GameTime gameTime)
		{
			// Drawn at the origin at full scale, showing the frame Advance last set.
			sprite.Draw(batch, Color.White, 0f, Vector2.Zero, 1f);
		}
	}
}
