/*
 * Shared enums for the choice of input device and the kinds of entities placed in a level.
 */
namespace Assypeli
{
    public enum ControlMethod
    {
        Keyboard,
        Gamepad
    }

    public enum LevelEntityType
    {
        Spawnpoint,
        LightSource,
        AudioSource,
        DynamicObject
    }
}
