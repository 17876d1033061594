using System;
using System.Text;

namespace CloudConnector.Utilities
{
    /// <summary>
    /// Utility class to Obfuscate/De-obfuscate string literals. 
    /// Be careful, this is not an encryption, this is just to quickly and simply disguise some string literals so that 
    /// clear text does not appear anywhere in the application.
    /// </summary>
    public static class SecureLiteralsUtility
    {
        /// <summary>
        /// A null plainText throws from GetBytes; an empty one gives an empty string.
        /// </summary>
        public static string Obfuscate(string plainText)
        {
            // DO NOT CHANGE !  
            // If the previous string was already obfuscated using the former key, 
            // then it wont be possible to de-obfuscate it.
            byte[] byteKey = { 0x6A, 0xC9, 0x3D, 0xAB, 0x0D, 0xD9, 0x08, 0x92 };

            byte[] bytes = Encoding.Default.GetBytes(plainText);
            byte[] outBuffer = new byte[bytes.Length];
            int currentIndex = 0;

            for (int i = 0; i < bytes.Length; i++)
            {
                if (currentIndex >= byteKey.Length)
                {
                    currentIndex = 0;
                }
                outBuffer[i] = (byte)(bytes[i] ^ byteKey[currentIndex++]);
            }

            // Base64 keeps the XOR output, which may hold any byte, safe to store as text.
            return Convert.ToBase64String(outBuffer);
        }

        public static string DeObfuscate(string cypherText)
        {
            // DO NOT CHANGE !  
            // If the previous string was already obfuscated using the former key, 
            // then it wont be possible to de-obfuscate it.
            if (string.IsNullOrEmpty(cypherText))
            {
                return string.Empty;
            }

            byte[] byteKey = { 0x6A, 0xC9, 0x3D, 0xAB, 0x0D, 0xD9, 0x08, 0x92 };

            byte[] bytes = Convert.FromBase64String(cypherText);
            byte[] outBuffer = new byte[bytes.Length];
            int currentIndex = 0;

            for (int i = 0; i < bytes.Length; i++)
            {
                if (currentIndex >= byteKey.Length)
                {
                    currentIndex = 0;
                }
                outBuffer[i] = (byte)(bytes[i] ^ byteKey[currentIndex++]);
            }

            return Encoding.Default.GetString(outBuffer);
        }
    }
}
