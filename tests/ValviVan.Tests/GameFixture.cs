using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace ValviVan.Tests
{
    /// <summary>
    /// One real Game1 for the whole run, on a thread of its own: the GL context belongs to the
    /// thread that made it, so every test body runs there through Run.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;

        // The loop of Game.Run, unlike RunOneFrame, runs the GL work that loader threads queue
        // for the game thread after each frame; Frame does the same.
        static readonly Action runQueuedGlWork = (Action)Delegate.CreateDelegate(typeof(Action), typeof(Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));

        internal Game1 Game { get; private set; }
        public string SaveDir { get; private set; }

        public GameFixture()
        {
            // The game lists Content/... relative to the working directory.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            SaveDir = Path.Combine(Path.GetTempPath(), "valvivan-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("VALVIVAN_SAVE_DIR", SaveDir);
            thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
            thread.Start();
            Run(() => { Game = new Game1(); Game.RunOneFrame(); });
        }

        /// <summary>
        /// Runs the action on the game thread and rethrows what it throws.
        /// </summary>
        public void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                error.Throw();
        }

        /// <summary>
        /// Steps the game frame by frame (about 16 ms of real time each) until the condition
        /// holds; fails after the given number of frames.
        /// </summary>
        internal void FramesUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return;
                Frame();
            }
            Assert.True(condition(), "condition not reached after " + maxFrames + " frames");
        }

        internal void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Frame();
        }

        void Frame()
        {
            Game.RunOneFrame();
            runQueuedGlWork();
        }

        internal static GameScreen[] Screens
        {
            get { return Global.gameProperties.screenManager.GetScreens(); }
        }

        internal static T Top<T>() where T : GameScreen
        {
            return Screens.OfType<T>().LastOrDefault();
        }

        /// <summary>
        /// Draws into a new render target cleared to the given colour and returns its pixels,
        /// row by row.
        /// </summary>
        internal static Color[] Render(int width, int height, Color clear, Action<SpriteBatch> draw)
        {
            GraphicsDevice device = Global.game.GraphicsDevice;
            using (RenderTarget2D target = new RenderTarget2D(device, width, height))
            using (SpriteBatch batch = new SpriteBatch(device))
            {
                device.SetRenderTarget(target);
                try
                {
                    device.Clear(clear);
                    batch.Begin();
                    draw(batch);
                    batch.End();
                }
                finally
                {
                    device.SetRenderTarget(null);
                }
                Color[] pixels = new Color[width * height];
                target.GetData(pixels);
                return pixels;
            }
        }

        /// <summary>
        /// An input state in which the keys have just been pressed.
        /// </summary>
        internal static InputState Press(params Keys[] keys)
        {
            InputState input = new InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(keys);
            return input;
        }

        /// <summary>
        /// An input state in which the held keys were already down and the pressed ones are new.
        /// </summary>
        internal static InputState Hold(Keys[] held, params Keys[] pressed)
        {
            InputState input = new InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(held.Concat(pressed).ToArray());
            input.LastKeyboardStates[0] = new KeyboardState(held);
            return input;
        }

        /// <summary>
        /// Back to the title screen under the splash (the game's own restart), a trial, no music
        /// and a loaded profile.
        /// </summary>
        internal void Reset()
        {
            Guide.SimulateTrialMode = true;
            Global.game.Restart();
            Global.gameProperties.engineReference = null;
            if (!Global.storageDeviceSet)
                Profile.SetStorageDevice(PlayerIndex.One);
            Global.konami = false;
            Global.forcequit = false;
            Config.titleSafeSet = true;
            Frames(1);
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
            try { Directory.Delete(SaveDir, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
