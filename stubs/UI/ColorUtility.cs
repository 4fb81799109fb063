// Stand-in for Unity: ColorUtility, as the text colour tags need it.
namespace UnityEngine
{
    public static class ColorUtility
    {
        // Each channel clamped to 0..1 and rounded to a byte: Color.red gives "FF0000FF".
        public static string ToHtmlStringRGBA(Color color) => Hex(color.r) + Hex(color.g) + Hex(color.b) + Hex(color.a);

        private static string Hex(float channel) => ((int)System.Math.Round(Mathf.Clamp01(channel) * 255f)).ToString("X2");
    }
}
