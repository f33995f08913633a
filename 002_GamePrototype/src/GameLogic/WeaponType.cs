/*
 * Lists the six weapon kinds WeaponFactory can build and shuffle.
 */
namespace GamePrototype.GameLogic {
	public enum WeaponType
    {
        M4,
        Beretta,
        MiniShotgun,
        Garand,
        Uzi, 
        Minigun
    }
}
