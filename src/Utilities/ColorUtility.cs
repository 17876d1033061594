using System.Collections.Generic;
using System.ServiceModel;
using System.Windows.Media;
using System;

namespace CloudConnector.Utilities
{
    /// <summary>
    /// Integers use the 0xAARRGGBB layout, with blue in the lowest byte.
    /// </summary>
    public static class ColorUtility
    {
        /// <summary>
        /// Convert an Int32 to Media.Color
        /// </summary>
        /// <param name="colorAsInt">Int32 to convert</param>
        /// <param name="considerAlphaComponent">True will check the 32 bits representation of the int to get alpha component of the Color if possible. False will always return a 255 alpha component</param>
        public static Color FromInt(int colorAsInt, bool considerAlphaComponent)
        {
            if (considerAlphaComponent)
            {
                // Example: 0x80FF0000 gives alpha 0x80, red 0xFF, green 0, blue 0.
                return Color.FromArgb(
                   (byte)(colorAsInt >> 24 & 0xFF),  //Alpha
                   (byte)(colorAsInt >> 16 & 0xFF),  //Red
                   (byte)(colorAsInt >> 8 & 0xFF),   //Green
                   (byte)(colorAsInt >> 0 & 0xFF));  //Blue
            }
            else
            {
                return Color.FromArgb(
                    0XFF,
                   (byte)(colorAsInt >> 16 & 0xFF),  //Red
                   (byte)(colorAsInt >> 8 & 0xFF),   //Green
                   (byte)(colorAsInt >> 0 & 0xFF));  //Blue            
            }
        }

        /// <summary>
        /// Convert an Int32 to Media.Color
        /// </summary>
        /// <param name="colorAsInt">Int32 to convert</param>
        /// <param name="alphaComponent">Alpha value of the result color</param>        
        public static Color FromInt(int colorAsInt, byte alphaComponent)
        {
            // The alpha byte of colorAsInt is ignored; the given alpha replaces it.
            return Color.FromArgb(
                   alphaComponent,
                   (byte)(colorAsInt >> 16 & 0xFF),  //Red
                   (byte)(colorAsInt >> 8 & 0xFF),   //Green
                   (byte)(colorAsInt >> 0 & 0xFF));  //Blue            
        }

        /// <summary>
        /// Convert a string such as Red include named color (FromName)
        /// </summary>
        public static Color FromString(string colorString)
        {
            // Strings starting with "#" go through ColorConverter; all others go through FromHtml.
            if (colorString.StartsWith("#"))
            {
                System.Drawing.Color drawColor = (System.Drawing.Color)(new System.Drawing.ColorConverter()).ConvertFromString(colorString);
                // Only the RGB channels and alpha are copied, so a named or known colour loses its
                // name and becomes a plain ARGB value.
                return Color.FromArgb(drawColor.A, drawColor.R, drawColor.G, drawColor.B);
            }
            else
            {
                // FromHtml also takes named colours such as "Red"; a null string throws at
                // StartsWith before either branch is reached.
                System.Drawing.Color drawColor = System.Drawing.ColorTranslator.FromHtml(colorString);
                return Color.FromArgb(drawColor.A, drawColor.R, drawColor.G, drawColor.B);
            }
        }

        /// <summary>
        /// Convert a Char RBG to Int32
        /// </summary>
        /// <param name="considerAlphaComponent">True to include alpha component in the 32 bit-result, else 255</param>
        public static Int32 ToInt(Color color, bool considerAlphaComponent)
        {

            // With alpha ignored, 0xFF000000 fills the top byte, so white gives -1 (0xFFFFFFFF)
            // and the result is negative whenever alpha is 0x80 or more.
            return (0x000000FF & color.B) <<
                                         (0 * 8) |
                                   (0x000000FF & color.G) <<
                                         (1 * 8) |
                                   (0x000000FF & color.R) <<
                                         (2 * 8) |
                                   (considerAlphaComponent
                                         ? (0x000000FF & color.A) << (3 * 8)
                                         : unchecked((int)0xFF000000));

        }

        /// <summary>
        /// Convert a string to Int32
        /// </summary>        
        /// <param name="considerAlphaComponent">True to include alpha component in the 32 bit-result, else 255</param>
        public static Int32 FromStringToInt(string colorString, bool considerAlphaComponent)
        {
            Color clrColor = ColorUtility.FromString(colorString);
            return ColorUtility.ToInt(clrColor, considerAlphaComponent);
        }

        /// <summary>
        /// Convert an Int32 representation of a Color to a string (eg: "#FFRRGGBB")
        /// </summary> 
        /// <param name="considerAlphaComponent">True to use the alpha component of the color, false to use 0xFF as alpha (opaque)</param>
        public static string FromIntToString(Int32 colorAsInt, bool considerAlphaComponent = true)
        {
            // With alpha ignored, an int whose top byte is zero still yields an opaque colour
            // string.
            Color clrColor = FromInt(colorAsInt, considerAlphaComponent);
            return new System.Drawing.ColorConverter().ConvertToString(clrColor);
        }

        /// <summary>
        /// Checks if the specified color is white or transparent
        /// </summary>
        public static bool IsWhiteOrTransparent(Color color)
        {
            // A colour with zero alpha counts whatever its RGB bytes; white must be opaque
            // #FFFFFFFF to match Colors.White.
            return color == Colors.White ||
                   color.A == 0;
        }

        /// <summary>
        /// Checks if the specified color is transparent
        /// </summary>
        public static bool IsTransparent(Color color)
        {
            return color.A == 0;
        }

        /// <summary>
        /// Get a color with a maximum alpha (0xFF)
        /// </summary>
        public static Color GetColorWithFullyOpacity(Color color)
        {
            // Round trip through an int: the RGB bytes are kept and alpha is forced to 0xFF, e.g.
            // #80102030 becomes #FF102030.
            return FromInt(ToInt(color, true), considerAlphaComponent: false);
        }

        /// <summary>
        /// Check if color1 = color2 in term of ARGB values. GetHashCode and Equals does not return the same results!
        /// </summary>        
        public static bool AreArgbEqual(Color color1, Color color2)
        {
            // Compares only the four bytes, unlike Color equality, which the summary warns can
            // disagree with the hash code.
            return (color1.A == color2.A &&
                    color1.R == color2.R &&
                    color1.G == color2.G &&
                    color1.B == color2.B);
        }

        /// <summary>
        /// Get the list of default predefined colors for QuataRenY project
        /// </summary>
        public static List<Color> GetQuataRenYColorPalette()
        {
            // A new list is built on each call, so callers may change it without affecting others.
            return new List<Color>
            {
                FromString("#ef8f97"),
                FromString("#e2af7d"),
                FromString("#e2e27f"),
                FromString("#baf28b"),
                FromString("#8fef94"),
                FromString("#7fe2cf"),
                FromString("#8bd0f2"),
                FromString("#8888f2"),
                FromString("#ce8dff"),
                FromString("#e98dff"),
                FromString("#ebebeb"),
                FromString("#FFFFFF"), // white dont delete it
            };
        }

        public static Int32 GetWhiteColor()
        {
            // Opaque white with alpha kept is 0xFFFFFFFF, which as an Int32 is -1.
            return ColorUtility.ToInt(Colors.White, considerAlphaComponent: true);
        }
    }
}
