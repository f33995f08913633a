/*
 * Keeps static, path-keyed caches of sound effects and songs, and plays them through SoundEffect
 * and MediaPlayer. Loading skips paths already cached and ignores InvalidOperationException, so a
 * failed load leaves no entry. Playback swallows any exception, including a missing key, so an
 * unknown name plays nothing. 3D effects share one listener at the origin and one emitter that is
 * moved before each play.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace GameEngine.ScreenSystem
{
    public static class AudioManager
    {
        public static Dictionary<string, SoundEffect> SoundEffects;
        public static Dictionary<string, Song> Music;

        static AudioListener al = new AudioListener();
        static AudioEmitter emitter = new AudioEmitter();
        static AudioManager()
        {
            SoundEffects = new Dictionary<string, SoundEffect>();
            Music = new Dictionary<string, Song>();

            SoundEffects = new Dictionary<string, SoundEffect>();

            al.Position = Vector3.Zero;
            al.Up = Vector3.Up;
            al.Velocity = Vector3.UnitX;

            emitter.Up = Vector3.Up;
            emitter.Velocity = Vector3.UnitX;
            emitter.Position = Vector3.Zero;
        }

        public static void StopMusic()
        {
            MediaPlayer.Stop();
        }

        public static void PlayMusic(string song)
        {
            // Every song plays at half volume and repeats; these global MediaPlayer settings stay
            // in place after the call.
            MediaPlayer.Volume = 0.5f;
            MediaPlayer.IsRepeating = true;
            try
            {
                MediaPlayer.Play(Music[song]);
            }
            catch (Exception)
            { }
        }

        public static void LoadSoundEffect(string path, ContentManager content)
        {
            if (!SoundEffects.ContainsKey(path))
            {
                try
                {
                    SoundEffects.Add(path, content.Load<SoundEffect>(path));
                }
                catch (InvalidOperationException)
                { }
            }
        }

        public static void LoadSong(string path, ContentManager content)
        {
            if (!Music.ContainsKey(path))
            {
                try
                {
                    Music.Add(path, content.Load<Song>(path));
                }
                catch (InvalidOperationException)
                { }
            }
        }

        public static void LoadSoundEffect(ContentManager content, params string[] paths)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                LoadSoundEffect(paths[i], content);
            }
        }

        public static void LoadSongs(ContentManager content, params string[] paths)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                LoadSong(paths[i], content);
            }
        }

        /// <summary>
        /// Moves the shared emitter to pos and faces it back toward the listener at the origin;
        /// that position stays until the next 3D call.
        /// </summary>
        public static void PlaySoundEffect(string path, float volume, float pitch, Vector3 pos)
        {
            try
            {
                emitter.Position = pos;
                emitter.Forward = -pos;
                if (SoundEffects[path].Play3D(al, emitter, volume, pitch, false).State == SoundState.Playing)
                    return;
            }
            catch (Exception)
            { }
        }

        public static void PlaySoundEffect(string path, float volume, float pitch)
        {
            try
            {
                // Pan 0 keeps the sound centered, and pitch 0 leaves it unchanged on XNA's -1 to 1
                // scale.
                if (SoundEffects[path].Play(volume, pitch, 0f, false).State == SoundState.Playing)
                    return;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Routes through the 3D overload at the origin, so the sound plays from the listener's own
        /// position with unchanged pitch.
        /// </summary>
        public static void PlaySoundEffect(string path, float volume)
        {
            PlaySoundEffect(path, volume, 0f, Vector3.Zero);
        }
    }
}
