/*
 * Fixed five-stop colour scale, evenly spaced a quarter apart, running blue, cyan, green and
 * yellow to red across positions 0 to 1.
 */
using System.Windows.Media;

namespace TalvaBex.View.Palette
{
    public class StandardPalette : IPalette
    {
        public ViewType Type { get; } = ViewType.Standard;
        public List<PaletteItem> Items { get; } = new List<PaletteItem>() { 
            new PaletteItem(0, Colors.Blue), 
            new PaletteItem(0.25, Colors.Cyan), 
            new PaletteItem(0.5, Colors.Green), 
            new PaletteItem(0.75, Colors.Yellow), 
            new PaletteItem(1, Colors.Red) 
        };
    }
}
