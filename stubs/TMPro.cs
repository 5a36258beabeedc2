// Stand-in for TextMesh Pro (TMPro): text components that hold their text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        public float fontSize = 36f;
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public void SetText(string value) => text = value;
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { public int sortingOrder { get; set; } }
}
