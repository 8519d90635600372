/*
 * Component that attaches one Behaviour instance to an entity.
 */
namespace DorraVel.Components;

public struct ScriptComponet
{
    public Behaviour behaviour;
}
