/*
 * Picks the palette that matches the view settings' type, passing along either the settings or
 * their stored stops.
 */
using TalvaBex.Settings;

namespace TalvaBex.View.Palette
{
    public class PaletteFactory
    {
        public static IPalette Get(ViewSettings viewSettings)
        {
            switch(viewSettings.Type)
            {
                case ViewType.Theme:
                    return new ThemePalette(viewSettings);
                case ViewType.ThemeInverted:
                    return new InvertedThemePalette(viewSettings);
                case ViewType.Custom:
                    return new CustomPalette(viewSettings.Items);
                // Standard also serves as the fallback for any type value not listed above.
                case ViewType.Standard:
                default:
                    return new StandardPalette();
            }
        }
    }

}
