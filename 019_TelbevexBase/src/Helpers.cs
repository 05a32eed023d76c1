/*
 * Static utilities: loose conversion of objects to numbers and dates, parsing and formatting of
 * lists and byte sizes, file-name and SQL-literal text cleanup, and chunking of byte arrays and
 * lists. They keep no shared state except the compiled regex behind IsNumeric. Several of them
 * return a default (0, null, an empty string or "Default") for null or empty input rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telbevex.Base
{
    public static class Helpers
    {
        /// <summary>
        /// Matches any run of characters other than digits, '.' and '-'. IsNumeric therefore
        /// accepts text such as "1-2..3" and an empty string, since it checks the allowed
        /// characters and not the form of a number.
        /// </summary>
        static readonly Regex _regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
        public static bool IsNumeric(string text)
        {
            return !_regex.IsMatch(text);
        }

        /// <summary>
        /// A DateTime is returned unchanged. A long, or a string of more than seven characters, is
        /// read as ticks, and a shorter string is read as a count of days after 1/1/2001. Null, 0,
        /// "" and "0" give null.
        /// </summary>
        public static DateTime? DateFromObject(object o)
        {
            if (o != null && o is System.DateTime) return (DateTime?)o;
            if (o == null) return null;
            try
            {
                double dbl;
                if (o is double)
                {
                    dbl = (double)o;
                }else if( o is long ){
                    long lo = (long)o;
                    if (lo == 0) return null;
                    // Ticks strictly inside DateTime's range build a DateTime of unspecified kind,
                    // which ToLocalTime treats as UTC and converts to local time.
                    if (lo > DateTime.MinValue.Ticks && lo < DateTime.MaxValue.Ticks) return new DateTime((long)o).ToLocalTime();
                    dbl = lo;
                } else
                {
                    if (o is string && (string)o != "" && (string)o != "0")
                    {
                        string s = (string)o;
                        // More than seven characters selects the tick reading; such a string that
                        // is not a whole number, or is out of range, gives null rather than being
                        // read as days.
                        if( s.Length > 7)
                        {
                            long lo = 0;
                            if (long.TryParse(s, out lo))
                            {
                                if (lo > DateTime.MinValue.Ticks && lo < DateTime.MaxValue.Ticks) return new DateTime(lo).ToLocalTime();
                                return null;
                            }
                            return null;
                            
                        }
                        // Short strings go through DoubleFromObject, so a non-numeric one counts
                        // as 0 days; example: "30" gives 31 January 2001.
                        dbl = DoubleFromObject(o);
                        return DateTime.Parse("1/1/2001").AddDays(dbl);
                    }
                    else
                    {
                        return null;
                    }
                }
            } catch (Exception e)
            {
                // Any failure during conversion is rethrown as a plain Exception carrying the
                // value, its runtime type and the original exception text.
                throw new Exception($"Error processing date value {o.ToString()} of type {o.GetType().FullName}. {e.ToString()}");
            }
            return null;
        }
        /// <summary>
        /// Boxed double, int, long, float and decimal values convert directly, and a string is
        /// parsed with the current culture. Null, unparsable text and any other type, such as a
        /// short or a bool, give 0.
        /// </summary>
        public static double DoubleFromObject(object o)
        {
            if (o == null) return 0;
            double retVal = 0;
            if (o is double)
            {
                return (double)o;
            }
            else if (o is int)
            {
                return Convert.ToDouble((int)o);
            }            
            else if (o is long)
            {
                return Convert.ToDouble((long)o);
            }            
            else if (o is float)
            {
                return Convert.ToDouble((float)o);
            }            
            else if (o is decimal)
            {
                return Convert.ToDouble((decimal)o);
            }
            else if (o is string)
            {
                if( double.TryParse((string)o, out retVal))
                {
                    return retVal;
                }
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// A comma-delimited string is converted to a list of int.
        /// </summary>
        /// <param name="s">Comma-delimited string representing a list of int.</param>
        /// <returns>A string converted to a List of int.</returns>
        public static List<int> GetIntListFromString(string s)
        {
            if (s == null || s == "") return null;
            // Null and empty give null, not an empty list. Each comma-separated piece goes through
            // int.Parse, so "3,5,8" gives [3, 5, 8] while "3,,8" throws FormatException.
            return s.Split(',').Select(x => int.Parse(x)).ToList();
        }

        /// <summary>
        /// Picks the largest binary unit the absolute value reaches and shifts by ten bits less
        /// than that unit, leaving a final divide by 1024 that keeps one decimal. Example:
        /// 5,242,880 reaches 0x100000, shifts by 10 to 5120, divides to 5 and prints "5 MB"; 1536
        /// prints "1.5 KB"; values under 1024 print as a plain count of bytes with a " B" suffix.
        /// </summary>
        public static string GetBytesReadable(long i)
        {
            // Get absolute value
            long absolute_i = (i < 0 ? -i : i);
            // Determine the suffix and readable value
            string suffix;
            double readable;
            // The shifts use the signed value, so a negative size keeps its sign while its unit is
            // chosen from the absolute value.
            if (absolute_i >= 0x1000000000000000) // Exabyte
            {
                suffix = "EB";
                readable = (double)(i >> 50);
            }
            else if (absolute_i >= 0x4000000000000) // Petabyte
            {
                suffix = "PB";
                readable = (double)(i >> 40);
            }
            else if (absolute_i >= 0x10000000000) // Terabyte
            {
                suffix = "TB";
                readable = (double)(i >> 30);
            }
            else if (absolute_i >= 0x40000000) // Gigabyte
            {
                suffix = "GB";
                readable = (double)(i >> 20);
            }
            else if (absolute_i >= 0x100000) // Megabyte
            {
                suffix = "MB";
                readable = (double)(i >> 10);
            }
            else if (absolute_i >= 0x400) // Kilobyte
            {
                suffix = "KB";
                readable = (double)i;
            }
            else
            {
                return i.ToString("0 B"); // Byte
            }
            // Divide by 1024 to get fractional value
            readable = readable / 1024;
            // Return formatted number with suffix
            return readable.ToString("0.# ") + suffix;
        }

        public static string GetValidFileName(string f)
        {
            // Null gives the fixed name "Default". Otherwise every character invalid in file names
            // on the current platform is removed and surrounding whitespace trimmed, which can
            // leave an empty string.
            if (f == null) return "Default";
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                f = f.Replace(c.ToString(), string.Empty);
            }
            return f.Trim();
        }

        public static string RemoveFromEnd(string s, string suffix)
        {
            // Removes one occurrence only: "a.txt.txt" with ".txt" gives "a.txt".
            if (s.EndsWith(suffix))
            {
                return s.Substring(0, s.Length - suffix.Length);
            }
            else
            {
                return s;
            }
        }

        public static string ReturnSQLString(string str, bool migrateDoubleDash = true)
        {
            if (str == null || str.Length == 0) return "";

            if (migrateDoubleDash)
            {
                // Quotes are doubled before the dash rewrite, so the quotes the rewrite inserts
                // stay single.
                str = str.Replace("'", "''");
                if (str.Contains("--"))
                {
                    // The result only works inside a single-quoted SQL literal: "a--b" becomes a'
                    // + Replicate('-',2) + 'b, which closes the literal, appends two dashes and
                    // reopens it.
                    str = str.Replace("--", @"' + Replicate('-',2) + '");
                }

                return str;
            }
            else
            {
                str = str.Replace("'", "''");
                // With migrateDoubleDash false, each non-overlapping "--" is deleted, so "a---b"
                // becomes "a-b".
                str = str.Replace("--", @"");
                return str;
            }
        }
        public static IEnumerable<byte[]> Split(this byte[] value, int bufferLength)
        {
            // Ceiling division gives the chunk count: 10 bytes with bufferLength 4 give chunks of
            // 4, 4 and 2 bytes, each a new array.
            var countOfArray = value.Length / bufferLength;
            if (value.Length % bufferLength > 0)
                countOfArray++;
            for (var i = 0; i < countOfArray; i++)
            {
                yield return value.Skip(i * bufferLength).Take(bufferLength).ToArray();
            }
        }

        /// <summary>
        /// Yields copies made by GetRange of nSize items each, with a shorter last one: 65 items in
        /// chunks of 30 give 30, 30 and 5.
        /// </summary>
        public static IEnumerable<List<T>> SplitList<T>(List<T> locations, int nSize = 30)
        {
            for (int i = 0; i < locations.Count; i += nSize)
            {
                yield return locations.GetRange(i, Math.Min(nSize, locations.Count - i));
            }
        }

        public static string[] SplitStringWithString(string input, string delim)
        {
            // StringSplitOptions.None keeps empty entries, so "a;;b" split on ";" gives three
            // parts.
            return input.Split(new string[] { delim }, StringSplitOptions.None);
        }

        /// <summary>
        /// dst is passed by ref because Array.Resize replaces it with a new, longer array; the src
        /// bytes are then copied in after the old length.
        /// </summary>
        public static void AppendBytes(ref byte[] dst, byte[] src)
        {
            int o = dst.Length;
            Array.Resize<byte>(ref dst, dst.Length + src.Length);
            for (int i = 0; i < src.Length; i++)
            {
                dst[o] = src[i];
                o++;
            }
        }

        public static List<int> ConvertNullableIntListToIntList(IEnumerable<int?> a)
        {
            if (a == null) return null;
            // Null elements are dropped and the rest keep their order.
            return a.Where(x => x.HasValue).Cast<int>().ToList();
        }

        /// <summary>
        /// Null gives null and an empty list gives "". Each tuple becomes "a,b,c,d" and tuples are
        /// joined with ';', e.g. "1,2,3,4;5,6,7,8".
        /// </summary>
        public static string ListTupleInt4ToString(List<Telbevex.Base.CompositeObjects.Tuples.Tuple4_IntIntIntInt> val)
        {
            if (val == null) return null;
            if (val.Count == 0) return "";
            List<string> l = new List<string>();
            foreach (Telbevex.Base.CompositeObjects.Tuples.Tuple4_IntIntIntInt t in val)
            {
                l.Add($"{t.Item1},{t.Item2},{t.Item3},{t.Item4}");
            }
            return string.Join(";", l);
        }

        /// <summary>
        /// Creates a new Random per call and returns a value from 100000 up to 9999998, since Next
        /// excludes its upper bound.
        /// </summary>
        public static int GetRandomNumber()
        {
            Random rnd = new Random();
            return rnd.Next(100000, 9999999);
        }

    }
}
