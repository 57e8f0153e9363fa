/*
 * One palette stop, a scale position paired with a WPF color; the parameterless constructor leaves
 * both at their defaults for setting through the properties.
 */
using System.Windows.Media;

namespace TalvaBex.View.Palette
{
    public class PaletteItem
    {
        public PaletteItem()
        {

        }

        public PaletteItem(double value, Color color)
        {
            Value = value;
            Color = color;
        }

        public double Value { get; set; }
        public Color Color { get; set; }
    }
}
