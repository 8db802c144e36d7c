// Stand-in for TextMeshPro (TMPro.TextMeshPro): data only, the text is kept and nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        public string text { get; set; }
    }
}
