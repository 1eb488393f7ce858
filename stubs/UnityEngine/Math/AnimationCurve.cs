// Stand-in for the engine's AnimationCurve/Keyframe: cubic Hermite interpolation between keys by their tangents.
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        readonly Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys) { _keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }

        // Clamped outside the keys; between two keys the Hermite cubic of their values and the left key's
        // out-tangent and right key's in-tangent (an infinite tangent holds the left value: a step).
        public float Evaluate(float time)
        {
            if (_keys.Length == 0) return 0f;
            if (time <= _keys[0].time) return _keys[0].value;
            var last = _keys[_keys.Length - 1];
            if (time >= last.time) return last.value;

            var i = 1;
            while (_keys[i].time < time) i++;
            Keyframe k0 = _keys[i - 1], k1 = _keys[i];
            var dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;

            var t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * k0.outTangent * dt +
                   (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * k1.inTangent * dt;
        }
    }
}
