/*
 * Three callback signatures, each taking a State<T> and returning nothing.
 */
namespace Solribex.Presentation.View.DorraVel.Util;

public delegate void OnEntry<T>(State<T> state);
public delegate void OnExit<T>(State<T> state);
public delegate void OnUpdate<T>(State<T> state);
