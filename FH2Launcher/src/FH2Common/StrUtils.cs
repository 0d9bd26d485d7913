/*
 * Gathers string helpers for the launcher: case-insensitive comparisons, emptiness and digit
 * checks, and command-line quoting. Numbers are parsed and printed with one fixed culture, so
 * results don't depend on the user's locale. A TripleDES encrypt/decrypt pair works on Base64
 * text, and the user-password helpers call it with a key made from the product name plus the user
 * name. An MD5 hex digest helper completes the set.
 */
using System;
using System.Text;
using System.Globalization;
using System.Windows.Forms;
using System.Security.Cryptography;


namespace FH2Common
{
    static class StrUtils
    {
        /// <summary>
        /// Used by ToInt, ToDecimal and ToStr so that "1.5" parses and prints the same way on every
        /// machine.
        /// </summary>
        public static readonly CultureInfo InvariantCulture = GetInvariantCulture();

        /// <summary>
        /// True if str1 equals any argument, ignoring case; with no arguments it returns false.
        /// Eq("Yes", "no", "yes") is true.
        /// </summary>
        public static bool Eq(this string str1, params string[] str2)
        {
            foreach (string s in str2)
            {
                if (string.Compare(str1, s, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Treats null, "" and whitespace-only text such as " \t" as empty.
        /// </summary>
        public static bool IsEmpty(this string str)
        {
            if (str == null)
                return true;
            foreach (char c in str)
            {
                if (!char.IsWhiteSpace(c))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts only ASCII 0-9, so "-5" and "1.0" fail; an empty string passes because the loop
        /// never runs.
        /// </summary>
        public static bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Ignores case; a null culture means the current culture is used.
        /// </summary>
        public static bool StartsWith(string str1, string str2)
        {
            return str1.StartsWith(str2, true, null);
        }

        // Escapes a command line argument according to MSVCRT that is used for compiling most C programs
        public static string EscapeCommandLineArg(this string arg)
        {
            // An empty argument becomes a pair of quotes so it still takes up an argument
            // position.
            if (string.IsNullOrEmpty(arg))
                return "\"\"";
            bool escape = false;
            foreach (char c in arg)
            {
                if (char.IsWhiteSpace(c) || (c == '"'))
                {
                    escape = true;
                    break;
                }
            }
            // Without whitespace or quotes the argument needs no quoting and is returned
            // unchanged.
            if (!escape)
                return arg;
            StringBuilder sb = new StringBuilder(arg.Length + 2);
            sb.Append('"');
            // Backslashes are counted and held back, because how many to write depends on the
            // character that follows them.
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '"')
                {
                    // A quote after n backslashes becomes 2n+1 backslashes and the quote; e.g.
                    // a\"b is written as "a\\\"b".
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append(c);
                    backslashes = 0;
                    continue;
                }
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes before any other character are written as they are.
                if (backslashes > 0)
                {
                    sb.Append('\\', backslashes);
                    backslashes = 0;
                }
                sb.Append(c);
            }
            if (backslashes > 0)
            {
                // Trailing backslashes are doubled so the closing quote is not escaped: C:\my dir\
                // becomes "C:\my dir\\".
                sb.Append('\\', backslashes * 2);
            }
            sb.Append('"');
            return sb.ToString();
        }

        static CultureInfo GetInvariantCulture()
        {
            // CultureInfo.InvariantCulture is read-only, so a writable clone is made before its
            // number format is set.
            CultureInfo info = CultureInfo.InvariantCulture.Clone() as CultureInfo;
            info.NumberFormat.NegativeSign = "-";
            info.NumberFormat.NumberDecimalSeparator = ".";
            return info;
        }

        public static int ToInt(string str)
        {
            // Throws on text that isn't a valid number or is out of range for the type.
            return int.Parse(str, StrUtils.InvariantCulture);
        }

        public static decimal ToDecimal(string str)
        {
            return decimal.Parse(str, StrUtils.InvariantCulture);
        }

        public static string ToStr(this int v)
        {
            return v.ToString(StrUtils.InvariantCulture);
        }

        public static string ToStr(this decimal v)
        {
            return v.ToString(StrUtils.InvariantCulture);
        }

        public static string GetNumberWithNoun(this int number, string singularNoun, string pluralNoun)
        {
            // Only exactly 1 takes the singular: (1, "map", "maps") gives "1 map" and 0 gives "0
            // maps".
            return string.Format("{0} {1}", number,
                                 number == 1 ? singularNoun : pluralNoun);
        }

        public static string UppercaseFirst(this string s)
        {
            // Check for empty string.
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // Return char and concat substring.
            char[] a = s.ToCharArray();
            // Only the first character changes: "hello world" becomes "Hello world".
            a[0] = char.ToUpper(a[0]);
            return new string(a);
        }

        public static string FormatError(string whileAction, string errorText)
        {
            // E.g. ("saving", "Disk full") gives "An error occurred while saving:" followed by a
            // blank line and "Disk full".
            return string.Format("An error occurred while {0}:\n\n{1}",
                                 whileAction, errorText);
        }

        public static Encoding GetDefaultFileEncoding()
        {
            return Encoding.GetEncoding(1252);
        }

        #region Decryption

        public static string Decrypt(string encryptionKey, string cipherString, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray;

            // Text that isn't valid Base64 returns null before any key work is done.
            try { toEncryptArray = Convert.FromBase64String(cipherString); }
            catch { return null; }

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                // MD5 turns a key of any length into 16 bytes, which TripleDES accepts as a key.
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey));
                hashmd5.Clear();
            }
            else
                keyArray = Encoding.UTF8.GetBytes(encryptionKey);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            // A wrong key usually fails the PKCS7 padding check and throws CryptographicException.
            byte[] resultArray = tdes.CreateDecryptor().TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return Encoding.UTF8.GetString(resultArray);
        }

        /// <summary>
        /// The inverse of Decrypt: the same key and useHashing value give back the original text
        /// from this Base64 output.
        /// </summary>
        public static string Encrypt(string encryptionKey, string toEncrypt, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey));
                hashmd5.Clear();
            }
            else
                keyArray = Encoding.UTF8.GetBytes(encryptionKey);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            byte[] resultArray = tdes.CreateEncryptor().TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        #endregion

        public static string EncryptUserPassword(string username, string password)
        {
            // The key includes the user name, so a stored password decrypts only for the same user
            // name.
            return Encrypt(Application.ProductName + username, password, true);
        }

        public static string DecryptUserPassword(string username, string encrypted_password)
        {
            try
            {
                return Decrypt(Application.ProductName + username,
                               encrypted_password, true);
            }
            catch (CryptographicException)
            {
                // Key and padding errors become null, the same result Decrypt gives for bad
                // Base64.
                return null;
            }
        }

        public static string CalculateMD5Hash(string input)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // ASCII encoding turns characters outside ASCII into '?', so they all hash alike.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Two lowercase hex digits per byte, giving 32 characters.
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
