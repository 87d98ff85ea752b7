// Stand-in for Unity's engine (UnityEngine): MonoBehaviour, coroutines and their yield instructions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state kept by the frame loop.
        internal bool Awoken;
        internal bool Started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var routine = EngineLoop.CallMethod(this, methodName, value, out bool found) as IEnumerator;
            if (routine is null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!" + (found ? "" : " (no such method)"));
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine, methodName);
        }

        /// <summary>
        /// Any coroutine that is the same object is stopped, whichever behaviour owns it. In Unity,
        /// StopCoroutine stops a coroutine only when called on the behaviour that started it.
        /// </summary>
        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutines(c => c == routine);

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(c => c.Owner == this && c.Root == routine);

        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutines(c => c.Owner == this && c.MethodName == methodName);

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(c => c.Owner == this);

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineLoop.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => EngineLoop.CancelInvokes(this, null);

        public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName);
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;

        // What the routine waits for, and the first frame it may go on.
        internal object Waiting;
        internal int ResumeFrame;
        internal double ResumeTime;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }
}
