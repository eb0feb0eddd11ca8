/*
 * A named pair of start and end callbacks; debugName only labels the state.
 */
using System;

public class State
{
    public State(string debugName)
    {
        this.debugName = debugName;
    }

    public string debugName { get; private set; }
    public Action OnStart { get; set; }
    public Action OnEnd { get; set; }
}
