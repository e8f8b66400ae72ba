/*
 * Picks a line colour for an overlay index from a ten-colour ramp that depends on the theme. The
 * shared static list is rebuilt on every call, so each call reflects the theme passed in. The
 * default theme runs from orange to red; the dark theme runs from yellow to green.
 */
using System.Collections.Generic;
using System.Windows.Media;
using BranelorSDK.Core.Instruments.Accessories.VisualAppearance;

namespace AlvaLio.SweepsDisplay
{
    internal static class ColorList
    {
        private static List<Color> colors;

        internal static Color GetColor(int index, Theme theme)
        {
            switch (theme)
            {
                case Theme.Dark:
                    CreateDarkThemeColors();
                    break;
                default:
                    CreateDefaultThemeColors();
                    break;
            }

            // Valid indexes are 0 to 9; any other index makes the list indexer throw
            // ArgumentOutOfRangeException.
            return colors[index];
        }

        private static void CreateDefaultThemeColors()
        {
            colors = new List<Color>();
            for (var i = 0; i < 10; ++i)
            {
                var num = 180.0 - 20.0 * i;
                // The green channel falls by 20 per step, from 180 at i = 0 to 0 at i = 9, which
                // gives pure red.
                colors.Add(Color.FromRgb(byte.MaxValue, (byte)num, 0));
            }
        }

        private static void CreateDarkThemeColors()
        {
            colors = new List<Color>();
            for (var i = 0; i < 10; ++i)
                colors.Add(Color.FromRgb((byte)(byte.MaxValue - 28.333333333333332 * i), byte.MaxValue, 0));
        }
    }
}
