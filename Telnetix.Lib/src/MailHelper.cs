/*
 * Validates e-mail address strings against a regular expression and parses a raw header block into
 * a dictionary. Both methods are stateless; the validator logs and swallows any exception, while
 * header parsing lets exceptions propagate.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Telnetix.Lib {
    public static class MailHelper {

        /// <summary>
        /// Determines whether the email address provided is valid.</summary>
        /// <param name="address">The email address to validate.</param>
        /// <param name="allowNameSyntax">Whether "name@domain.com" and "name &lt;name@domain.com&gt;" are valid or just "name@domain.com".</param>
        /// <returns><c>true</c> if valid; otherwise <c>false</c>.</returns>
        public static bool IsValidAddress(string address, bool allowNameSyntax) {
            var valid = false;
            try {
                if (address == null)
                    return false;
                var pattern = "[-a-z0-9\\._&]+@[-a-z0-9\\._]{2,}\\.[a-z]{2,10}";
                string valRegExp;
                if (allowNameSyntax)
                    valRegExp = "(?:^" + pattern + "$)|(?:^.{1,100}<" + pattern + ">$)"; // name<address@domain.com> for example.
                else
                    valRegExp = "^" + pattern + "$";
                valid = Regex.IsMatch(address, valRegExp, RegexOptions.IgnoreCase);
            } catch (System.Exception ex) {
                Exceptions.Log(ex);
                valid = false;
            }
            return valid;
        }

        public static Dictionary<string, string> ExtractHeaders(string allHeaders) {
            var dict = new Dictionary<string, string>();
            var parts = Regex.Split(allHeaders, "\\r?\\n");
            var i = 1;
            foreach (var p in parts) {
                var s = Regex.Split(p, ": ");
                if (s.Length >= 2) {
                    // Rejoins the remaining pieces so a value containing ": " stays whole.
                    var value = string.Join(": ", s, 1, s.Length - 1);
                    if (dict.ContainsKey(s[0]))
                        dict.Add(s[0] + "_" + i.ToString(), value);
                    else
                        dict.Add(s[0], value);
                }
                i++;
            }
            return dict;
        }

    }
}
