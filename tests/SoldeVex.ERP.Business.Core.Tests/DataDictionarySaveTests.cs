/*
 * Exercises the grid save of the data dictionary service on try_emp_main, with a reseeded database
 * and a service initialised for instance 00000 before every test. InsertRecordGrid takes five
 * lists in this order: rows to insert, keys of rows to update, new key values, new field values,
 * and keys of rows to delete. Each test makes one such call and then reads the rows back through
 * LoadRecordGrid2 or Rows.Emp, expecting no messages on success and one message on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SoldeVex.ERP.Data.Contract.Core;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using Xunit;

namespace SoldeVex.ERP.Business.Core.Tests
{
    internal static class Rows
    {
        /// <summary>
        /// A record from "field=value" pairs.
        /// </summary>
        public static List<V_DataCollection> Row(params object[] pairs)
        {
            List<V_DataCollection> row = new List<V_DataCollection>();
            // Reads the arguments two at a time as key then value, so Row("empid", "E1",
            // "sequence", 1) gives two entries; an odd count throws on the missing value, and a
            // key that is not a string throws on the cast.
            for (int i = 0; i < pairs.Length; i += 2)
                row.Add(new V_DataCollection { Key = (string)pairs[i], Value = pairs[i + 1] });
            return row;
        }

        public static List<List<V_DataCollection>> List(params List<V_DataCollection>[] rows)
        {
            return rows.ToList();
        }

        public static string Emp(string empid)
        {
            // The assertions expect each row's columns joined with a vertical bar, rows joined
            // with semicolons in start date and sequence order, and an empty string when the
            // employee has no row.
            return string.Join(";", TestDatabase.Rows("SELECT sequence, start_date, end_date, employee_name FROM try_emp_main WHERE empid = '" + empid + "' ORDER BY start_date, sequence"));
        }
    }

    public class DataDictionarySaveTests
    {
        private readonly ServiceDataDictionaryImplementation service = new ServiceDataDictionaryImplementation();

        public DataDictionarySaveTests()
        {
            // Runs before every test, because xUnit builds a new instance of the class for each
            // one.
            TestDatabase.Create(seed: true);
            service.Init("00000", "SoldeVex.ERP.Business.Core", "try_emp_main");
        }

        private SolreraResult Create(params List<V_DataCollection>[] rows)
        {
            return service.InsertRecordGrid(Rows.List(rows), null, null, null, null);
        }

        private static List<V_DataCollection> Ann(int sequence, string name)
        {
            // These rows differ only in sequence, the last key part, so every update or delete
            // must name the sequence to pick one row.
            return Rows.Row("instance", "00000", "empid", "E1", "sequence", sequence, "start_date", 20240101, "end_date", 20241231, "employee_name", name);
        }

        [Fact]
        public void InsertRecordGrid_CreatesRowsThatLoadRecordGrid2Reads()
        {
            // The key of try_emp_main, in seq order, is instance, empid and sequence.
            Assert.Equal(new[] { "instance", "empid", "sequence" }, service.GetPrimaryKeys().Where(f => f.is_key == "Y").OrderBy(f => f.seq).Select(f => f.field_name));

            SolreraResult result = Create(Ann(1, "Ann"), Ann(2, "Ann B"));

            Assert.Empty(result.messages);
            SolreraResult<V_GridData> grid = service.LoadRecordGrid2("00000");
            Assert.True(grid.success);
            Assert.Equal(new[] { "Ann", "Ann B" }, grid.data.Select(r => r.employee_name).OrderBy(n => n));
            Assert.Equal("20241231", grid.data[0].end_date);
        }

        [Fact]
        public void InsertRecordGrid_UpdatesARowAndChangesItsKey()
        {
            Create(Ann(1, "Ann"));
            service.Init("00000", "SoldeVex.ERP.Business.Core", "try_emp_main");

            // Finds row 1 by its full key, moves it to sequence 5 and renames it; the dates it
            // does not mention stay as stored.
            SolreraResult result = service.InsertRecordGrid(null,
                Rows.List(Rows.Row("instance", "00000", "empid", "E1", "sequence", 1)),
                Rows.List(Rows.Row("sequence", 5)),
                Rows.List(Rows.Row("employee_name", "Ann Smith")), null);

            Assert.Empty(result.messages);
            Assert.Equal("5|20240101|20241231|Ann Smith", Rows.Emp("E1"));
        }

        [Fact]
        public void InsertRecordGrid_DeletesByKey()
        {
            Create(Ann(1, "Ann"), Ann(2, "Ann B"));
            service.Init("00000", "SoldeVex.ERP.Business.Core", "try_emp_main");

            SolreraResult result = service.InsertRecordGrid(null, null, null, null,
                Rows.List(Rows.Row("instance", "00000", "empid", "E1", "sequence", 1)));

            Assert.Empty(result.messages);
            Assert.Equal("2|20240101|20241231|Ann B", Rows.Emp("E1"));
        }

        [Fact]
        public void InsertRecordGrid_RollsBackEverythingWhenARowFails()
        {
            Create(Ann(1, "Ann"));
            TestDatabase.Exec("INSERT INTO core_message (package_name, message_code, status, build_system, build_custom, default_type, description) " +
                              "VALUES ('SoldeVex.ERP.Business.Core', 'Insert_try_emp_main_2', 'A', 0, 0, 'E', 'The employee row exists already')");
            service.Init("00000", "SoldeVex.ERP.Business.Core", "try_emp_main");

            // Sequence 2 is inserted, then sequence 1 collides with the stored row and fails the
            // call, ahead of the delete of sequence 1.
            SolreraResult result = service.InsertRecordGrid(Rows.List(Ann(2, "Ann B"), Ann(1, "Duplicate")), null, null, null,
                Rows.List(Rows.Row("instance", "00000", "empid", "E1", "sequence", 1)));

            SolreraMessage message = Assert.Single(result.messages);
            Assert.Equal("The employee row exists already", message.text);
            // Neither the insert of sequence 2 nor the delete is kept; only the original row
            // remains.
            Assert.Equal("1|20240101|20241231|Ann", Rows.Emp("E1"));
        }

        [Fact]
        public void InsertRecordGrid_RefusesADeleteWithoutTheWholeKey()
        {
            Create(Ann(1, "Ann"), Ann(2, "Ann B"));
            service.Init("00000", "SoldeVex.ERP.Business.Core", "try_emp_main");

            // Instance and empid without sequence match no full key.
            SolreraResult result = service.InsertRecordGrid(null, null, null, null, Rows.List(Rows.Row("instance", "00000", "empid", "E1")));

            Assert.Equal("Key not Found", Assert.Single(result.messages).text);
            Assert.Equal("1|20240101|20241231|Ann;2|20240101|20241231|Ann B", Rows.Emp("E1"));
        }

        [Fact]
        public void InsertRecordGrid_ReportsADatabaseThatCannotBeOpened()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "soldevex-test.db");
            File.Delete(file);
            // A directory named like the database file in the output folder makes opening fail;
            // finally removes it even when the assertion throws.
            Directory.CreateDirectory(file);
            try
            {
                Assert.NotEmpty(Assert.Single(Create(Ann(1, "Ann")).messages).text);
            }
            finally
            {
                Directory.Delete(file);
            }
        }
    }
}
