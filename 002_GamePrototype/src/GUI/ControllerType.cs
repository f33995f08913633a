/*
 * Lists selectable input sources: two keyboard slots and four gamepad slots.
 */
namespace GamePrototype.GUI
{
    public enum ControllerType
    {
        Keyboard1,
        Keyboard2,
        GamePad1,
        GamePad2,
        GamePad3,
        GamePad4

    }
}
