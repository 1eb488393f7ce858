/*
 * Makes an object a Tobii gaze-focus target while ignoring focus changes.
 */
using Tobii.Focus;

public class RecordFocusableEntity : TobiiGazeFocusableBase
{
        public override void GazeFocusChanged(bool hasFocus) { }
}
