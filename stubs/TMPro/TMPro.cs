// Stand-in for TextMeshPro (TMPro): a text is its string and its font asset, known by name; nothing is drawn.
namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.ScriptableObject
    {
    }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
