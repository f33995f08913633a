// Stand-in: the XNA 3.1 calls outside graphics that MonoGame 3.8 lacks (colours, game time, sound).
using System;
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Xna.Framework
{
    public static class Xna31FrameworkExtensions
    {
        extension(Color)
        {
            public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }
            public static Color TransparentWhite { get { return new Color(255, 255, 255, 0); } }
        }

        extension(GameTime gameTime)
        {
            // Gives the game-time step, not wall-clock time as XNA 3.1 did; the two differ under a
            // fixed time step.
            public TimeSpan ElapsedRealTime { get { return gameTime.ElapsedGameTime; } }
        }

        extension(SoundEffect sound)
        {
            /// <summary>
            /// Plays the sound and returns its instance; volume and pitch are kept in MonoGame's ranges.
            /// </summary>
            public SoundEffectInstance Play(float volume, float pitch, float pan, bool loop)
            {
                SoundEffectInstance instance = Create(sound, volume, pitch, loop);
                instance.Pan = MathHelper.Clamp(pan, -1f, 1f);
                instance.Play();
                return instance;
            }

            public SoundEffectInstance Play3D(AudioListener listener, AudioEmitter emitter, float volume, float pitch, bool loop)
            {
                SoundEffectInstance instance = Create(sound, volume, pitch, loop);
                instance.Apply3D(listener, emitter);
                instance.Play();
                return instance;
            }
        }

        private static SoundEffectInstance Create(SoundEffect sound, float volume, float pitch, bool loop)
        {
            SoundEffectInstance instance = sound.CreateInstance();
            instance.Volume = MathHelper.Clamp(volume, 0f, 1f);
            instance.Pitch = MathHelper.Clamp(pitch, -1f, 1f);
            instance.IsLooped = loop;
            return instance;
        }
    }
}
