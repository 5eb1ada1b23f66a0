namespace NorriZo.Framework.Basis
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Collections.Generic;
    using System.Linq;

    public static class ReadConfigurations
    {
        /// <summary>
        /// Ermittelt die Menge an Strings aus dem User- oder AppSettings von StringCollections
        /// </summary>
        public static IList<string> ermitteleListOfStrings(StringCollection sc)
        {
            // A null or empty collection gives null, not an empty list, so callers must check for
            // null.
            IList<string> lString = null;
            if (sc != null && sc.Count > 0)
            {
                lString = new List<string>();
                for (int u = 0; u < sc.Count; u++)
                {
                    lString.Add(sc[u]);
                }
            }
            return lString;
        }

        /// <summary>
        /// Ermittelt ein StringDictionary aus einer StringCollection
        /// </summary>
        /// <exception cref="System.FormatException">Fehl gebildete Werte</exception>
        public static StringDictionary ermitteleStringDictionary(StringCollection sc)
        {
            // Validation first ensures Add below never sees a missing value or a key that
            // StringDictionary would reject as a duplicate.
            if (!ueberpruefeStringDictionaryDeklaration(sc))
            {
                throw new FormatException("Fehl gebildete Werte");
            }

            StringDictionary newSr = new StringDictionary();

            string[] array = convert2StringArray(sc);
            foreach (string s in array)
            {
                // Entries have the form "key;value", so "a;1" gives key "a" with value "1".
                string[] r = s.Split(';');
                newSr.Add(r[0], r[1]);
            }
            return newSr;
        }

        /// <summary>
        /// Überprüft die Einstellungen für StringDictionaries. Zu jedem Eintrag ist ein Key zusätzlich dazugehängt als Dopplung.
        /// </summary>
        /// <param name="c">StringCollection zum Überprüfen</param>
        /// <returns>true, wenn gewisse Regeln eingehalten werden</returns>
        private static bool ueberpruefeStringDictionaryDeklaration(StringCollection c)
        {
            string[] array = convert2StringArray(c);

            // Exactly one ';' is required. Both "a;b;c" and "a" fail the check.
            if (array.Where(x => x.Split(';').Count() != 2).Count() > 0) return false;
            
            var liste = convert2StringArray(c).Select(x => x.Split(';')[0]);
            
            // Keys differing only in case count as duplicates. An empty collection passes, giving
            // an empty dictionary.
            foreach (var s in liste)
            {
                // StringDictionary keys are case-insensitive.
                if (liste.Count(y => string.Equals(y, s, StringComparison.OrdinalIgnoreCase)) > 1)
                {
                    return false;
                }
            }
            return true;
            
        }

        /// <summary>
        /// Konvertiert StringCollection nach string[]
        /// </summary>
        private static string[] convert2StringArray(StringCollection c)
        {
            // A null collection throws here. ermitteleStringDictionary therefore does not accept
            // null, unlike ermitteleListOfStrings.
            string[] s = new string[c.Count];
            for (int i = 0; i < c.Count; i++)
            {
                s[i] = c[i];
            }
            return s;
        }
    }
}
