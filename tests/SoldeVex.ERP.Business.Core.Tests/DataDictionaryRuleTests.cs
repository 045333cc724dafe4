/*
 * Checks the field rules applied when rows of the dictionary "TEST" of try_emp_main are saved
 * through ServiceDataDictionaryImplementation and ServiceDataOperation. The constructor gives each
 * test a fresh database and a dictionary with no rules. Each test sets rules by updating columns
 * of core_data_dict_structure_field, saves rows, then compares the message texts and the stored
 * rows. NameConversion is loaded as a plug-in library to exercise the conversion step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using SoldeVex.ERP.Business.Core.DataDictionary;
using SoldeVex.Core.Security.Cryptography;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using Xunit;

namespace SoldeVex.ERP.Business.Core.Tests
{
    /// <summary>
    /// A conversion function of a plug-in library (the test assembly, copied to the service's plug-in folder).
    /// </summary>
    public class NameConversion
    {
        /// <summary>
        /// Called as DITEM's conversion function with the save's action, its instance and the whole
        /// record. It changes employee_name in place, which shows that a conversion can alter any
        /// field of the row; it returns an empty result.
        /// </summary>
        public SolreraResult Mark(object instance, string action, List<V_DataCollection> data)
        {
            V_DataCollection name = data.Single(d => d.Key == "employee_name");
            name.Value = name.Value + " (" + action + " " + instance + ")";
            return new SolreraResult();
        }
    }

    /// <summary>
    /// The dictionary "TEST" of try_emp_main: keys instance, empid, sequence; rules set by each test.
    /// </summary>
    internal static class TestDictionary
    {
        /// <summary>
        /// The constraint and sequenceField arguments fill the period columns and are null by
        /// default. Each of the seven fields gets seq 1 to 7 in array order, and is_key 'Y' when it
        /// is named in keys.
        /// </summary>
        public static void Create(string constraint = null, string sequenceField = null, string keys = "instance,empid,sequence")
        {
            TestDatabase.Exec("INSERT INTO core_data_dict_structure (instance, package_name, table_name, status, period_constraint_type, period_start_date_field, period_end_date_field, period_sequence_field) " +
                              "VALUES ('00000', 'TEST', 'try_emp_main', 'A', @constraint, 'start_date', 'end_date', @sequence)",
                              new DBParameter("@constraint", typeof(string), constraint), new DBParameter("@sequence", typeof(string), sequenceField));
            string[] types = { "instance:string", "empid:string", "sequence:int32", "start_date:int32", "end_date:int32", "employee_name:string", "DITEM:string" };
            for (int i = 0; i < types.Length; i++)
            {
                string[] field = types[i].Split(':');
                TestDatabase.Exec("INSERT INTO core_data_dict_structure_field (instance, package_name, table_name, field_name, status, seq, field_type, data_type, is_key) " +
                                  "VALUES ('00000', 'TEST', 'try_emp_main', @name, 'A', @seq, 'P', @type, @key)",
                                  new DBParameter("@name", field[0]), new DBParameter("@seq", i + 1), new DBParameter("@type", field[1]),
                                  new DBParameter("@key", keys.Split(',').Contains(field[0]) ? "Y" : "N"));
            }
        }

        /// <summary>
        /// The assignments text goes into the SET clause as written, so several rule columns can be
        /// set at once, such as "val_min_length = 3, val_max_length = 9".
        /// </summary>
        public static void Rule(string field, string assignments)
        {
            TestDatabase.Exec("UPDATE core_data_dict_structure_field SET " + assignments + " WHERE package_name = 'TEST' AND field_name = @field", new DBParameter("@field", field));
        }

        public static ServiceDataDictionaryImplementation Service()
        {
            ServiceDataDictionaryImplementation service = new ServiceDataDictionaryImplementation();
            service.Init("00000", "TEST", "try_emp_main");
            return service;
        }

        /// <summary>
        /// Inserts the rows through InsertRecordGrid, passing null for its other four arguments.
        /// </summary>
        public static SolreraResult Create(params List<V_DataCollection>[] rows)
        {
            return Service().InsertRecordGrid(Rows.List(rows), null, null, null, null);
        }
    }

    public class DataDictionaryRuleTests
    {
        public DataDictionaryRuleTests()
        {
            TestDatabase.Create();
            TestDictionary.Create();
        }

        private static string[] Texts(SolreraResult result)
        {
            return result.messages.Select(m => m.text).ToArray();
        }

        [Fact]
        public void Create_RequiresTheKeyAndMandatoryFields()
        {
            TestDictionary.Rule("employee_name", "is_mandatory = 'Y'");

            // The record lacks sequence, which is a key, and employee_name, which is now
            // mandatory. Both are reported, and nothing is written.
            SolreraResult result = TestDictionary.Create(Rows.Row("instance", "00000", "empid", "E1", "start_date", 20240101));

            Assert.Contains("Fields PrimaryKey : sequence", Texts(result));
            Assert.Contains("Fields mandatory : employee_name", Texts(result));
            Assert.Empty(TestDatabase.Rows("SELECT * FROM try_emp_main"));
        }

        [Fact]
        public void Create_RejectsValuesThatBreakTheFieldRules()
        {
            TestDictionary.Rule("empid", "data_length = 5");
            TestDictionary.Rule("employee_name", "val_max_length = 10");
            TestDictionary.Rule("DITEM", "val_min_length = 3");
            TestDictionary.Rule("sequence", "val_max_value = '9'");
            TestDictionary.Rule("end_date", "val_min_value = '20000101'");
            TestDictionary.Rule("start_date", "val_table = 'base_param_application', val_field = 'param_name', val_filter = 'param_value = ''{0}'''");

            SolreraResult result = TestDictionary.Create(Rows.Row("instance", "00000", "empid", "E123456", "sequence", 12, "start_date", 20240101,
                "end_date", 19991231, "employee_name", "Annabelle Smith", "DITEM", "X", "foo", "bar"));

            // Messages follow the fields' seq order, with the unknown field foo last. E123456 is
            // longer than 5, 12 is above 9, and no row of base_param_application matches 20240101.
            // 19991231 is below 20000101, "Annabelle Smith" has 15 characters against a maximum of
            // 10, and "X" has 1 against a minimum of 3.
            Assert.Equal(new[]
            {
                "field 'empid' invalid data length is 5",
                "field 'sequence' value max 9",
                " Value '20240101' not exist in validation table  base_param_application",
                "field 'end_date' value min 20000101",
                "field 'employee_name' max length 10",
                "field 'DITEM' minimum length 3",
                "field 'foo' not exist"
            }, Texts(result));
            Assert.Empty(TestDatabase.Rows("SELECT * FROM try_emp_main"));
        }

        [Fact]
        public void Create_RejectsAValueOfTheWrongType()
        {
            // The text "one" is refused for sequence, an int32 field.
            SolreraResult result = TestDictionary.Create(Rows.Row("instance", "00000", "empid", "E1", "sequence", "one", "start_date", 20240101));
            Assert.Contains(Texts(result), t => t.StartsWith("field 'sequence' invalid type"));
        }

        [Fact]
        public void Create_FillsDefaultsAppliesCaseEncryptsAndConverts()
        {
            // The test assembly is copied as PlugIns/NameConversion.dll, the library named by
            // DITEM's conversion rule.
            string plugins = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "PlugIns");
            Directory.CreateDirectory(plugins);
            File.Copy(typeof(NameConversion).Assembly.Location, Path.Combine(plugins, "NameConversion.dll"), true);
            TestDictionary.Rule("end_date", "default_value = '99991231'");
            TestDictionary.Rule("empid", "char_case = 'U'");
            TestDictionary.Rule("employee_name", "char_case = 'L'");
            TestDictionary.Rule("DITEM", "is_encrypted = 'Y', conversion_libraryname = 'NameConversion.dll', conversion_classname = 'SoldeVex.ERP.Business.Core.Tests.NameConversion', conversion_function = 'Mark'");

            // Traced: the null end_date takes the default 99991231, and e1 becomes E1. ANN becomes
            // ann before Mark appends " (Create 00000)", so case is applied before conversion.
            // DITEM is stored encrypted; because the encryption is deterministic, a second Encrypt
            // call gives the expected value.
            SolreraResult result = TestDictionary.Create(Rows.Row("instance", "00000", "empid", "e1", "sequence", 1, "start_date", 20240101,
                "end_date", null, "employee_name", "ANN", "DITEM", "secret"));

            Assert.Empty(result.messages);
            Assert.Equal(new[] { "E1|20240101|99991231|ann (Create 00000)|" + new SolreraCryptography().Encrypt("secret") },
                TestDatabase.Rows("SELECT empid, start_date, end_date, employee_name, DITEM FROM try_emp_main"));
        }

        [Fact]
        public void Create_WantsTheRegexMatchedAndLetsNullOptionalValuesThroughEveryRule()
        {
            TestDictionary.Rule("empid", "val_regex = '^E[0-9]+$'");
            TestDictionary.Rule("DITEM", "val_min_length = 3, val_max_length = 9, val_regex = '^[A-Z]+$'");
            TestDictionary.Rule("employee_name", "val_table = 'base_param_application', val_field = 'param_name', val_filter = 'param_value = ''{0}'''");

            // X1 fails ^E[0-9]+$, and the message ends with a space.
            Assert.Equal(new[] { "field 'empid' invalid regex expression " },
                Texts(TestDictionary.Create(Rows.Row("instance", "00000", "empid", "X1", "sequence", 1, "start_date", 20240101))));

            // Null values for the optional end_date, employee_name and DITEM pass the length,
            // regex and validation-table rules; the stored fields read back empty.
            SolreraResult result = TestDictionary.Create(Rows.Row("instance", "00000", "empid", "E1", "sequence", 1, "start_date", 20240101,
                "end_date", null, "employee_name", null, "DITEM", null));

            Assert.Empty(result.messages);
            Assert.Equal(new[] { "E1|20240101||" }, TestDatabase.Rows("SELECT empid, start_date, end_date, employee_name FROM try_emp_main"));
        }

        [Fact]
        public void Create_LooksTheValueUpInTheValidationTableAsItIs()
        {
            TestDatabase.Exec("INSERT INTO base_param_application VALUES ('O''Brien', 'x')");
            // The filter has no quotes around {0}. O'Brien, inserted as the literal 'O''Brien', is
            // still found, so the value is compared whole and its quote does not cut it. Brien
            // matches no row.
            TestDictionary.Rule("employee_name", "val_table = 'base_param_application', val_field = 'param_value', val_filter = 'param_name = {0}'");

            Assert.Empty(TestDictionary.Create(Rows.Row("instance", "00000", "empid", "E1", "sequence", 1, "start_date", 20240101, "employee_name", "O'Brien")).messages);
            Assert.Equal(new[] { " Value 'Brien' not exist in validation table  base_param_application" },
                Texts(TestDictionary.Create(Rows.Row("instance", "00000", "empid", "E2", "sequence", 1, "start_date", 20240101, "employee_name", "Brien"))));
        }

        [Fact]
        public void ValidateRecords_StopsAtAnEmptyFirstRecordAndUpdateAtInvalidNewKeys()
        {
            TestDatabase.Exec("INSERT INTO try_emp_main (instance, empid, sequence, start_date, employee_name) VALUES ('00000', 'E1', 1, 20240101, 'Ann')");
            ServiceDataOperation operation = new ServiceDataOperation();
            operation.Init("admin", null, "00000", "TEST", "try_emp_main", "A", "en");

            // A single empty record gives exactly one message, so validation stops there instead
            // of reporting each field.
            Assert.Single(operation.ValidateRecords(ServiceDataOperation.ActionType.Create, Rows.List(new List<V_DataCollection>())));

            // The second list names only DITEM, which is not a key, so the update is refused with
            // "New Key Not Exist" and the record keeps employee_name Ann.
            SolreraResult result = operation.Update(Rows.List(Rows.Row("instance", "00000", "empid", "E1", "sequence", 1)),
                Rows.List(Rows.Row("DITEM", "Z")), Rows.List(Rows.Row("employee_name", "Bob")));

            Assert.Equal(new[] { "New Key Not Exist" }, Texts(result));
            Assert.Equal("1|20240101||Ann", Rows.Emp("E1"));
        }

        /// <summary>
        /// NoInlining keeps the ServiceDataOperation out of the test's own frame. Once this method
        /// returns, the instance is unreachable, and the forced collection can reclaim it and run
        /// any cleanup it has.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Abandon(DbAccess database)
        {
            new ServiceDataOperation(database);
        }

        [Fact]
        public void ServiceDataOperation_LeavesTheTransactionOfASharedDbAccessToItsOwner()
        {
            DbAccess database = new DbAccess();
            database.BeginTransaction();
            DBParameter[] output = new DBParameter[0];
            string error = string.Empty;
            database.ExecuteNonQuery(new DBParameter[0], ref output, true, "INSERT INTO try_emp_main (instance, empid, sequence, start_date) VALUES ('00000', 'E1', 1, 20240101)", ref error);

            Abandon(database);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The commit still succeeds and the row stays, so dropping the operation left the
            // shared transaction open for its owner to commit.
            database.CommitTransaction();

            Assert.Equal("1|20240101||", Rows.Emp("E1"));
        }
    }
}
