// Stand-in for TextMesh Pro (TMPro): only the text and dropdown members the game scripts call.
// Not the package: plain components that keep their values for the example host to show.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour { public string text = ""; }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : MonoBehaviour { public int value; }
}
