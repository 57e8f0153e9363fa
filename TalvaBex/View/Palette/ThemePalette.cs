/*
 * Two-stop colour scale taken from the view settings at construction: theme colour at position 0,
 * accent colour at 1.
 */
using TalvaBex.Settings;

namespace TalvaBex.View.Palette
{
    public class ThemePalette : IPalette
    {
        public ViewType Type { get; } = ViewType.Theme;
        public List<PaletteItem> Items { get; }
        public ThemePalette(ViewSettings viewSettings)
        {
            Items = new List<PaletteItem>() {
                new PaletteItem(0, viewSettings.Theme),
                new PaletteItem(1, viewSettings.Accent)
            };
        }

    }
}
