/*
 * Runs a small state machine whose nodes are keyed by their ID. The first node passed becomes the
 * initial state, and its entry callback runs in the constructor. Update calls the current node's
 * update callback, which may set CurrentState on the shared holder. If the state changed, the old
 * node's exit and the new node's entry run in that same call.
 */
using System.Collections;
using System.Diagnostics;

namespace Solribex.Presentation.View.DorraVel.Util;

public class State<T>
{
    /// <summary>
    /// The holder is passed to every callback so that a callback can request a transition by
    /// assigning to it.
    /// </summary>
    public T? CurrentState;
}

public class StateNode<T>
{
    private OnEntry<T> entry;
    private OnUpdate<T> update;
    private OnExit<T> exit;

    private T stateID;

    public T StateID => stateID;
    public OnEntry<T> Entry => entry;
    public OnUpdate<T> Update => update;
    public OnExit<T> Exit => exit;

    public StateNode(T state, OnEntry<T> entry, OnUpdate<T> update, OnExit<T> exit)
    {
        this.entry = entry;
        this.update = update;
        this.exit = exit;
        stateID = state;
    }
}

public class StateMachine<T>
{
    private Hashtable states;
    private State<T> state;

    public StateMachine(params StateNode<T>[] list)
    {
        Debug.Assert(list != null && list.Length != 0);

        states = new Hashtable();
        foreach (var value in list)
        {
            // Duplicate IDs overwrite earlier nodes, so the last node with a given ID wins.
            states[value.StateID] = value;
        }

        state = new State<T>();
        state.CurrentState = list[0].StateID;
        (states[state.CurrentState] as StateNode<T>)!.Entry(state);
    }

    public bool InState(T queryState)
    {
        var currentState = state.CurrentState;
        return Comparer<T>.Default.Compare(currentState, queryState) == 0;
    }

    public void Update()
    {
        var lastState = state.CurrentState;
        (states[state.CurrentState] as StateNode<T>)!.Update(state);
        // Comparer<T>.Default detects the change, so a transition takes effect within the same
        // Update call.
        if (Comparer<T>.Default.Compare(lastState, state.CurrentState) != 0)
        {
            (states[lastState] as StateNode<T>)!.Exit(state);
            (states[state.CurrentState] as StateNode<T>)!.Entry(state);
        }
    }
}
