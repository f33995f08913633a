/*
 * Plays a random ambient bear sound at random intervals, coming from a random direction.
 * LoadSounds must run first, since it fills in the sound names and loads each effect. Update then
 * adds up elapsed milliseconds and fires one sound each time the wait runs out.
 */
using System;
using Microsoft.Xna.Framework.Content;
using GameEngine.ScreenSystem;
using Microsoft.Xna.Framework;
using GameEngine;

namespace GamePrototype.GameLogic
{
    public class BearSoundsEmitter
    {
        private const float SOUND_VOLUME = 0.055f;
        private int SOUNDS_COUNT = 10; // 10

        private string[] sounds;
        private float timeSinceLastSound;
        private float timeUntilNextSound;

        public BearSoundsEmitter()
        {
            sounds = new string[SOUNDS_COUNT];
            // Both timers start at 0, so the first sound plays on the first update where the
            // elapsed time adds up to more than zero.
            timeSinceLastSound = 0;
            timeUntilNextSound = 0;
        }
        public void LoadSounds(ContentManager content)
        {
            for (int i = 0; i < SOUNDS_COUNT; i++)
            {
                // Names run from bear1 to bear10. The stored name is the key later passed to
                // PlaySoundEffect.
                sounds[i] = "Audio/Ambient/bear" + (i+1);
                AudioManager.LoadSoundEffect(content, "Audio/Ambient/bear" + (i+1));
            }
        }

        public void Update(GameTime gameTime)
        {
            timeSinceLastSound += (int)Util.ElapsedMillis(gameTime);
            if (timeSinceLastSound > timeUntilNextSound)
            {
                string sound = sounds[Util.Random.Next(SOUNDS_COUNT)];
                // Each axis is drawn from [-0.5, 0.5) and the result is then normalised to a unit
                // direction.
                var position = new Vector3((float)Util.Random.NextDouble() - 0.5f, 
                               (float)Util.Random.NextDouble() - 0.5f, 
                               (float)Util.Random.NextDouble() - 0.5f);
                position.Normalize();

                // The third argument is a random value in [-0.25, 0.25).
                AudioManager.PlaySoundEffect(sound, SOUND_VOLUME,
                                      ((float)Util.Random.NextDouble() - 0.5f) *0.5f, position);
                timeSinceLastSound = 0;
                // Next(1, 3) yields 1 or 2, so the next sound waits 1024 or 2048 milliseconds.
                timeUntilNextSound = Util.Random.Next(1, 3) * 1024;
            }
        }
    }
}
