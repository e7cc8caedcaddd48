// Stand-in for the Unity engine's Coroutine, YieldInstruction, WaitForSeconds and WaitUntil
// (engine.md rule 6). EngineHost resumes them after Update in each frame.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        private object _waitingOn;
        private int _yieldFrame;
        private double _resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Wait(object instruction)
        {
            _waitingOn = instruction;
            _yieldFrame = Time.frameCount;
            if (instruction is WaitForSeconds wait) _resumeAt = Time.timeAsDouble + wait.seconds;
        }

        internal bool Ready()
        {
            switch (_waitingOn)
            {
                case Coroutine inner: return inner.done;
                case WaitForSeconds _: return Time.frameCount > _yieldFrame && Time.timeAsDouble >= _resumeAt;
                case WaitUntil until: return Time.frameCount > _yieldFrame && until.predicate();
                default: return Time.frameCount > _yieldFrame;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }
}
