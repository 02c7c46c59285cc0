/*
 * Selects which of four kinds of level content the editor is working on.
 */
namespace Assypeli.Editor
{
    public enum EditMode
    {
        Floor,
        Wall,
        Decal,
        Entity
    }
}
