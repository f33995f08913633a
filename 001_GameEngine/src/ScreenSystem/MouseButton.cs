/*
 * Lists the mouse buttons the screen system can refer to.
 */
namespace GameEngine.ScreenSystem
{
    public enum MouseButton
    {
        Left,
        Right,
        Middle,
    }
}
