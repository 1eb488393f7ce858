// Stand-in for the engine's Animator: the scene names the states (the clips are art), a trigger enters its state, which returns to Idle after its length of game time.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly int _fullPathHash;
        private readonly int _shortNameHash;

        internal AnimatorStateInfo(string name)
        {
            _shortNameHash = Animator.StringToHash(name);
            _fullPathHash = Animator.StringToHash("Base Layer." + name);
        }

        /// <summary>Whether the state is the named one, by short name or by "Layer.Name".</summary>
        public bool IsName(string name)
        {
            var hash = Animator.StringToHash(name);
            return hash == _shortNameHash || hash == _fullPathHash;
        }
    }

    public class Animator : Behaviour
    {
        private const string DefaultState = "Idle";

        private sealed class State
        {
            public string Name;
            public float Length;
            public int? Trigger;
        }

        private readonly List<State> _states = new List<State>();
        private readonly List<(int id, float time)> _pendingTriggers = new List<(int, float)>(); // in the order set
        private State _current;
        private float _enteredAt;

        /// <summary>CRC-32 of the name's UTF-8 bytes.</summary>
        public static int StringToHash(string name)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        /// <summary>
        /// Stand-in only, the scene's controller: a state of the given length that the trigger (if
        /// any) enters from any state; every state but Idle returns to Idle when its length is over.
        /// </summary>
        public void AddState(string name, float length, string trigger = null)
        {
            _states.Add(new State { Name = name, Length = length, Trigger = trigger == null ? (int?)null : StringToHash(trigger) });
        }

        /// <summary>The trigger stays set until a state uses it; it takes effect at the end of this frame.</summary>
        public void SetTrigger(int id)
        {
            if (!_pendingTriggers.Exists(t => t.id == id)) _pendingTriggers.Add((id, Time.time));
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance(Time.time);
            return new AnimatorStateInfo(_current.Name);
        }

        private State Idle => _states.Find(s => s.Name == DefaultState) ?? new State { Name = DefaultState };

        /// <summary>Replays what happened since the last query: triggers set in earlier frames, in order, and state ends.</summary>
        private void Advance(float now)
        {
            _current ??= Idle;
            foreach (var trigger in _pendingTriggers.ToArray())
            {
                if (trigger.time >= now) break;
                var target = _states.Find(s => s.Trigger == trigger.id);
                if (target == null) continue;
                ReturnToIdle(trigger.time);
                _current = target;
                _enteredAt = trigger.time;
                _pendingTriggers.Remove(trigger);
            }
            ReturnToIdle(now);
        }

        private void ReturnToIdle(float time)
        {
            if (_current.Name == DefaultState || time < _enteredAt + _current.Length) return;
            _enteredAt += _current.Length;
            _current = Idle;
        }
    }
}
