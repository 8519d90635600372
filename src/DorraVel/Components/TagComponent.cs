/*
 * Gives an entity a display name, which the debug listing prints.
 */
namespace DorraVel.Components;

public struct TagComponent
{
    public string Name;

    public TagComponent(string name)
    { 
        Name = name;
    }
}
