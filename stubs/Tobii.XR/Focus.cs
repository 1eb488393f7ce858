// Stand-in for the Tobii XR focus API (Tobii.Focus): the base of objects that can take gaze focus.
using UnityEngine;

namespace Tobii.Focus
{
    /// <summary>A component marking its object as a gaze-focus target; told when it gains or loses focus.</summary>
    public abstract class TobiiGazeFocusableBase : MonoBehaviour
    {
        public abstract void GazeFocusChanged(bool hasFocus);
    }
}
