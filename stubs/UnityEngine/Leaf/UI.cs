// Stand-in for the engine's UI (UnityEngine.UI and Canvas): components that keep what the program sets and raise their events; nothing is drawn.
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Material m_Material;
        public virtual Material material { get => m_Material; set => m_Material = value; }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;
        public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
    }

    public class Image : MaskableGraphic { }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    // Listeners added at run time are not serialized, so an instantiated copy starts without them:
    // the events live beside the component, not in a field that Instantiate would copy.
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        private static readonly ConditionalWeakTable<Button, ButtonClickedEvent> Events =
            new ConditionalWeakTable<Button, ButtonClickedEvent>();
        public ButtonClickedEvent onClick => Events.GetValue(this, _ => new ButtonClickedEvent());
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        private static readonly ConditionalWeakTable<Toggle, ToggleEvent> Events =
            new ConditionalWeakTable<Toggle, ToggleEvent>();
        public ToggleEvent onValueChanged => Events.GetValue(this, _ => new ToggleEvent());

        [SerializeField] private bool m_IsOn;

        /// <summary>Setting a different value raises onValueChanged with it; the same value raises nothing.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
