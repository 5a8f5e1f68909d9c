// Stand-in for the PlayMaker plug-in (HutongGames.PlayMaker): state machines (PlayMakerFSM) whose states run actions
// (FsmStateAction: Reset, OnEnter, OnUpdate each frame until Finish, OnExit) and move on events ("FINISHED" once all
// actions of the state are finished, others by SendEvent). Variables are shared by name across the machine's actions.
// Serialized form of a machine (a prefab's PlayMakerFSM field "fsm"):
// {"name": "Quiz", "startState": "Idle", "states": [{"name": "Idle", "transitions": [{"fsmEvent": "Go", "toState": "Run"}],
//   "actions": [{"type": "Full.Action.TypeName", "fields": {"Key": "name", "fsmVariable": {"name": "visitor"}, "everyFrame": false}}]}]}
// An Fsm* field is a literal (a number, text or boolean) or a variable {"name": ..., "value": initial value}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public enum UIHint { None, Variable, TextArea, Layer, Tag, FsmEvent }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public string Category { get; }
        public ActionCategoryAttribute(string category) { Category = category; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UIHintAttribute : Attribute
    {
        public UIHint Hint { get; }
        public UIHintAttribute(UIHint hint) { Hint = hint; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute { }

    public abstract class NamedVariable
    {
        public string Name { get; set; }
        internal abstract void Read(JsonElement value);
    }

    public class FsmString : NamedVariable
    {
        public string Value { get; set; }
        internal override void Read(JsonElement v) => Value = v.GetString();
        public override string ToString() => Value;
    }

    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }
        internal override void Read(JsonElement v) => Value = v.GetBoolean();
        public override string ToString() => Value.ToString();
    }

    public class FsmInt : NamedVariable
    {
        public int Value { get; set; }
        internal override void Read(JsonElement v) => Value = v.GetInt32();
        public override string ToString() => Value.ToString();
    }

    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }
        internal override void Read(JsonElement v) => Value = v.GetSingle();
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; internal set; }
        public bool Finished { get; internal set; }

        public virtual void Reset() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnExit() { }
        public void Finish() => Finished = true;
    }

    [Serializable]
    public class FsmTransition
    {
        public string fsmEvent;
        public string toState;
    }

    [Serializable]
    public class ActionData
    {
        public string type;
        public JsonElement fields;
    }

    [Serializable]
    public class FsmState
    {
        public string name;
        public FsmTransition[] transitions;
        public ActionData[] actions;
        internal FsmStateAction[] Actions;
    }

    [Serializable]
    public class Fsm
    {
        public const string FINISHED = "FINISHED";
        public string name;
        public string startState;
        public FsmState[] states;

        private readonly Dictionary<string, NamedVariable> m_Variables = new Dictionary<string, NamedVariable>();
        private bool m_FinishedSent;

        public FsmState ActiveState { get; private set; }
        /// <summary>
        /// Variables here is a dictionary keyed by name, filled in as action fields are read;
        /// PlayMaker's Fsm.Variables is an FsmVariables object with typed lookups such as
        /// GetFsmString.
        /// </summary>
        public IReadOnlyDictionary<string, NamedVariable> Variables => m_Variables;

        public void Start()
        {
            foreach (var state in states ?? new FsmState[0])
                state.Actions = (state.actions ?? new ActionData[0]).Select(CreateAction).Where(a => a != null).ToArray();
            if (states != null && states.Length > 0) EnterState(startState ?? states[0].name);
        }

        // Runs the unfinished actions of the state; once all are finished the state gets FINISHED (one move a frame).
        public void Update()
        {
            if (ActiveState == null) return;
            foreach (var action in ActiveState.Actions.Where(a => !a.Finished).ToArray()) action.OnUpdate();
            if (!m_FinishedSent && ActiveState.Actions.All(a => a.Finished))
            {
                m_FinishedSent = true;
                Event(FINISHED);
            }
        }

        public void Event(string fsmEvent)
        {
            // Only the active state's own transitions are searched, and an event none of them
            // takes is dropped; PlayMaker also matches the machine's global transitions, which
            // this stub does not have.
            var to = ActiveState?.transitions?.FirstOrDefault(t => t.fsmEvent == fsmEvent)?.toState;
            if (to != null) EnterState(to);
        }

        private void EnterState(string stateName)
        {
            var state = states.FirstOrDefault(s => s.name == stateName);
            if (state == null) { Debug.LogError($"[PlayMaker] {name}: no state '{stateName}'."); return; }
            if (ActiveState != null) foreach (var action in ActiveState.Actions) action.OnExit();
            ActiveState = state;
            m_FinishedSent = false;
            Debug.Log($"[PlayMaker] {name}: state {state.name}" + (m_Variables.Count == 0 ? "" : " (" + string.Join(", ", m_Variables.Select(v => $"{v.Key}={v.Value}")) + ")"));
            foreach (var action in state.Actions) action.Finished = false;
            foreach (var action in state.Actions) action.OnEnter();
        }

        private FsmStateAction CreateAction(ActionData data)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(data.type ?? "")).FirstOrDefault(t => t != null);
            if (type == null || !typeof(FsmStateAction).IsAssignableFrom(type)) { Debug.LogError($"[PlayMaker] {name}: no action '{data.type}'."); return null; }
            var action = (FsmStateAction)Activator.CreateInstance(type);
            action.Fsm = this;
            // Reset runs here at load, and the JSON fields are then written over its defaults; in
            // PlayMaker, Reset runs in the editor when an action is added or reset, not when the
            // game starts.
            action.Reset();
            if (data.fields.ValueKind == JsonValueKind.Object)
                foreach (var p in data.fields.EnumerateObject())
                {
                    var field = type.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (field == null) { Debug.LogError($"[PlayMaker] {type.Name} has no field '{p.Name}'."); continue; }
                    field.SetValue(action, ToValue(p.Value, field.FieldType));
                }
            return action;
        }

        private object ToValue(JsonElement v, Type t)
        {
            if (!typeof(NamedVariable).IsAssignableFrom(t)) return v.Deserialize(t);
            if (v.ValueKind == JsonValueKind.Object && v.TryGetProperty("name", out var n))
            {
                if (!m_Variables.TryGetValue(n.GetString(), out var variable) || !t.IsInstanceOfType(variable))
                    m_Variables[n.GetString()] = variable = (NamedVariable)Activator.CreateInstance(t);
                variable.Name = n.GetString();
                if (v.TryGetProperty("value", out var initial)) variable.Read(initial);
                return variable;
            }
            var literal = (NamedVariable)Activator.CreateInstance(t);
            literal.Read(v);
            return literal;
        }
    }
}

/// <summary>
/// A state machine on a GameObject: starts with the object, runs a frame at a time, takes events (SendEvent).
/// </summary>
public class PlayMakerFSM : MonoBehaviour
{
    [SerializeField] private HutongGames.PlayMaker.Fsm fsm;

    public HutongGames.PlayMaker.Fsm Fsm => fsm;
    public string FsmName => fsm?.name;

    private void Start() => fsm?.Start();

    private void Update() => fsm?.Update();

    public void SendEvent(string eventName) => fsm?.Event(eventName);
}
