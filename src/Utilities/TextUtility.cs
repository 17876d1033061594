using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace CloudConnector.Utilities {
    public static class TextUtility {
        public const int MaxAllowedCharsOfSmsWithGsm7Encoding = 160;
        public const int SmsMaxNumberOfCharsWithUcs2Encoding = 70;



        /// <summary>
        ///     Appends a text on a new line to another text
        /// </summary>
        /// <param name="content">
        /// The content
        /// </param>
        /// <param name="toAppend">
        /// The to Append
        /// </param>
        /// <returns>
        /// Content + System.Environment.NewLine + toAppend or the non-<c>null</c> value
        /// </returns>
        public static string AppendLine(this string content, string toAppend) {
            if (content == null && toAppend == null) {
                return null;
            }
            if (content == null) {
                return toAppend;
            }
            if (toAppend == null) {
                return content;
            }
            return content + Environment.NewLine + toAppend;
        }

        public static bool IsValidTelefoneNumber(string telephoneNumber) {
            if (telephoneNumber == null) {
                return false;
            }
            telephoneNumber = telephoneNumber.Trim();
            if (telephoneNumber.StartsWith("+")) {
                telephoneNumber = telephoneNumber.Remove(0, 1);
            }
            return Regex.IsMatch(telephoneNumber.Trim(), "^[0-9  \\-]+$") && telephoneNumber.Length >= 3;
        }

        public static bool IsValidEmailAddress(string emailAddress) {
            if (emailAddress == null || emailAddress.EndsWith(".")) {
                return false;
            }
            return Regex.IsMatch(emailAddress.ToUpperInvariant(), @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
        }


        /// <summary>
        /// Checks if all the characters in a text for sms are in the character set defined in "New guidelines concerning the values of the Short Message Service (SMS) character set" (<see href="http://msdn.microsoft.com/en-us/library/h4e0kdk5(v=VS.71).aspx">MSDN</see>)
        /// <para>and "Enhancements to the 'Special SMS Message Indication'"</para>
        /// </summary>
        /// <param name="smsTextToCheck">
        /// The input text
        /// </param>
        /// <returns>
        /// <c>true</c> if <paramref name="smsTextToCheck"/> contains only valid characters
        /// </returns>
        public static bool AreAllCharsInStandardSmsCharset(string smsTextToCheck) {
            var validGsm7Standard = new Regex("^[@£$¥èéùìòÇ\nØø\rÅå_ÆæßÉ!\"#%&'()*+,\\-./0123456789:;<=>? ¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà^{}\\[~\\]|€]+$");
            return validGsm7Standard.IsMatch(smsTextToCheck);
        }


        /// <summary>
        /// Gets the biggest possible font size.
        /// </summary>
        /// <param name="text">The text to display.</param>
        /// <param name="maxWidth">The maximum width of the label.</param>
        /// <param name="maxHeight">The maximum height of the label.</param>
        /// <param name="startingFontSize">The maximum font size that shoud be used.</param>
        /// <returns>The biggest possible font size that fits into the given dimension; 1 if no size fits.</returns>
        public static double GetBiggestPossibleFontSize(string text, double maxWidth, double maxHeight, double startingFontSize) {
            var fontSize = 1.0;
            for (var size = startingFontSize; size > 0; size += -0.5) {
                var ft = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), size, Brushes.Black);

                if (ft.Width < maxWidth && ft.Height < maxHeight) {
                    fontSize = size;
                    break;
                }
            }
            return fontSize;
        }



        /// <summary>
        /// Formats the telefone number for db.
        /// </summary>
        /// <param name="telephoneNumber">The telephone number e.g. "079 456 45 45"</param>
        /// <returns>The telephone number without spaces and -, optionally starting with 00 instead of + e.g. 0794564545</returns>
        public static string FormatTelefoneNumberForDb(string telephoneNumber) {
            if (telephoneNumber == null) {
                throw new ArgumentNullException("telephoneNumber");
            }
            return telephoneNumber.Replace("+", "00").Replace(" ", "").Replace("-", "");
        }



        /// <summary>
        /// Formats the telefone number for display.
        /// </summary>
        /// <param name="telephoneNumber">The telephone number e.g. "079 456 45 45"</param>
        /// <returns>A correctly displayed telephone number if it is valid; otherwise preserved param</returns>
        public static string FormatTelefoneNumberForDisplay(string telephoneNumber) {
            var tel = FormatTelefoneNumberForDb(telephoneNumber);
            var telInvert = Invert(tel);
            switch (tel.Length) {
            case 10:
                return Invert(new StringBuilder(telInvert.Substring(0, 2)).Append(" ").Append(telInvert.Substring(2, 2)).Append(" ").Append(telInvert.Substring(4, 3)).
                        Append(" ")
                        .Append(telInvert.Substring(7, 3))
                        .
                        ToString());
            case 14:
                return Invert(new StringBuilder(telInvert.Substring(0, 2)).Append(" ").Append(telInvert.Substring(2, 2)).Append(" ").Append(telInvert.Substring(4, 3)).
                        Append(" ")
                        .Append(telInvert.Substring(7, 3))
                        .
                        Append(" ")
                        .Append(telInvert.Substring(10, 4))
                        .
                        ToString());
            default:
                return telephoneNumber;
            }
        }

        /// <summary>
        /// Inverts the specified to invert.
        /// </summary>
        /// <param name="toInvert">To invert.</param>
        /// <returns>Returns the input word inverted, character by character</returns>
        /// <exception cref="System.ArgumentNullException">toInvert</exception>
        public static string Invert(string toInvert) {
            if (toInvert == null) {
                throw new ArgumentNullException("toInvert");
            }
            var charArray = toInvert.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Tries to parse a text as valid amount.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="amount">The amount if valid;otherwias 0</param>
        /// <returns>
        /// <c>true</c> if <paramref name="text"/> was a valid amount; otherwise <c>false</c>
        /// </returns>
        public static bool TryParseTextAsValidAmount(string text, out double amount) {
            var sb = new StringBuilder();
            var decimalSeparatorCount = 0;
            if (text.StartsWith("-")) {
                sb.Append("-");
            }
            foreach (var c in text) {
                if (Char.IsDigit(c)) {
                    sb.Append(c);
                }
                if (c == '.' || c == ',') {
                    decimalSeparatorCount++;
                    sb.Append('.');
                }
            }
            if (decimalSeparatorCount > 1) {
                amount = 0;
                return false;
            }
            var numberAsText = sb.ToString();
            if (numberAsText.Contains("-") && !numberAsText.StartsWith("-")) {
                amount = 0;
                return false;
            }
            if (numberAsText.StartsWith(".")) {
                numberAsText = "0" + numberAsText;
            }
            return Double.TryParse(numberAsText, NumberStyles.Any, SwissGermanCulture, out amount);
        }

        private static readonly CultureInfo SwissGermanCulture = new CultureInfo("de-CH");


        /// <summary>
        /// Formats the amount in the swiss notation
        /// </summary>
        /// <param name="amountToFormat">The amount to format.</param>
        /// <returns>The formatted amount (Swiss notation)</returns>
        public static string FormatAsCurrency(double amountToFormat) {
            if (Math.Abs(amountToFormat) < 0.01) {
                return "0";
            }
            amountToFormat = Math.Round(amountToFormat, 2, MidpointRounding.AwayFromZero);
            var decimals = amountToFormat % 1;
            var formattedDecimals = string.Empty;
            if (Math.Abs(decimals) >= 0.01) {
                formattedDecimals = Math.Abs(decimals).ToString(".##", SwissGermanCulture);
            }
            if (formattedDecimals.Length == 2) {
                formattedDecimals += "0";
            }
            var floor = 0L;
            if (amountToFormat >= 1) {
                floor = (long)Math.Floor(amountToFormat);
            } else if (amountToFormat <= -1) {
                floor = (long)Math.Ceiling(amountToFormat);
            }

            var formattedMainComponent = floor.ToString("0", SwissGermanCulture);
            if (floor == 0 && amountToFormat < 0) {
                formattedMainComponent = "-" + formattedMainComponent;
            }
            var sb = new StringBuilder();
            var reversedMainComponent = formattedMainComponent.Reverse().ToList();
            for (var counter = 0; counter < formattedMainComponent.Count(); counter++) {
                sb.Append(reversedMainComponent[counter]);
                if (counter != 0 && (counter + 1) % 3 == 0 && counter != formattedMainComponent.Count() - 1 && reversedMainComponent[counter + 1] != '-') {
                    sb.Append("'");
                }
            }
            return new StringBuilder(string.Join("", sb.ToString().Reverse())).Append(formattedDecimals).ToString();
        }

        /// <summary>
        /// Replaces the special letters.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>A string where Höhe is converted to Hohe, etc.</returns> 
	
        public static string ReplaceSpecialLetters(string text) {
            var value = text.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            foreach (var c in value) {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

    }
}
