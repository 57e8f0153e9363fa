/*
 * Wraps a caller-supplied list of palette stops as the custom palette; the list is kept by
 * reference, not copied.
 */
using System.Collections.Generic;

namespace TalvaBex.View.Palette
{
    public class CustomPalette : IPalette
    {
        public ViewType Type { get; } = ViewType.Custom;

        public CustomPalette(List<PaletteItem> items)
        {
            Items = items;
        }

        public List<PaletteItem> Items { get; }
    }

}
