/*
 * Sends each Escape release to the most recently connected behaviour, through one stack shared by
 * every EscapeBehaviour. Any enabled instance's Update sets a shared flag, and the first
 * LateUpdate that sees it clears the flag and pops and dispatches the top entry, so one press is
 * handled once however many instances run. Subclasses join and leave through the nested Escape
 * helper, and entries set to None never enter the stack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EscapeBehaviour : MonoBehaviour
{
    private static Stack<EscapeBehaviour> _escapeStack;
    private static bool escWasPressed;
    private static Stack<EscapeBehaviour> EscapeStack
    {
        get
        {
            if (_escapeStack == null)
                _escapeStack = new Stack<EscapeBehaviour>();
            return _escapeStack;
        }
    }

    [HideInInspector] public EscapeReaction escapeReaction;
    [HideInInspector] public UnityEvent escapeCustomEvent;


    protected static class Escape
    {
        public static void Connect(EscapeBehaviour target)
        {
            if (target.escapeReaction == EscapeReaction.None)
                return;

            EscapeStack.Push(target);
        }

        public static void Disconnect(EscapeBehaviour target)
        {
            if (target.escapeReaction == EscapeReaction.None)
                return;

            // Pops only when the target is on top; a target lower in the stack stays.
            if (IsConnected(target))
                EscapeStack.Pop();
        }

        public static bool IsConnected(EscapeBehaviour target)
        {
            return
                EscapeStack.Count > 0 &&
                target == EscapeStack.Peek();
        }
    }

    [System.Serializable]
    public enum EscapeReaction
    {
        None,
        Virtual,
        Custom
    }

    private static void Handle()
    {
        if (EscapeStack.Count == 0)
            return;

        // The entry leaves the stack before its reaction runs, so a reaction that reconnects
        // pushes it anew.
        EscapeBehaviour target = EscapeStack.Pop();
        switch (target.escapeReaction)
        {
            case EscapeReaction.Virtual: target.OnEscape(); break;
            case EscapeReaction.Custom: target.escapeCustomEvent.Invoke(); break;
        }
    }

    protected virtual void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
            escWasPressed = true;
    }

    protected virtual void LateUpdate()
    {
        if (escWasPressed)
        {
            escWasPressed = false;
            EscapeBehaviour.Handle();
        }
    }

    protected virtual void OnEscape()
    {
    }
}
