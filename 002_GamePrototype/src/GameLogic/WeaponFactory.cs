/*
 * Loads weapon HUD icons and sounds, and builds configured Weapon objects by type. LoadAllWeapons
 * fills the two static texture dictionaries and passes each weapon's fire, empty and reload sound
 * paths to AudioManager. The dictionaries stay null until it runs, so it must come before any
 * lookup. GetWeapon creates a fresh Weapon on every call, sets its stats and the same sound paths,
 * then calls PrepareWeapon. GetRandomDifferentWeapons shuffles the WeaponType values and builds
 * one weapon per player from the front of that order, so no two players get the same type.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using GameEngine;
using GameEngine.ScreenSystem;

namespace GamePrototype.GameLogic
{
    public static class WeaponFactory
    {
        /// <summary>
        /// White variant of each weapon's HUD icon, keyed by all six types once LoadAllWeapons has
        /// run and null before that.
        /// </summary>
        public static Dictionary<WeaponType, Texture2D> WhiteTextures { get; set; }
        /// <summary>
        /// Black variant of the same icons, filled in the same pass with the same keys.
        /// </summary>
        public static Dictionary<WeaponType, Texture2D> BlackTextures { get; set; }

        #region Loading
        public static void LoadAllWeapons(ContentManager content)
        {
            // Both dictionaries are created anew, so a second call replaces the old entries
            // instead of throwing on duplicate Add keys.
            WhiteTextures = new Dictionary<WeaponType, Texture2D>();
            BlackTextures = new Dictionary<WeaponType, Texture2D>();
            BlackTextures.Add(WeaponType.M4, content.Load<Texture2D>("HUD/Weapons/m4black"));
            WhiteTextures.Add(WeaponType.M4, content.Load<Texture2D>("HUD/Weapons/m4white"));
            BlackTextures.Add(WeaponType.Beretta, content.Load<Texture2D>("HUD/Weapons/berettablack"));
            WhiteTextures.Add(WeaponType.Beretta, content.Load<Texture2D>("HUD/Weapons/berettawhite"));
            BlackTextures.Add(WeaponType.MiniShotgun, content.Load<Texture2D>("HUD/Weapons/shotgunblack"));
            WhiteTextures.Add(WeaponType.MiniShotgun, content.Load<Texture2D>("HUD/Weapons/shotgunwhite"));
            BlackTextures.Add(WeaponType.Minigun, content.Load<Texture2D>("HUD/Weapons/minigunblack"));
            WhiteTextures.Add(WeaponType.Minigun, content.Load<Texture2D>("HUD/Weapons/minigunwhite"));
            BlackTextures.Add(WeaponType.Garand, content.Load<Texture2D>("HUD/Weapons/garandblack"));
            WhiteTextures.Add(WeaponType.Garand, content.Load<Texture2D>("HUD/Weapons/garandwhite"));
            BlackTextures.Add(WeaponType.Uzi, content.Load<Texture2D>("HUD/Weapons/uziblack"));
            WhiteTextures.Add(WeaponType.Uzi, content.Load<Texture2D>("HUD/Weapons/uziwhite"));

            // Each block hands one weapon's fire, empty-click and reload paths to AudioManager,
            // matching the paths GetWeapon assigns. The Uzi shares the M4's mg paths, the Garand
            // reuses mgreload, and the Minigun reuses mgempty and mgreload.
            string fire = "Audio/Weapons/mgfire";
            string dry = "Audio/Weapons/mgempty";
            string reload = "Audio/Weapons/mgreload";
            AudioManager.LoadSoundEffect(content, fire, dry, reload);

            fire = "Audio/Weapons/deserteaglefire";
            dry = "Audio/Weapons/deserteagleempty";
            reload = "Audio/Weapons/deserteaglereload";
            AudioManager.LoadSoundEffect(content, fire, dry, reload);

            fire = "Audio/Weapons/minishotgunfire";
            dry = "Audio/Weapons/minishotgunempty";
            reload = "Audio/Weapons/minishotgunreload";
            AudioManager.LoadSoundEffect(content, fire, dry, reload);

            fire = "Audio/Weapons/garandfire";
            dry = "Audio/Weapons/garandempty";
            reload = "Audio/Weapons/mgreload";
            AudioManager.LoadSoundEffect(content, fire, dry, reload);

            fire = "Audio/Weapons/mgfire";
            dry = "Audio/Weapons/mgempty";
            reload = "Audio/Weapons/mgreload";
            AudioManager.LoadSoundEffect(content, fire, dry, reload);

            fire = "Audio/Weapons/minigunfire";
            dry = "Audio/Weapons/mgempty";
            reload = "Audio/Weapons/mgreload";
            AudioManager.LoadSoundEffect(content, fire, dry, reload);
        }
        #endregion
        #region Query
        /// <summary>
        /// Returns true for exactly the three types that GetWeapon gives AmmoType.Light; the other
        /// three are the Heavy ones.
        /// </summary>
        public static bool IsSmallWeapon(WeaponType type)
        {
            return (type == WeaponType.Beretta || type == WeaponType.MiniShotgun || type == WeaponType.Uzi );
        }
        #endregion
        #region Factory
        /// <summary>
        /// Returns a new Weapon on every call, so callers never share an instance. Each case sets
        /// every stat and sound path and calls PrepareWeapon as its last step. An int cast outside
        /// the six defined values falls through to default and yields null.
        /// </summary>
        public static Weapon GetWeapon(WeaponType type)
        {
            switch (type)
            {
                case WeaponType.M4:         
                    Weapon m4 = new Weapon(WeaponType.M4);
                    m4.AmmoType = AmmoType.Heavy;
                    m4.SemiAutomatic = false;
                    m4.Damage = 25;
                    m4.RateOfFire = 75;
                    m4.ReloadTime = 1400;
                    m4.ClipSize = 30;
                    m4.Penetration = 2;
                    // AllowedDeviation 0.05 and ProjectileCount 1 are identical in every case, the
                    // MiniShotgun included.
                    m4.AllowedDeviation = 0.05f;
                    m4.ProjectileCount = 1;
                    m4.FireSound =  "Audio/Weapons/mgfire";
                    m4.FireDrySound = "Audio/Weapons/mgempty";
                    m4.ReloadSound = "Audio/Weapons/mgreload";
                    m4.PrepareWeapon();

                    
                    return m4;
                case WeaponType.Beretta:
                    Weapon beretta = new Weapon(WeaponType.Beretta);
                    beretta.AmmoType = AmmoType.Light;
                    beretta.SemiAutomatic = true;
                    beretta.Damage = 50;
                    beretta.RateOfFire = 50;
                    beretta.ReloadTime = 2000;
                    beretta.ClipSize = 12;
                    beretta.Penetration = 1;
                    beretta.AllowedDeviation = 0.05f;
                    beretta.ProjectileCount = 1;
                    beretta.FireSound = "Audio/Weapons/deserteaglefire";
                    beretta.FireDrySound = "Audio/Weapons/deserteagleempty";
                    beretta.ReloadSound = "Audio/Weapons/deserteaglereload";
                    beretta.PrepareWeapon();
  
  
                    return beretta;
                case WeaponType.MiniShotgun:
                    Weapon minishotgun = new Weapon(WeaponType.MiniShotgun);
                    minishotgun.AmmoType = AmmoType.Light;
                    minishotgun.SemiAutomatic = true;
                    // The MiniShotgun differs only in its values: one projectile with Damage 185
                    // and Penetration 3, the highest of any type, and a RateOfFire value of 1000
                    // against 15 to 75 elsewhere.
                    minishotgun.Damage = 185;
                    minishotgun.RateOfFire = 1000;
                    minishotgun.ReloadTime = 1600;
                    minishotgun.ClipSize = 7;
                    minishotgun.Penetration = 3;
                    minishotgun.AllowedDeviation = 0.05f;
                    minishotgun.ProjectileCount = 1;
                    minishotgun.FireSound = "Audio/Weapons/minishotgunfire";
                    minishotgun.FireDrySound = "Audio/Weapons/minishotgunempty";
                    minishotgun.ReloadSound = "Audio/Weapons/minishotgunreload";
                    minishotgun.PrepareWeapon();
   
                    return minishotgun;
                case WeaponType.Garand:
                    Weapon garand = new Weapon(WeaponType.Garand);
                    garand.AmmoType = AmmoType.Heavy;
                    garand.SemiAutomatic = true;
                    garand.Damage = 60;
                    garand.RateOfFire = 50;
                    garand.ReloadTime = 1400;
                    garand.ClipSize = 8;
                    garand.Penetration = 2;
                    garand.AllowedDeviation = 0.05f;
                    garand.ProjectileCount = 1;
                    garand.FireSound = "Audio/Weapons/garandfire";
                    garand.FireDrySound = "Audio/Weapons/garandempty";
                    garand.ReloadSound = "Audio/Weapons/mgreload";

                    garand.PrepareWeapon();
  
                    return garand;
                case WeaponType.Uzi:
                    Weapon uzi = new Weapon(WeaponType.Uzi);
                    uzi.AmmoType = AmmoType.Light;
                    uzi.SemiAutomatic = false;
                    uzi.Damage = 12;
                    uzi.RateOfFire = 40;
                    uzi.ReloadTime = 1500;
                    uzi.ClipSize = 40;
                    uzi.Penetration = 1;
                    uzi.AllowedDeviation = 0.05f;
                    uzi.ProjectileCount = 1;
                    uzi.FireSound = "Audio/Weapons/mgfire";
                    uzi.FireDrySound = "Audio/Weapons/mgempty";
                    uzi.ReloadSound = "Audio/Weapons/mgreload";
                    uzi.PrepareWeapon();
   
                    return uzi;
                case WeaponType.Minigun:
                    Weapon minigun = new Weapon(WeaponType.Minigun);
                    minigun.AmmoType = AmmoType.Heavy;
                    minigun.SemiAutomatic = false;
                    minigun.Damage = 16;
                    minigun.RateOfFire = 15;
                    minigun.ReloadTime = 3000;
                    // The Minigun has the largest clip (200), the longest ReloadTime (3000) and
                    // the smallest RateOfFire value (15).
                    minigun.ClipSize = 200;
                    minigun.Penetration = 1;
                    minigun.AllowedDeviation = 0.05f;
                    minigun.ProjectileCount = 1;
                    minigun.FireSound = "Audio/Weapons/minigunfire";
                    minigun.FireDrySound = "Audio/Weapons/mgempty";
                    minigun.ReloadSound = "Audio/Weapons/mgreload";
                    minigun.PrepareWeapon();
                    return minigun;
                default:
                    return null;
            }
        }
        #endregion




        /// <summary>
        /// Needs numberOfPlayers from 0 to 6, the number of WeaponType values. A negative count
        /// throws when the array is allocated, and more than six throws IndexOutOfRangeException in
        /// the final loop. Zero returns an empty array. No element is null, because every enum
        /// value has a case in GetWeapon.
        /// </summary>
        public static Weapon[] GetRandomDifferentWeapons(int numberOfPlayers)
        {
            Weapon[] weapons = new Weapon[numberOfPlayers];
            // Enum.GetValues returns the values in ascending numeric order, M4 (0) through Minigun
            // (5); the shuffle permutes indices into this array, not the array itself.
            WeaponType[] types = (WeaponType[])(Enum.GetValues(typeof(WeaponType)));
            int[] indices = new int[types.Length];

            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = i;
            }
            //shuffle the indexes
            int n = indices.Length;
            // Fisher–Yates: k is drawn from Next(n) before n is decremented, so slot n−1 may swap
            // with itself or any earlier slot. With six types the passes swap into slots 5, 4, 3,
            // 2 and 1, and slot 0 keeps what is left.
            while (n > 1) {
                int k = Util.Random.Next(n);
                n--;
                int temp = indices[n];
                indices[n] = indices[k];
                indices[k] = temp;
            }

            for (int i = 0; i < numberOfPlayers; i++)
            {
                // Taking the first numberOfPlayers shuffled indices gives distinct types; for
                // example, indices starting {3, 0, …} with two players yield a Garand and an M4.
                weapons[i] = GetWeapon(types[indices[i]]);
            }
            return weapons;

        }
    }
}
