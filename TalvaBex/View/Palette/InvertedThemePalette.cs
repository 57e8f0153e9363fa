/*
 * Builds a two-stop palette for the inverted theme: the accent color at value 0 and the theme
 * color at value 1, both read from the view settings once, at construction.
 */
using TalvaBex.Settings;
using System.Collections.Generic;

namespace TalvaBex.View.Palette
{
    public class InvertedThemePalette : IPalette
    {
        public ViewType Type { get; } = ViewType.ThemeInverted;
        public InvertedThemePalette(ViewSettings viewSettings)
        {
            Items = new List<PaletteItem>()
            {
                new PaletteItem(0, viewSettings.Accent),
                new PaletteItem(1, viewSettings.Theme)
            };
        }

        public List<PaletteItem> Items { get; }
    }
}
