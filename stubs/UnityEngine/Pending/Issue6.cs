// Stand-in for the engine (UnityEngine): the few engine members that the plug-in stand-ins of issue 6 use
// (DOTween's fades and fills, TextureScale), written minimally here until the engine's own are merged.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }

    public class Texture2D : Object
    {
        Color[] pixels = new Color[0];
        public int width { get; private set; }
        public int height { get; private set; }

        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public float fillAmount = 1f;
    }
}
