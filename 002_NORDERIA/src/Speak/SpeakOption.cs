/*
 * Pairs an option's display text with the index reported back when the option is chosen.
 */
namespace NORDERIA.Speak
{
    public sealed class SpeakOption
    {
        public int Index;
        public string Text;

        public SpeakOption(int index, string text)
        {
            Index = index;
            Text = text;
        }
    }
}
