/*
 * Pairs an integer value with display text; ToString returns the text, so lists show it directly.
 */
namespace GardaRen.Core.Helpers
{
    public class ItemRadio
    {
        public ItemRadio(int value, string text)
        {
            Value = value;
            Text = text;
        }

        public ItemRadio(int value) : this(value, string.Empty)
        {
        }

        public int Value { get; set; }
        public string Text { get; set; }

        public override string ToString() => Text;
    }
}
