/*
 * Reaches the non-public static GlowForm.GetColorBlend through reflection and checks its two
 * shapes. A blend starting from a transparent colour gives a ten-stop fade from 0 to 1, while two
 * opaque colours give only their two end stops.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using Xunit;

namespace Tests.Theming
{
    public class GlowFormTests
    {
        static ColorBlend Blend(Color c0, Color c1)
        {
            var glowForm = typeof(VaWPFTheming.WindowGlow.WinGlowAPI).Assembly.GetType("VaWPFTheming.WindowGlow.GlowForm");
            var getColorBlend = glowForm.GetMethod("GetColorBlend", BindingFlags.NonPublic | BindingFlags.Static);
            // Invoke binds the object array by position, so its five values must match the order
            // and types of the method's parameters.
            return (ColorBlend)getColorBlend.Invoke(null, new object[] { c0, c1, 0.1f, true, 1.0f });
        }

        [Fact]
        public void GlowBlendFadesToTransparentAndTwoOpaqueColoursBlendEndToEnd()
        {
            var glow = Blend(Color.Transparent, Color.Red);
            Assert.Equal(10, glow.Colors.Length);
            Assert.Equal(0f, glow.Positions[0]);
            Assert.Equal(1f, glow.Positions[9]);
            // The last stop reaches the full alpha of the opaque end colour.
            Assert.Equal(255, glow.Colors[9].A);

            var opaque = Blend(Color.Blue, Color.Red);
            Assert.Equal(new[] { Color.Blue, Color.Red }, opaque.Colors);
            Assert.Equal(new[] { 0f, 1f }, opaque.Positions);
        }
    }
}
