// Stand-in for TextMesh Pro (TMPro): text components that hold their text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
    }
    public class TextMeshProUGUI : TMP_Text { }
}
