using System;
using System.Linq.Expressions;

namespace FIX.Zendano
{
    /// <summary>
    /// Reads one string of DataManager.Locale, given as () => DataManager.Locale.IDS_x. Where the
    /// locale is missing or the string is blank, the key's own name stands in.
    /// </summary>
    public static class Locale
    {
        public static string Get(Expression<Func<string>> ids)
        {
            string value = null;
            try {
                value = ids.Compile()();
            } catch (NullReferenceException) {
            }
            return string.IsNullOrWhiteSpace(value) ? ((MemberExpression)ids.Body).Member.Name : value;
        }

        public static string Fetch(Expression<Func<string>> ids)
        {
            return Get(ids);
        }
    }
}
