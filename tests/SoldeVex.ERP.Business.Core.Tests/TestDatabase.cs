/*
 * Gives each test a fresh database: it finds the repository's db folder, runs the schema and
 * optionally the seed data, and sends SQL through DbAccess. The output parameters and error text
 * of each call are set aside. Because every test rebuilds this shared state, the assembly turns
 * off parallel test runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SoldeVex.ERP.Data.Access;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoldeVex.ERP.Business.Core.Tests
{
    /// <summary>
    /// Builds the test database afresh from db/schema.sql (and db/seed.sql) through DbAccess and the configured provider.
    /// </summary>
    public static class TestDatabase
    {
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            string dir = System.AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder until a directory holds db/schema.sql; TrimEnd stops
            // a trailing separator from making GetDirectoryName return the same folder again.
            while (!File.Exists(Path.Combine(dir, "db", "schema.sql")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        public static void Create(bool seed = false)
        {
            string file = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "soldevex-test.db");
            // The database file and its -wal and -shm companions are removed so that no data
            // survives from the previous test; File.Delete does nothing when a file is missing.
            foreach (string suffix in new[] { "", "-wal", "-shm" })
                File.Delete(file + suffix);
            // The schema runs first, because seed.sql inserts into its tables.
            Exec(File.ReadAllText(Path.Combine(Root, "db", "schema.sql")));
            if (seed)
                Exec(File.ReadAllText(Path.Combine(Root, "db", "seed.sql")));
        }

        public static void Exec(string sql, params DBParameter[] parameters)
        {
            DBParameter[] output = new DBParameter[0];
            string error = string.Empty;
            // The output parameters and the error text come back through the two locals and are
            // not read here.
            new DbAccess().ExecuteNonQuery(parameters, ref output, false, sql, ref error);
        }

        /// <summary>
        /// The rows of a query, each as its values joined by '|'.
        /// </summary>
        public static List<string> Rows(string sql)
        {
            DBParameter[] output = new DBParameter[0];
            string error = string.Empty;
            // The values of each row are joined in the order the dictionary gives them.
            return new DbAccess().ExecuteToDictionary(new DBParameter[0], ref output, sql, ref error)
                .Select(row => string.Join("|", row.Values)).ToList();
        }

        public static object Scalar(string sql, params DBParameter[] parameters)
        {
            DBParameter[] output = new DBParameter[0];
            string error = string.Empty;
            return new DbAccess().ExecuteScalar(parameters, ref output, false, sql, ref error);
        }
    }
}
