// Part of the SQL Server stand-in: rewrites the T-SQL that the project sends into SQLite's dialect.
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace SoldeVex.Stubs.SqlServer
{
    public static class TSql
    {
        private static readonly Regex NoLock = new Regex(@"\bWITH\s*\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex TargetNoLock = new Regex(@"^\s*(DELETE\s+FROM|UPDATE|INSERT\s+INTO)\s+\S+\s*WITH\s*\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex Dbo = new Regex(@"(\[dbo\]|\bdbo)\.", RegexOptions.IgnoreCase);
        private static readonly Regex IsNull = new Regex(@"\bISNULL\s*\(", RegexOptions.IgnoreCase);
        /// <summary>
        /// Here x may hold no parentheses, unlike SQL Server; CONVERT(int, LEN(y)) is left
        /// unrewritten.
        /// </summary>
        private static readonly Regex ConvertInt = new Regex(@"\bCONVERT\s*\(\s*int\s*,\s*([^()]*)\)", RegexOptions.IgnoreCase);
        private static readonly Regex Top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*(\(\s*(\d+)\s*\)|(\d+))", RegexOptions.IgnoreCase);

        /// <summary>
        /// Drops WITH (NOLOCK) and dbo., turns ISNULL into IFNULL, CONVERT(int, x) into CAST(x AS int), and
        /// TOP n / TOP (n) into LIMIT n at the end of that SELECT. Refuses NOLOCK on the target of a DELETE, UPDATE or
        /// INSERT, as SQL Server does.
        /// </summary>
        public static string Rewrite(string sql)
        {
            if (TargetNoLock.IsMatch(sql))
                throw new InvalidOperationException("The NOLOCK and READUNCOMMITTED lock hints are not allowed for target tables of INSERT, UPDATE, DELETE or MERGE statements.");
            sql = NoLock.Replace(sql, "");
            sql = Dbo.Replace(sql, "");
            sql = IsNull.Replace(sql, "IFNULL(");
            sql = ConvertInt.Replace(sql, "CAST($1 AS int)");
            Match top;
            while ((top = Top.Match(sql)).Success)
            {
                string count = top.Groups[3].Success ? top.Groups[3].Value : top.Groups[4].Value;
                int end = EndOfSelect(sql, top.Index + top.Length);
                StringBuilder rewritten = new StringBuilder(sql);
                rewritten.Insert(end, " LIMIT " + count + " ");
                rewritten.Remove(top.Index, top.Length);
                rewritten.Insert(top.Index, "SELECT" + top.Groups[1].Value);
                sql = rewritten.ToString();
            }
            return sql;
        }

        /// <summary>
        /// Where the SELECT that goes on at start ends: the parenthesis that closes its sub-query, a ';', or the end.
        /// </summary>
        private static int EndOfSelect(string sql, int start)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = start; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                    quoted = !quoted;
                else if (quoted)
                    continue;
                else if (c == '(')
                    depth++;
                else if (c == ')' && depth-- == 0)
                    return i;
                else if (c == ';' && depth == 0)
                    return i;
            }
            return sql.Length;
        }
    }
}
