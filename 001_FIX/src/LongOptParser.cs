/*
 * Collects --name and --name=value arguments into a dictionary and skips every other argument.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace FIX
{

public static class LongOptParser
{
    /// <summary>
    /// Only the start of the pattern is anchored, so text after the name with no '=' is ignored:
    /// "--a b" yields name a with no value.
    /// </summary>
    public static readonly Regex __RE_PAIR__ = new Regex(@"^--([a-zA-Z0-9\-_\.]+)(?:=(.*))?", RegexOptions.Compiled | RegexOptions.ECMAScript);

    public static IDictionary<string, string> ParseLongOpts(string[] args) {
        var dict = new Dictionary<string, string>();
        Func<string, bool> pred;
        string arg_name = null, arg_value = null;

        // The closure writes arg_name and arg_value, and the loop reads them right after a
        // successful match.
        pred = (arg) => {
            var m = __RE_PAIR__.Match(arg.Trim());
            if (m.Success) {
                var cval = m.Groups[2];
                arg_name = m.Groups[1].Value;
                // A bare flag maps to null, while "--x=" maps to an empty string, so callers can
                // tell the two apart.
                if (cval.Success) { arg_value = cval.Value; }
                else { arg_value = null; }
                return true;
            }
            return false;
        };

        foreach(var a in args) {
            // If a name repeats, the last value wins.
            if (pred(a)) { dict[arg_name] = arg_value; }
        }

        return dict;
    }//parse_long_opts


}//class LongOptParser




}//namespace
