// Stand-in for the engine's audio: clips with a name and a length, sources that remember what they play and for how long; no sound is made.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private int _samples;
        private int _frequency;

        /// <summary>Seconds: samples per channel over the sample rate.</summary>
        public float length => _frequency > 0 ? (float)_samples / _frequency : 0f;

        /// <summary>A clip with no audio data of its own (the art is not here).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _samples = lengthSamples, _frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_audioClip;
        private AudioClip _playing;
        private float _startedAt;

        /// <summary>Assigning another clip stops what is playing.</summary>
        public AudioClip clip
        {
            get => m_audioClip;
            set
            {
                if (value != m_audioClip) _playing = null;
                m_audioClip = value;
            }
        }

        /// <summary>True from Play until the clip's length of real time has passed.</summary>
        public bool isPlaying => _playing != null && _playing == m_audioClip
                                 && Time.realtimeSinceStartup - _startedAt < _playing.length;

        public void Play()
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            _playing = m_audioClip;
            _startedAt = Time.realtimeSinceStartup;
        }
    }
}
