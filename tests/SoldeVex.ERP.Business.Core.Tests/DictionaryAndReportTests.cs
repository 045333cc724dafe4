/*
 * Checks the report, dictionary, message and login configuration readers against a database
 * created without seed data, inserting only the rows each test needs. Failures surface differently
 * by class: ReportGeneral records them in the SolreraResult it is given, while DomainDictionary
 * and StructureField throw the database error.
 */
using System;
using System.Collections.Generic;
using SoldeVex.ERP.Business.Core.DataDictionary;
using SoldeVex.ERP.Data.Contract.Core;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using Xunit;

namespace SoldeVex.ERP.Business.Core.Tests
{
    public class DictionaryAndReportTests
    {
        public DictionaryAndReportTests()
        {
            TestDatabase.Create();
        }

        [Fact]
        public void GetReportData_GivesTheCatalogRowAndItsActiveParameters()
        {
            TestDatabase.Exec("INSERT INTO base_cust_report_catalog VALUES ('R1', 'Payslip', 'payslip.rpt', 'PAY01')");
            // Only empid and period are expected as report parameters: old has 0 in its last
            // column, and sub is listed under period, where GetReportParam finds it.
            TestDatabase.Exec("INSERT INTO base_cust_report_parameter VALUES ('R1', 'period', '', 1), ('R1', 'empid', '', 1), ('R1', 'old', '', 0), ('R1', 'sub', 'period', 1)");
            string title = null, file = null, program = null;
            List<string> names = new List<string>();
            SolreraResult result = new SolreraResult();

            new ReportGeneral().GetReportData("R1", ref title, ref file, ref program, ref names, ref result);

            Assert.True(result.success);
            Assert.Equal(new[] { "Payslip", "payslip.rpt", "PAY01" }, new[] { title, file, program });
            // OrderedCopy sorts first, so the order GetReportData returns is not relied on.
            Assert.Equal(new[] { "empid", "period" }, names.ToArray().OrderedCopy());

            List<string> children = new List<string>();
            new ReportGeneral().GetReportParam("R1", "period", ref children);
            Assert.Equal(new[] { "sub" }, children);
        }

        [Fact]
        public void GetReportData_OfAnUnknownReportOrAnUnreadableCatalogFails()
        {
            string title = null, file = null, program = null;
            List<string> names = new List<string>();
            SolreraResult result = new SolreraResult();

            new ReportGeneral().GetReportData("X9", ref title, ref file, ref program, ref names, ref result);

            Assert.False(result.success);
            Assert.Equal("Report ID: X9, does not exist.", result.message.text);

            // With the catalog table dropped, the database error text, which names the table,
            // becomes the message.
            TestDatabase.Exec("DROP TABLE base_cust_report_catalog");
            result = new SolreraResult();
            new ReportGeneral().GetReportData("X9", ref title, ref file, ref program, ref names, ref result);
            Assert.False(result.success);
            Assert.Contains("base_cust_report_catalog", result.message.text);
        }

        [Fact]
        public void GetDomain_ReturnsTheRowOfThatStatusOnly()
        {
            TestDatabase.Exec("INSERT INTO core_data_dict_domain (instance, package_name, domain_name, status, build_system, build_custom, data_type, data_length, data_decimals, char_case, val_min_value) " +
                              "VALUES ('00000', 'P1', 'AMOUNT', 'A', 2, 1, 'decimal', 15, 2, 'U', '0')");

            // Status A matches the row's status 'A'; status M finds nothing.
            List<V_Domain> found = new DomainDictionary("00000").GetDomain("P1", "AMOUNT", DomainDictionary.Status.A);

            V_Domain domain = Assert.Single(found);
            Assert.Equal("AMOUNT", domain.DomainName);
            Assert.Equal("decimal", domain.DataType);
            Assert.Equal(15, domain.DataLength);
            Assert.Equal(2, domain.DataDecimals);
            Assert.Equal(2, domain.BuildSystem);
            Assert.Equal("0", domain.Val_min_value);
            Assert.Empty(new DomainDictionary("00000").GetDomain("P1", "AMOUNT", DomainDictionary.Status.M));
        }

        [Fact]
        public void DictionaryReads_GiveNoStructureForAnUnknownTableAndRaiseDatabaseErrors()
        {
            // An unknown structure gives null, not an empty object.
            Assert.Null(new StructureField("00000").GetStructure("P1", "none", "A"));

            TestDatabase.Exec("DROP TABLE core_data_dict_domain");
            TestDatabase.Exec("DROP TABLE core_data_dict_structure_field");
            Assert.ThrowsAny<Exception>(() => new DomainDictionary("00000").GetDomain("P1", "AMOUNT", DomainDictionary.Status.A));
            Assert.ThrowsAny<Exception>(() => new StructureField("00000").GetStructureFields("P1", "none", "A"));
        }

        [Fact]
        public void GetMessage_StoresANewMessageThenReturnsTheStoredOne()
        {
            string type = "E", systemType = "S", text = "Something failed";
            // The first lookup of Insert_x_1 finds no row and stores one, so exactly one exists
            // afterwards.
            new MessageDictionary("admin", "P1", "Insert_x_1", "en", 1).GetMessage(ref type, ref systemType, ref text);
            Assert.Equal(1L, TestDatabase.Scalar("SELECT COUNT(*) FROM core_message WHERE package_name = 'P1' AND message_code = 'Insert_x_1'"));

            string type2 = "E", systemType2 = "S", text2 = "Something failed";
            // The second lookup returns the stored text together with the package, code and the
            // sequence 4 given to this constructor.
            SolreraMessage message = new MessageDictionary("admin", "P1", "Insert_x_1", "en", 4).GetMessage(ref type2, ref systemType2, ref text2);

            Assert.Equal("E", message.type);
            Assert.Equal("Something failed", message.text);
            Assert.Equal("P1", message.package);
            Assert.Equal(4, message.sequence);
            Assert.Equal("Insert_x_1", message.id);
        }

        [Fact]
        public void LoginConfig_ReadsTheApplicationParameter()
        {
            TestDatabase.Exec("INSERT INTO base_param_application VALUES ('BASE_LOGIN_TYPE', '2')");
            Assert.Equal("2", new LoginConfig().BASE_LOGIN_TYPE);
        }
    }

    internal static class ArrayExtensions
    {
        /// <summary>
        /// Sorts a clone so the caller's array keeps its order; Array.Sort on strings uses the
        /// current culture's comparison.
        /// </summary>
        public static string[] OrderedCopy(this string[] values)
        {
            string[] copy = (string[])values.Clone();
            System.Array.Sort(copy);
            return copy;
        }
    }
}
