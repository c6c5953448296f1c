// Stand-in for PlayMaker's PlayMakerFSM component (the plugin is not available here).
using System;
using System.Collections.Generic;
using System.Reflection;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    public string StartState;

    Fsm fsm;
    readonly Dictionary<string, FsmStateAction[]> states = new Dictionary<string, FsmStateAction[]>();
    readonly Dictionary<string, string> transitions = new Dictionary<string, string>();
    string active;
    int entered;
    bool finished;

    public Fsm Fsm
    {
        get { return fsm ?? (fsm = new Fsm(this)); }
    }

    public string ActiveStateName
    {
        get { return active; }
    }

    /// <summary>
    /// This stub builds states in code: null public PlayMaker-typed fields of each action get new
    /// instances and Awake runs, where PlayMaker loads states designed in its editor.
    /// </summary>
    public void AddState(string state, params FsmStateAction[] actions)
    {
        foreach (var action in actions)
        {
            foreach (FieldInfo f in action.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.GetValue(action) == null && f.FieldType.Namespace == "HutongGames.PlayMaker" && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
                {
                    f.SetValue(action, Activator.CreateInstance(f.FieldType));
                }
            }
            action.Fsm = Fsm;
            action.Owner = gameObject;
            action.Awake();
        }
        states[state] = actions;
    }

    public void AddTransition(string eventName, string toState, string fromState = null)
    {
        transitions[fromState + "/" + eventName] = toState;
    }

    public void SendEvent(string eventName)
    {
        // This stub writes each event to the Unity log, which PlayMaker does not do.
        Debug.Log("FSM " + name + ": " + eventName);
        string to;
        if (transitions.TryGetValue(active + "/" + eventName, out to) || transitions.TryGetValue("/" + eventName, out to))
        {
            Enter(to);
        }
    }

    void Start()
    {
        if (!string.IsNullOrEmpty(StartState) && active == null)
        {
            Enter(StartState);
        }
    }

    void Enter(string state)
    {
        active = state;
        finished = false;
        int entry = ++entered;
        FsmStateAction[] actions;
        if (!states.TryGetValue(state, out actions))
        {
            return;
        }
        foreach (var action in actions)
        {
            action.finished = false;
        }
        foreach (var action in actions)
        {
            if (entry != entered)
            {
                return;
            }
            action.OnEnter();
        }
    }

    void Update()
    {
        FsmStateAction[] actions;
        if (active == null || finished || !states.TryGetValue(active, out actions))
        {
            return;
        }
        int entry = entered;
        foreach (var action in actions)
        {
            if (entry != entered)
            {
                return;
            }
            if (!action.finished)
            {
                action.OnUpdate();
            }
        }
        if (entry != entered)
        {
            return;
        }
        foreach (var action in actions)
        {
            if (!action.finished)
            {
                return;
            }
        }
        finished = true;
        SendEvent("FINISHED");
    }
}
