// Stand-in for the engine's text plug-in (TMPro): text components and the input field as plain state holders.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public virtual string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Text in the world rather than on a canvas.</summary>
    public class TextMeshPro : TMP_Text { }

    /// <summary>The UI input field's text, events and focus.</summary>
    public class TMP_InputField : InputField { }
}
