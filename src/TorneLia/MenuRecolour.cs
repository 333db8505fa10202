/*
 * Makes the recoloured textures that MenuVisuals.Tex asks for by a name "base~RRGGBB": a copy of
 * the base texture with every pixel multiplied by the colour. MenuVisuals caches the result.
 */
namespace TorneLia
{
    using System.Linq;
    using UnityEngine;

    internal static class MenuRecolour
    {
        /// <summary>
        /// Returns the texture named "base~RRGGBB", or null when the base is missing, which
        /// MenuVisuals.Tex warns about.
        /// </summary>
        public static Texture2D Make(string name)
        {
            string[] parts = name.Split('~');
            Texture2D src = MenuVisuals.Tex(parts[0]);
            if (src == null) return null;
            Color tint = MenuItems.Tint(parts[1]);
            var t = new Texture2D(src.width, src.height) { name = name };
            t.SetPixels(src.GetPixels().Select(p => p * tint).ToArray());
            t.Apply();
            return t;
        }
    }
}
