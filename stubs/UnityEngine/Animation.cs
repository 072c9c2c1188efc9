// Stand-in for Unity's Animator: it holds the parameters and states of its controller (a stand-in
// controller object that the host fills with parameter names and types and state names), stores
// parameter values, and Play/CrossFade set the current state. No animation is played.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Parameter values are stored by name hash, whether or not the controller declares the
    /// parameter; a getter gives 0 or false when the stored value has another type. Play and
    /// CrossFade switch state at once on every layer, with no check that the state exists. Unity
    /// instead blends a cross-fade over time and warns on an unknown state or parameter.
    /// </summary>
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public class RuntimeAnimatorController : Object { }

    /// <summary>A stand-in controller: its parameters and its states' names (layer 0).</summary>
    public class AnimatorController : RuntimeAnimatorController
    {
        public List<AnimatorControllerParameter> parameters { get; } = new List<AnimatorControllerParameter>();
        public List<string> states { get; } = new List<string>();

        public AnimatorController AddParameter(string name, AnimatorControllerParameterType type)
        {
            parameters.Add(new AnimatorControllerParameter { name = name, type = type });
            return this;
        }

        public AnimatorController AddState(string name)
        {
            states.Add(name);
            return this;
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        /// <summary>The state last set by Play or CrossFade (its hash), and the name when known.</summary>
        public int CurrentStateHash { get; private set; }
        public string CurrentStateName => Controller?.states.FirstOrDefault(s => StringToHash(s) == CurrentStateHash);

        private AnimatorController Controller => runtimeAnimatorController as AnimatorController;

        public AnimatorControllerParameter[] parameters => Controller?.parameters.ToArray() ?? new AnimatorControllerParameter[0];

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name ?? "") hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetFloat(string name, float value) => values[StringToHash(name)] = value;
        public float GetFloat(string name) => values.TryGetValue(StringToHash(name), out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => values[StringToHash(name)] = value;
        public int GetInteger(string name) => values.TryGetValue(StringToHash(name), out var v) && v is int i ? i : 0;
        public void SetBool(string name, bool value) => values[StringToHash(name)] = value;
        public bool GetBool(string name) => values.TryGetValue(StringToHash(name), out var v) && v is bool b && b;
        public void SetTrigger(string name) => values[StringToHash(name)] = true;
        public void ResetTrigger(string name) => values[StringToHash(name)] = false;

        public bool HasState(int layerIndex, int stateID) => Controller != null && Controller.states.Any(s => StringToHash(s) == stateID);

        public void Play(string stateName, int layer = -1) => Play(StringToHash(stateName), layer);
        public void Play(int stateNameHash, int layer = -1) => CurrentStateHash = stateNameHash;
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) => Play(StringToHash(stateName), layer);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1) => Play(stateHashName, layer);
    }
}
