/*
 * Runs a SQL script on the given connection and transaction by splitting it into batches at lines
 * holding only GO, removing -- comments and executing each non-empty batch in order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace Silhouette.DataAccess.Framework
{
    public static class DatabaseScript
    {
        public static void ExecuteScript(IDbConnection cnn, IDbTransaction tx, string sql)
        {
            foreach (string s in Parse(sql))
            {
                try
                {
                    using (IDbCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = s;
                        cmd.CommandType = CommandType.Text;
                        // 3600 seconds gives each batch up to an hour.
                        cmd.CommandTimeout = 3600;
                        cmd.Connection = cnn;
                        cmd.Transaction = tx;

                        cmd.ExecuteNonQuery();
                    }
                }
                catch( Exception )
                {
                    throw;
                }
            }
        }

        static IEnumerable<string> Parse(string script)
        {
            // Multiline lets ^ and $ match each line, and IgnoreCase makes "go" split too.
            var goPattern = @"^\s*GO\s*$";
            var goRegEx = new Regex(goPattern, RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

            var commentPattern = @"\s*--.*$";
            var commentRegEx = new Regex(commentPattern, RegexOptions.Multiline | RegexOptions.Compiled);

            // Separator lines are dropped, so "A\nGO\nB" yields batches A and B.
            var splits = goRegEx.Split(script);
            foreach (string sql in splits)
            {
                var batch = commentRegEx.Replace(sql, string.Empty);
                batch = batch.Trim();
                // Skips parts left empty by consecutive GO lines or comment-only text.
                if (batch.Length != 0)
                {
                    // Batches are produced lazily, so a failing batch stops later ones from
                    // running.
                    yield return batch;
                }
            }
        }
    }
}
