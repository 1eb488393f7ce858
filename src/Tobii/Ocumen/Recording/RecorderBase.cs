using System.Collections;
using Ocumen.Piglet;
using UnityEngine;

namespace Tobii.Ocumen.Recording
{
    /// <summary>
    /// Base class for derived behaviours that record data into an .ocumen file.
    /// </summary>
    public abstract class RecorderBase : MonoBehaviour, IRecorder
    {
        /// <summary>
        /// Runs as a coroutine until Destroy is called; all recorders share one writer and one
        /// timestamp provider.
        /// </summary>
        public abstract IEnumerator Run(WorldWriter recorder, ulong userId, ITimestampProvider timestampProvider);

        protected void OnEnable()
        {
        }

        public virtual void Destroy()
        {
        }
    }
}
