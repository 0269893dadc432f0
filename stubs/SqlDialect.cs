// Part of the System.Data.SqlClient stand-in: turns the T-SQL that OrthoDL writes into SQLite's.
using System.Globalization;
using System.Text.RegularExpressions;

namespace System.Data.Sql
{
    internal static class SqlDialect
    {
        private static readonly Regex Top = new Regex(@"\bselect\s+top\s+(\d+)\s+", RegexOptions.IgnoreCase);
        private static readonly Regex DateAddMonths = new Regex(@"\bdateadd\(\s*(?:m|mm|month)\s*,\s*([^,()]+?)\s*,", RegexOptions.IgnoreCase);
        private static readonly Regex UsDate = new Regex(@"'(\d{1,2})/(\d{1,2})/(\d{4})'");

        /// <summary>
        /// "select top N ..." becomes "select ... limit N", the limit going where the select ends:
        /// at the parenthesis that closes its subquery, or at the end. "dateadd(m, n, d)" becomes
        /// the date n months after d, and a 'MM/dd/yyyy' literal becomes 'yyyy-MM-dd', the text
        /// form the dates are stored in, so that it compares as SQL Server compares dates.
        /// </summary>
        internal static string ToSqlite(string sql)
        {
            if (sql == null)
                return sql;

            Match m;
            while ((m = Top.Match(sql)).Success)
                sql = Wrap(sql, m, "select ", " limit " + m.Groups[1].Value);
            while ((m = DateAddMonths.Match(sql)).Success)
                sql = Wrap(sql, m, "datetime(", ", (" + m.Groups[1].Value + ") || ' months'");
            return UsDate.Replace(sql, d => string.Format(CultureInfo.InvariantCulture, "'{0}-{1:00}-{2:00}'",
                d.Groups[3].Value, int.Parse(d.Groups[1].Value), int.Parse(d.Groups[2].Value)));
        }

        /// <summary>
        /// Puts head in place of the match, and tail after the text that follows it up to the end
        /// of its group.
        /// </summary>
        private static string Wrap(string sql, Match m, string head, string tail)
        {
            int start = m.Index + m.Length;
            int end = End(sql, start);
            return sql.Substring(0, m.Index) + head + sql.Substring(start, end - start) + tail + sql.Substring(end);
        }

        /// <summary>
        /// The index of the parenthesis that closes the group the text at start stands in, or the
        /// text's length.
        /// </summary>
        private static int End(string sql, int start)
        {
            int depth = 0;
            for (int i = start; i < sql.Length; i++)
            {
                if (sql[i] == '(')
                    depth++;
                else if (sql[i] == ')' && depth-- == 0)
                    return i;
            }
            return sql.Length;
        }
    }
}
