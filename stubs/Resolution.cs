// Stands in for IndependentResolutionRendering.Resolution, a screen-scaling helper: the game draws
// in a virtual resolution (1920x1080) that is scaled to the real back buffer and letterboxed to
// keep its aspect.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IndependentResolutionRendering
{
    /// <summary>
    /// Maps the virtual resolution onto the real back buffer.
    /// </summary>
    public static class Resolution
    {
        static GraphicsDeviceManager graphics;
        static int virtualWidth = 1920;
        static int virtualHeight = 1080;

        /// <summary>
        /// Must be called before the other members.
        /// </summary>
        public static void Init(ref GraphicsDeviceManager device)
        {
            graphics = device;
        }

        /// <summary>
        /// Sets the size the game draws in.
        /// </summary>
        public static void SetVirtualResolution(int width, int height)
        {
            virtualWidth = width;
            virtualHeight = height;
        }

        /// <summary>
        /// Sets the real back-buffer size and full-screen mode and applies them.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullScreen)
        {
            graphics.PreferredBackBufferWidth = width;
            graphics.PreferredBackBufferHeight = height;
            graphics.IsFullScreen = fullScreen;
            graphics.ApplyChanges();
        }

        /// <summary>
        /// Clears the whole back buffer to black, then sets the viewport to the centred box that
        /// keeps the virtual aspect (bars left and right, or top and bottom).
        /// </summary>
        public static void BeginDraw()
        {
            GraphicsDevice device = graphics.GraphicsDevice;
            PresentationParameters pp = device.PresentationParameters;
            device.Viewport = new Viewport(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);
            device.Clear(Color.Black);
            device.Viewport = LetterboxViewport();
        }

        /// <summary>
        /// Scale from virtual to real coordinates, for SpriteBatch.Begin. The letterboxed viewport
        /// already places the box, so there is no translation.
        /// </summary>
        public static Matrix getTransformationMatrix()
        {
            Viewport box = LetterboxViewport();
            return Matrix.CreateScale((float)box.Width / virtualWidth, (float)box.Height / virtualHeight, 1f);
        }

        /// <summary>
        /// The largest centred box with the virtual aspect that fits the back buffer.
        /// </summary>
        static Viewport LetterboxViewport()
        {
            int backWidth, backHeight;
            if (graphics.GraphicsDevice != null)
            {
                backWidth = graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
                backHeight = graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;
            }
            else
            {
                backWidth = graphics.PreferredBackBufferWidth;
                backHeight = graphics.PreferredBackBufferHeight;
            }

            float aspect = (float)virtualWidth / virtualHeight;
            int width = backWidth;
            int height = (int)(width / aspect + 0.5f);
            if (height > backHeight)
            {
                height = backHeight;
                width = (int)(height * aspect + 0.5f);
            }

            return new Viewport((backWidth - width) / 2, (backHeight - height) / 2, width, height);
        }
    }
}
