namespace DorraVel.Components;

/// <summary>
/// Scene hierarchy links: a parent holds ParentOf to each child, and each child ChildOf to its
/// parent.
/// </summary>
public struct ParentOf { }

public struct ChildOf { }
