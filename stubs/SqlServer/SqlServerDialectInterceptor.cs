// Stands in for SQL Server itself: adapts the T-SQL that the code sends
// as written (the seed INSERTs of AccountDbContextVersions) to SQLite when it is executed.
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Elvavex.Stubs.SqlServer
{
    /// <summary>
    /// An EF Core command interceptor that rewrites, outside string literals, only the T-SQL
    /// features the seed statements use:
    /// <list type="bullet">
    /// <item><c>[dbo].</c> schema prefix: dropped (a SQLite database has no dbo schema);</item>
    /// <item><c>INSERT [table]</c> without INTO: becomes <c>INSERT INTO [table]</c>;</item>
    /// <item><c>N'...'</c> Unicode literals: the N is dropped (SQLite text is Unicode);</item>
    /// <item><c>CAST(N'2018-05-24T11:42:45.22' AS DateTime2)</c>: becomes the text
    /// <c>'2018-05-24 11:42:45.22'</c>, the form EF Core's SQLite provider stores DateTime in.</item>
    /// </list>
    /// Square-bracket names are left alone: SQLite reads them as quoted names. SQL written for
    /// SQLite (EF Core's own) has none of these and passes unchanged.
    /// </summary>
    public class SqlServerDialectInterceptor : DbCommandInterceptor
    {
        // String literals are matched as a whole first, so nothing inside them is rewritten.
        private static readonly Regex dialect = new Regex(
            @"(?<cast>\bCAST\(\s*N?'(?<date>[^']*)'\s+AS\s+DateTime2\s*\))" +
            @"|\bN(?<unicode>'(?:[^']|'')*')" +
            @"|(?<literal>'(?:[^']|'')*')" +
            @"|(?<dbo>\[dbo\]\.)" +
            @"|(?<insert>\bINSERT(?>\s+))(?!INTO\b)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// The SQLite form of a T-SQL statement.
        /// </summary>
        public static string Rewrite(string sql)
        {
            return dialect.Replace(sql, m =>
            {
                if (m.Groups["cast"].Success)
                    return "'" + m.Groups["date"].Value.Replace('T', ' ') + "'";
                if (m.Groups["unicode"].Success)
                    return m.Groups["unicode"].Value;
                if (m.Groups["literal"].Success)
                    return m.Value;
                if (m.Groups["dbo"].Success)
                    return "";
                return m.Value + "INTO ";
            });
        }

        /// <summary>
        /// Every command EF Core builds (reader, non-query, scalar; sync and async) passes here once
        /// its text is set.
        /// </summary>
        public override DbCommand CommandInitialized(CommandEndEventData eventData, DbCommand result)
        {
            result.CommandText = Rewrite(result.CommandText);
            return result;
        }
    }
}
