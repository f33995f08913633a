/*
 * Distinguishes the two ammunition classes, heavy and light, that WeaponFactory assigns to
 * weapons.
 */
namespace GamePrototype.GameLogic {
	public enum AmmoType
    {
        Heavy,
        Light
    }
}
