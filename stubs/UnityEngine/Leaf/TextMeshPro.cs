// Stand-in for TextMesh Pro (TMPro): text components that keep their text and alignment; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        BottomLeft = 1025,
        BottomRight = 1028,
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        public virtual string text { get => m_text; set => m_text = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
    }

    /// <summary>Text in the world.</summary>
    public class TextMeshPro : TMP_Text { }
}
