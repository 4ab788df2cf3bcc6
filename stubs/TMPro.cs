// Stand-in for TextMeshPro (TMPro), a Unity package: the text that a name tag shows.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }

    public class TextMeshPro : TMP_Text { }
}
