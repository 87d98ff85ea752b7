// Stand-in for Unity's engine (UnityEngine): Animator holding its parameters and layer weights; no states are played.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Created on first use, so that clones of a prefab don't share one table.
        private Dictionary<int, float> _parameters;
        private List<float> _layerWeights = new List<float> { 1f };

        private Dictionary<int, float> Parameters => _parameters ?? (_parameters = new Dictionary<int, float>());

        public int layerCount => _layerWeights.Count;

        // FNV-1a, so the same name gives the same id in every run.
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }

        // Bools and triggers are held as 1 or 0, integers as their value.
        public void SetTrigger(string name) => SetFloat(name, 1f);
        public void ResetTrigger(string name) => SetFloat(name, 0f);
        public void SetBool(string name, bool value) => SetFloat(name, value ? 1f : 0f);
        public void SetBool(int id, bool value) => SetFloat(id, value ? 1f : 0f);
        public bool GetBool(string name) => GetFloat(name) != 0f;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => Parameters[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Parameters.TryGetValue(id, out var value) ? value : 0f;
        public void SetInteger(string name, int value) => SetFloat(name, value);
        public int GetInteger(string name) => (int)GetFloat(name);

        public void SetLayerWeight(int layerIndex, float weight)
        {
            _layerWeights[layerIndex] = weight;
        }
    }

    public struct AnimatorStateInfo
    {
    }

    // Unity derives this from ScriptableObject, which nothing else here uses.
    public class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
