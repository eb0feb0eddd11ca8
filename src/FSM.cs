/*
 * Swaps a state held by reference, running the old state's OnEnd before the assignment and the new
 * state's OnStart after it; either state may be null.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public static class FSM
{
    public static void TransitionFromTo(ref State from, State to)
    {
        Debug.Log("Transitioning from " + (from == null ? "null" : from.debugName) + 
                 " to " + (to == null ? "null" : to.debugName));

        from?.OnEnd?.Invoke();
        from = to;
        from?.OnStart?.Invoke();
    }
}
