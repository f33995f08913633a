/*
 * Manages one weapon's firing cooldown, clip and reload timer, all advanced once per frame by
 * Update. When the clip is empty and the player holds spare ammo, Update calls TryFire itself.
 * TryFire's empty-clip branch plays a cue, adds a delay and starts a reload by taking one unit
 * from the player's stock. Reload starts a reload manually, and AbortReload cancels one.
 * PrepareWeapon should run first so the clip starts full and the timers start cleared.
 */
using System;

using GameEngine;
using ScreenSystem = GameEngine.ScreenSystem;
using Microsoft.Xna.Framework;

namespace GamePrototype.GameLogic {
   public class Weapon {
      private const float WEAPON_SOUND_VOLUME = 0.8f;
      private const int WEAPON_EMPTY_DELAY = 500;

      private bool hasPlayedReloadSound;
      private float msSinceLastFire;
      private float msSinceStartingReload;

      public WeaponType Type { get; set; }
      public AmmoType AmmoType { get; set; }

      public int Damage { get; set; }
      public int RateOfFire { get; set; }
      public int ReloadTime { get; set; }
      public int ClipSize { get; set; }
      public int AmmoInClip { get; set; }
      public float AllowedDeviation { get; set; }
      public int Penetration { get; set; }
      public int ProjectileCount { get; set; }

      public string FireSound { get; set; }
      public string FireDrySound { get; set; }
      public string ReloadSound { get; set; }

      public bool SemiAutomatic { get; set; }
      public bool IsReloading { get; private set; }

      public Weapon(WeaponType type) {
         Type = type;
      }

      public void PrepareWeapon() {
         AmmoInClip = ClipSize;
         // Seeding with ReloadTime lets the first shot through immediately whenever ReloadTime
         // exceeds RateOfFire.
         msSinceLastFire = ReloadTime;
         msSinceStartingReload = 0f;
         IsReloading = false;
         hasPlayedReloadSound = false;
      }

      public float GetReloadProgress() {
         // Returns a fraction from 0 upward while reloading; for example, 750 ms into a 1500 ms
         // reload gives 0.5.
         return (msSinceStartingReload / ReloadTime);
      }

      public void Update(GameTime gameTime, Player player) {
         msSinceLastFire += Util.ElapsedMillis(gameTime);

         // This gives automatic reloading: the empty-clip branch of TryFire starts the reload once
         // the cooldown has passed.
         if (AmmoInClip < 1 && player.GetAmmoCount(AmmoType) > 0) {
            TryFire(player, false);
         }

         if (IsReloading) {
            msSinceStartingReload += Util.ElapsedMillis(gameTime);

            // Plays once, after the midpoint; ReloadTime 2000 sounds after 1000 ms.
            if (!hasPlayedReloadSound && msSinceStartingReload > ReloadTime / 2) {
               ScreenSystem.AudioManager.PlaySoundEffect(ReloadSound, WEAPON_SOUND_VOLUME);
               hasPlayedReloadSound = true;
            }

            if (msSinceStartingReload >= ReloadTime) {
               // The clip is set to ClipSize rather than topped up, so rounds left in it before
               // the reload are not added.
               AmmoInClip = ClipSize;
               IsReloading = false;
            }
         }
      }

      public bool TryFire(Player player, bool justTriggered) {
         if (msSinceLastFire > RateOfFire && !IsReloading) {
            if (AmmoInClip > 0) {
               // A semi-automatic weapon fires only on the frame the trigger is newly pressed;
               // holding the trigger returns false.
               if (!SemiAutomatic || justTriggered) {
                  AmmoInClip = AmmoInClip - 1;
                  msSinceLastFire = 0f;
                  ScreenSystem.AudioManager.PlaySoundEffect(FireSound, WEAPON_SOUND_VOLUME);

                  return true;
               }

               return false;
            }
            else {
               if (IsReloading) {
                  return false;
               }
               else {
                  if (player.GetAmmoCount(AmmoType) == 0) {
                     ScreenSystem.AudioManager.PlaySoundEffect(FireDrySound, WEAPON_SOUND_VOLUME);
                  }
                  else {
                     ScreenSystem.AudioManager.PlaySoundEffect(ReloadSound, WEAPON_SOUND_VOLUME);
                  }

                  // A negative value lengthens the next wait; with RateOfFire 100, the next shot
                  // needs more than 600 ms.
                  msSinceLastFire = -WEAPON_EMPTY_DELAY;
                  if (player.GetAmmoCount(AmmoType) > 0) {
                     player.DecreaseAmmoCount(AmmoType);

                     msSinceStartingReload = 0f;
                     hasPlayedReloadSound = false;
                     IsReloading = true;
                  }
               }
            }
         }

         return false;
      }

      public void Reload(Player player) {
         // Does not check the clip, so reloading a partly full clip still uses one unit of stock.
         if (!IsReloading && player.GetAmmoCount(AmmoType) > 0) {
            player.DecreaseAmmoCount(AmmoType);
            msSinceStartingReload = 0f;
            IsReloading = true;
            hasPlayedReloadSound = false;
         }
      }

      public void AbortReload() {
         IsReloading = false;
         msSinceStartingReload = 0f;
      }
   }
}
