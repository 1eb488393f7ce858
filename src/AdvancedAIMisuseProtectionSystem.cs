/*
 * Plays one of three assigned audio clips on this object's required AudioSource at start, chosen
 * by the type of gaze provider the Tobii XR settings return.
 */
using Tobii.XR;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AdvancedAIMisuseProtectionSystem : MonoBehaviour
{
        public AudioClip Mouse;
        public AudioClip EyeTracking;
        public AudioClip Unknown;
        
        private void Start()
        {
                var provider = TobiiXR.Internal.Settings.GetProvider();
                var audioSource = GetComponent<AudioSource>();

                // A null provider or one of any other type matches neither check and falls through
                // to the Unknown clip.
                if( provider is TobiiProvider ) {
                        audioSource.clip = EyeTracking;
                } else if (provider is MouseProvider) {
                        audioSource.clip = Mouse;
                } else {
                        audioSource.clip = Unknown;
                }
                
                audioSource.Play();
        }
}
