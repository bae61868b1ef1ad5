using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace ValviVan
{
    /// <summary>
    /// Plays sound effects and the sequenced menu music. Volumes run from 0 to 1: sounds play at
    /// SoundVolume, and song parts (played with a volume of their own) are scaled by MusicVolume.
    /// </summary>
    static class MusicManager
    {
        public static float MusicVolume = 1f;
        public static float SoundVolume = 1f;

        static Song music;
        static bool musicPaused;
        static TimeSpan untilNextMeasure;
        static List<SoundEffectInstance> instances = new List<SoundEffectInstance>();

        public static SoundEffectInstance PlaySound(SoundEffect effect)
        {
            return Start(effect, SoundVolume);
        }

        public static SoundEffectInstance PlaySound(SoundEffect effect, float volume)
        {
            return Start(effect, volume * MusicVolume);
        }

        static SoundEffectInstance Start(SoundEffect effect, float volume)
        {
            SoundEffectInstance instance = effect.CreateInstance();
            instance.Volume = MathHelper.Clamp(volume, 0, 1);
            instance.Play();
            // Song parts are started on the loader thread too.
            lock (instances)
            {
                instances.RemoveAll(i => i.IsDisposed || i.State == SoundState.Stopped);
                instances.Add(instance);
            }
            return instance;
        }

        /// <summary>
        /// Starts a song from its beginning; Update then plays it on, one measure at a time.
        /// </summary>
        public static void PlayMusic(Song song)
        {
            Stop();
            song.LoadContent();
            song.Reset();
            music = song;
            music.PlayNext();
            untilNextMeasure = music.MeasureDuration;
        }

        public static void Update(GameTime gameTime)
        {
            if (music == null || musicPaused)
                return;
            untilNextMeasure -= gameTime.ElapsedGameTime;
            if (untilNextMeasure <= TimeSpan.Zero)
            {
                untilNextMeasure += music.MeasureDuration;
                music.PlayNext();
                // A song whose repeats are used up ends the music; a repeat of -1 never does.
                if (music.SongIsOver)
                    music = null;
            }
        }

        public static bool IsPlaying(GameTime gameTime)
        {
            return music != null && !musicPaused;
        }

        public static void PauseMusic()
        {
            if (music != null && !musicPaused)
            {
                music.Pause();
                musicPaused = true;
            }
        }

        public static void ResumeMusic()
        {
            if (music != null && musicPaused)
            {
                music.Resume();
                musicPaused = false;
            }
        }

        public static void Stop()
        {
            if (music != null)
                music.Stop();
            music = null;
            musicPaused = false;
        }

        /// <summary>
        /// Stops the music and every sound still playing.
        /// </summary>
        public static void StopAll()
        {
            Stop();
            lock (instances)
            {
                foreach (SoundEffectInstance instance in instances)
                    if (!instance.IsDisposed)
                        instance.Stop();
                instances.Clear();
            }
        }
    }
}
