// Stand-in for the Gamelib engine layer's text conversions, written from the calls in src/.
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Gamelib
{
    public static class Converter
    {
        public static string KeyName(Keys pKey)
        {
            return pKey.ToString();
        }

        /// <summary>
        /// Reads the text Vector2.ToString writes, such as "{X:1 Y:2}".
        /// </summary>
        public static Vector2 V2FromString(string pText)
        {
            float[] v = Components(pText);
            return new Vector2(v[0], v[1]);
        }

        /// <summary>
        /// Reads the text Vector3.ToString writes, such as "{X:1 Y:2 Z:3}".
        /// </summary>
        public static Vector3 V3FromString(string pText)
        {
            float[] v = Components(pText);
            return new Vector3(v[0], v[1], v[2]);
        }

        private static float[] Components(string pText)
        {
            string[] parts = pText.Trim('{', '}', ' ').Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float[] values = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                values[i] = float.Parse(parts[i].Substring(parts[i].IndexOf(':') + 1), CultureInfo.CurrentCulture);
            }
            return values;
        }
    }
}
