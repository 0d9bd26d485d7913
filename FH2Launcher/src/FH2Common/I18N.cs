/*
 * Maps between the game's registry language setting and .NET cultures. A set of supported cultures
 * is built once from a fixed list of culture names, and lookups by English or native name search
 * that set and fall back to English. GetGameLanguage reads the registry value and resolves it
 * through the set. SetGameLanguage writes back the lowercase English name plus a locale code from
 * GetBF2Locale, and does so only with admin rights.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;

namespace FH2Common
{
    public class I18N
    {
        /// <summary>
        /// Two-letter ISO language name to the locale code written to the registry; languages not
        /// listed get a derived code in GetBF2Locale.
        /// </summary>
        public static readonly Dictionary<string, string> BF2Locales = new Dictionary<string, string>
        {
            { "de", "de" },
            { "en", "en_US" },
            { "es", "es" },
            { "fr", "fr_FR" },
            { "it", "it_IT" },
            { "ja", "ja" },
            { "ko", "ko" },
            { "nl", "nl" },
            { "pl", "pl" },
            { "sv", "sv" },
            { "th", "th" },
            { "zh", "zh_TW" },
        };

        /// <summary>
        /// "pt" joins the list only if BetaTest.IsBeta is true when the supported set is first
        /// built.
        /// </summary>
        private static List<string> GetDefaultLanguages()
        {
            List<string> results = new List<string>()
            {
                "be", "de", "en", "fr", "es", "it", "ja", "ko", "nl", "pl", "ru", "sv", "th", "uk", "vi", "zh-Hans"
            };
            if (BetaTest.IsBeta)
                results.Add("pt");
            return results;
        }

        /// <summary>
        /// Built once when the class is first used, so later changes to the beta flag do not alter
        /// it.
        /// </summary>
        private static HashSet<CultureInfo> supportedLanguages { get; } = _getSupportedLanguages();

        public static List<string> supportedLangNames
        {
          // Native names such as "Deutsch" for de, which GetLangByNativeName maps back to a
          // culture.
          get { return supportedLanguages.Select(ci => ci.NativeName).ToList(); }
        }

        private static HashSet<CultureInfo> _getSupportedLanguages()
        {
            HashSet<CultureInfo> supportedLanguagesHashSet = new HashSet<CultureInfo>();
            foreach (string cultureName in GetDefaultLanguages())
            {
                try
                {
                    // A name the system cannot resolve is logged and left out instead of failing
                    // the whole set.
                    supportedLanguagesHashSet.Add(new System.Globalization.CultureInfo(cultureName));
                }
                catch (CultureNotFoundException cne)
                {
                    Debug.Print(cne.ToString());
                }
            }
            return supportedLanguagesHashSet;
        }

        public static CultureInfo GetLanguageByEnglishName(string value)
        {
            if (supportedLanguages == null)
            {
                return new CultureInfo("en");
            }

            // The match ignores case, so the registry value "english" finds the "English" culture;
            // with no match the result is English.
            CultureInfo result = supportedLanguages.FirstOrDefault(ci => ci.EnglishName.ToLower() == value.ToLower());
            return result ?? new CultureInfo("en");
        }

        public static CultureInfo GetLangByNativeName(string value)
        {
            CultureInfo result = supportedLanguages.FirstOrDefault(ci => ci.NativeName.ToLower() == value.ToLower());
            return result ?? new CultureInfo("en");
        }

        private const string REGISTRY_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Electronic Arts\EA Games\Battlefield 2";


        public static CultureInfo GetGameLanguage()
        {
            // Reference: https://msdn.microsoft.com/en-us/library/system.globalization.cultureinfo(v=vs.110).aspx
            string gameLanguage;
            try
            {
                // GetValue returns the default "english" when the key exists without a Language
                // value, and null when the key itself is missing.
                gameLanguage = (string)Registry.GetValue(REGISTRY_PATH, "Language", "english");
            }
            catch (Exception)
            {
                //Failure to fetch language should use the default english anyway
                gameLanguage = "english";
            }
            if (gameLanguage == null)
            {
                throw new IOException("'" + REGISTRY_PATH + "' not found in the registry.\n\n " +
                    "Your Battlefield 2 installation is corrupted, please reinstall the game!");
            }
            return I18N.GetLanguageByEnglishName(gameLanguage);
        }

        public static string GetBF2Locale(CultureInfo ci)
        {
            string locale;
            // On a miss locale stays null; e.g. "ru" is not listed, so CreateSpecificCulture gives
            // "ru-RU" and the result is "ru_RU".
            BF2Locales.TryGetValue(ci.TwoLetterISOLanguageName, out locale);
            if (locale == null)
            {
                return CultureInfo.CreateSpecificCulture(ci.TwoLetterISOLanguageName).Name.Replace("-", "_");
            }
            return locale;
        }

        public static bool SetGameLanguage(CultureInfo ci)
        {
            // CultureInfo has no == overload, so this shortcut holds only when ci is the same
            // object GetGameLanguage returns, such as a member of the supported set.
            if (GetGameLanguage() == ci)
                return true;
            if (!FH2Launcher.Program.HasGotAdminRights())
                return false;

            // Stored in lowercase, which GetLanguageByEnglishName matches without regard to case
            // when it reads the value back.
            Registry.SetValue(REGISTRY_PATH, "Language", ci.EnglishName.ToLower());
            Registry.SetValue(REGISTRY_PATH, "Locale", GetBF2Locale(ci));
            return true;
        }
    }
}
