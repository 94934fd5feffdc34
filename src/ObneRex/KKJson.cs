/*
 * Parses JSON text into plain .NET objects by recursive descent over one shared index: objects
 * become Dictionary<string, object>, arrays List<object>, strings string, numbers double,
 * true/false bool and null null. Oku starts at index 0, Deger chooses a branch from the first
 * non-whitespace character and recurses for nested values, and Metin reads quoted strings with
 * their escapes. The other helpers cast nodes of the parsed tree or read keys from a dictionary,
 * falling back to a default when the key is missing or holds another type.
 */
namespace ObneRex
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    public static class KKJson
    {
        /// <summary>
        /// Only the first value is read; anything after it in the text is ignored.
        /// </summary>
        public static object Oku(string s) { int i = 0; return Deger(s, ref i); }
        static void Bosluk(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
        static object Deger(string s, ref int i)
        {
            Bosluk(s, ref i); char c = s[i];
            if (c == '{')
            {
                var d = new Dictionary<string, object>(); i++;
                Bosluk(s, ref i);
                // An empty object returns at once, so the key loop below always expects at least
                // one key.
                if (s[i] == '}') { i++; return d; }
                while (true)
                {
                    Bosluk(s, ref i); string k = Metin(s, ref i);
                    Bosluk(s, ref i); i++; // :
                    // Plain indexer assignment, so a repeated key keeps the last value, e.g.
                    // {"a":1,"a":2} yields a = 2.
                    d[k] = Deger(s, ref i);
                    Bosluk(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    break;
                }
                // Steps past the closing brace so the caller continues right after this object.
                i++; return d;
            }
            if (c == '[')
            {
                var l = new List<object>(); i++;
                Bosluk(s, ref i);
                if (s[i] == ']') { i++; return l; }
                // Each element is parsed recursively, so nested arrays and objects come back as
                // nested List and Dictionary values.
                while (true) { l.Add(Deger(s, ref i)); Bosluk(s, ref i); if (s[i] == ',') { i++; continue; } break; }
                i++; return l;
            }
            if (c == '"') return Metin(s, ref i);
            if (s.Substring(i).StartsWith("true")) { i += 4; return true; }
            if (s.Substring(i, Math.Min(5, s.Length - i)).StartsWith("false")) { i += 5; return false; }
            if (s.Substring(i, Math.Min(4, s.Length - i)) == "null") { i += 4; return null; }
            // Numbers are read as a run of characters from the set below, e.g. "-1.5e3," stops at
            // the comma and parses to -1500; the invariant culture keeps '.' as the decimal point
            // on every locale.
            int a = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            return double.Parse(s.Substring(a, i - a), CultureInfo.InvariantCulture);
        }
        static string Metin(string s, ref int i)
        {
            var b = new System.Text.StringBuilder(); i++;
            while (s[i] != '"')
            {
                if (s[i] == '\\')
                {
                    i++; char e = s[i];
                    if (e == 'u') { b.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber)); i += 5; }
                    else { b.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e == 'f' ? '\f' : e == 'b' ? '\b' : e); i++; }
                }
                else { b.Append(s[i]); i++; }
            }
            // Skips the closing quote.
            i++;
            return b.ToString();
        }
        /// <summary>
        /// Parsed numbers are always boxed doubles, so this unboxes as double first and then
        /// narrows to float.
        /// </summary>
        public static float F(object o) { return (float)(double)o; }
        public static List<object> L(object o) { return (List<object>)o; }
        public static Dictionary<string, object> D(object o) { return (Dictionary<string, object>)o; }
        // Sözlükten güvenli okuma: sözlük yoksa ya da değer başka türdeyse varsayılan döner.
        public static bool Bool(Dictionary<string, object> d, string k) { return d != null && d.TryGetValue(k, out var v) && v is bool b && b; }
        public static string Str(Dictionary<string, object> d, string k, string varsayilan) { return d != null && d.TryGetValue(k, out var v) && v is string s ? s : varsayilan; }
        /// <summary>
        /// Only a double counts, so a value stored as the string "3" returns varsayilan.
        /// </summary>
        public static double Sayi(Dictionary<string, object> d, string k, double varsayilan) { return d != null && d.TryGetValue(k, out var v) && v is double x ? x : varsayilan; }
        /// <summary>
        /// Returns null both for a missing key and for a value that is not an object.
        /// </summary>
        public static Dictionary<string, object> Nesne(Dictionary<string, object> d, string k) { return d != null && d.TryGetValue(k, out var v) ? v as Dictionary<string, object> : null; }
    }
}
