/*
 * Exercises the development object service on a seeded database: versioned saves and deletes,
 * reading code back, search, resolving the objects an object's code refers to, system files,
 * copying an instance and saving table rows through SaveChangeAll. SaveDevObject keeps every
 * version in engine_object_versioning and the current one in dev_object. Most tests save through
 * the Save helper, which fails the test with the returned message text when the call reports
 * failure and otherwise returns the version number the call gives back.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core;
using Xunit;

namespace SoldeVex.ERP.Business.Core.Tests
{
    public class DevelopmentObjectTests
    {
        private readonly DevelopmentObjectService service = new DevelopmentObjectService();

        public DevelopmentObjectTests()
        {
            TestDatabase.Create(seed: true);
        }

        private static V_DevtObject Object(string active, string code, string module = "PA")
        {
            // Every object is application HR, submodule EMP, object Emp; only active, code and
            // module vary.
            return new V_DevtObject { active = active, application = "HR", module = module, submodule = "EMP", @object = "Emp", code_dev = code, create_by = "admin", locked = "0" };
        }

        private int Save(string name, string type, int build, V_DevtObject devt, ActionType action = ActionType.save)
        {
            SolreraResult result = new SolreraResult();
            int version = service.SaveDevObject(action, "00000", name, type, 1, 0, 0, build, devt, ref result);
            Assert.True(result.success, result.message.text);
            return version;
        }

        [Fact]
        public void SaveDevObject_VersionsTheObjectAndReleasesTheActiveBuild()
        {
            Assert.Equal(0, Save("store.Emp", "store", 0, Object("false", "v0")));
            Assert.Equal(new[] { "1.0.0.0|0|0|v0|" }, TestDatabase.Rows("SELECT version, version_build, active, code_dev, code_prod FROM engine_object_versioning"));
            Assert.Equal(new[] { "1.0.0.0|0|v0|" }, TestDatabase.Rows("SELECT version, active, code_dev, code_prod FROM dev_object"));

            // A second inactive save overwrites that version row instead of adding one.
            Assert.Equal(0, Save("store.Emp", "store", 0, Object("false", "v0 changed")));
            Assert.Equal(new[] { "1.0.0.0|0|0|v0 changed|" }, TestDatabase.Rows("SELECT version, version_build, active, code_dev, code_prod FROM engine_object_versioning"));

            Assert.Equal(1, Save("store.Emp", "store", 0, Object("true", "v1")));
            Assert.Equal(new[] { "1.0.0.0|0|0|v0 changed|", "1.0.0.1|1|1|v1|v1" },
                TestDatabase.Rows("SELECT version, version_build, active, code_dev, code_prod FROM engine_object_versioning ORDER BY version_build"));
            Assert.Equal(new[] { "1.0.0.1|1|v1|v1" }, TestDatabase.Rows("SELECT version, active, code_dev, code_prod FROM dev_object"));

            Save("store.Emp", "store", 1, Object("true", "v1"), ActionType.delete);
            Assert.Equal(new[] { "1.0.0.0" }, TestDatabase.Rows("SELECT version FROM engine_object_versioning"));
            Assert.Empty(TestDatabase.Rows("SELECT * FROM dev_object"));
        }

        [Fact]
        public void SaveDevObject_RefusesAnObjectWithoutModule()
        {
            SolreraResult result = new SolreraResult();
            service.SaveDevObject(ActionType.save, "00000", "store.Emp", "store", 1, 0, 0, 0, Object("true", "x", module: ""), ref result);
            Assert.False(result.success);
            Assert.Equal(" Module Name can't be blank", result.message.text);
        }

        [Fact]
        public void GetDevtObject_GivesProductionCodeOrDevelopmentCode()
        {
            // An active save sets code_dev and code_prod to "dev 1".
            Save("store.Emp", "store", 0, Object("true", "dev 1"));
            Assert.Equal("dev 1", service.GetDevtObject1("00000", "store", "HR", "PA", "EMP", "Emp"));
            TestDatabase.Exec("UPDATE dev_object SET code_dev = 'dev 2'");
            // After code_dev changes, GetDevtObject2 still gives production code while
            // GetDevtObject3 asked for Development gives the new code.
            Assert.Equal("dev 1", service.GetDevtObject2("00000", "store", "HR", "PA", null, "Emp", "1"));
            Assert.Equal("dev 2", service.GetDevtObject3("00000", "store", "HR", "PA", "EMP", "Emp", "1", generatorType.Development));
            TestDatabase.Exec("UPDATE dev_object SET code_prod = ''");
            // With code_prod empty GetDevtObject1 falls back to code_dev; an unknown object gives
            // an empty string, not null.
            Assert.Equal("dev 2", service.GetDevtObject1("00000", "store", "HR", "PA", "EMP", "Emp"));
            Assert.Equal("", service.GetDevtObject1("00000", "store", "HR", "PA", "EMP", "Other"));
        }

        [Fact]
        public void SearchObjectGetModulesAndGetVersion_FindTheSavedObjects()
        {
            Save("store.Emp", "store", 0, Object("true", "a"));
            Save("store.Emp", "store", 1, Object("true", "b"));
            Save("store.Pay", "store", 0, Object("true", "c", module: "PY"));

            // Lower-case "pa" and "em" still find the PA object, and an empty module lets "EM"
            // match both objects.
            Assert.Equal(new[] { "store.Emp" }, service.SearchObject("00000", "pa", "em").Select(o => o.name));
            Assert.Equal(new[] { "store.Emp", "store.Pay" }, service.SearchObject("00000", "", "EM").Select(o => o.name).OrderBy(n => n));
            Assert.Equal(new[] { "HR.PA.EMP", "HR.PY.EMP" }, service.GetModules("00000").Select(m => m.module_text).OrderBy(m => m));
            // Versions come newest first.
            Assert.Equal(new[] { "1.0.0.2", "1.0.0.1" }, service.GetVersion("00000", "store", "PA", "store.Emp").Select(v => v.version));
        }

        [Fact]
        public void GetObject_ReadsTheObjectAndItsRelatedObjects()
        {
            // The controller's code lists one store and two views; view.EmpForm is never saved.
            Save("controller.Emp", "controller", 0, Object("true", "Ext.define('app.controller.Emp', {\n  stores: ['Emp'],\n  views: ['EmpGrid', 'EmpForm']\n});"));
            Save("store.Emp", "store", 0, Object("true", "Ext.define('app.store.Emp', { model: 'model.Emp', autoLoad: true });"));
            Save("view.EmpGrid", "view", 0, Object("false", "Ext.define('app.view.EmpGrid', { store: 'store.Emp', columns: [] });"));
            Save("model.Emp", "model", 0, Object("true", "Ext.define('app.model.Emp', {});"));

            V_ObjectSearch controller = service.GetObject("00000", "controller", "controller.Emp", null);

            Assert.Equal(new[] { "true", "1", "0", "0", "1" }, new[] { controller.active, controller.version_major, controller.version_minor, controller.version_revision, controller.version_build });
            // Relations follow the order in the code, stores before views, and each carries its
            // own relations: the store leads to its model, the grid view to its store; the unsaved
            // view.EmpForm leaves a null slot.
            Assert.Equal("store.Emp", controller.Relations[0].name);
            Assert.Equal("model.Emp", controller.Relations[0].Relations.Single().name);
            Assert.Equal("view.EmpGrid", controller.Relations[1].name);
            Assert.Equal("store.Emp", controller.Relations[1].Relations.Single().name);
            Assert.Null(controller.Relations[2]);
            Assert.Equal("false", service.GetObject("00000", "view", "view.EmpGrid", "1.0.0.0").active);
            Assert.Null(service.GetObject("00000", "view", "view.None", null));
        }

        [Fact]
        public void SystemFiles_GiveIconRulesAndFileBytes()
        {
            // Same bytes for an icon image, an image not named icon-, and an icon- file of type
            // text/plain.
            TestDatabase.Exec("INSERT INTO base_sys_filedata VALUES ('icon-save.png', 'image/png', @data), ('logo.png', 'image/png', @data), ('icon-doc.txt', 'text/plain', @data)",
                new DBParameter("@data", new byte[] { 1, 2, 3 }));

            // Of these three rows only the one that is both icon-named and an image gets a CSS
            // rule.
            string css = service.GetAdditionalIconCSSContent();
            Assert.Contains(".icon-save.png { background-image: url(/Devt/GetSystemFile/icon-save.png) !important; }", css);
            Assert.DoesNotContain("logo", css);
            Assert.DoesNotContain("icon-doc", css);

            string contentType = null;
            // The content type comes out through the ref argument alongside the returned bytes.
            Assert.Equal(new byte[] { 1, 2, 3 }, service.GetSystemFile("logo.png", ref contentType));
            Assert.Equal("image/png", contentType);
        }

        [Fact]
        public void MassCopy_CopiesTheObjectsOfAnInstance()
        {
            Save("store.Emp", "store", 0, Object("true", "a"));
            Save("store.Pay", "store", 0, Object("true", "b"));

            // Both objects land in 00100 while the two source rows stay in 00000.
            service.MassCopy("00000", "00100");

            Assert.Equal(new[] { "store.Emp|a", "store.Pay|b" }, TestDatabase.Rows("SELECT name, code_dev FROM dev_object WHERE instance = '00100' ORDER BY name"));
            Assert.Equal(2L, TestDatabase.Scalar("SELECT COUNT(*) FROM dev_object WHERE instance = '00000'"));

            Save("store.Tax", "store", 0, Object("true", "c"));
            // Copying again into 00100, which already holds objects, throws FaultException and
            // adds nothing, so store.Tax never reaches it.
            Assert.Throws<FaultException>(() => service.MassCopy("00000", "00100"));
            Assert.Equal(2L, TestDatabase.Scalar("SELECT COUNT(*) FROM dev_object WHERE instance = '00100'"));
        }

        [Fact]
        public void SaveChangeAll_SavesTheRowsOfTheMetaThroughTheDataDictionary()
        {
            V_TableAttributeDataContract meta = new V_TableAttributeDataContract { instance = "00000", package_name = "SoldeVex.ERP.Business.Core", table_name = "try_emp_main" };
            // SaveChangeAll fills result through the ref argument, so it can start null.
            SolreraResult result = null;

            meta.rows = Rows.List(Rows.Row("instance", "00000", "empid", "E1", "sequence", 1, "start_date", 20240101, "employee_name", "Ann"));
            service.SaveChangeAll(ActionCRUDType.Create, meta, ParamType.Default, ref result);
            Assert.Empty(result.messages);

            // For an update, keys picks the row by its full key and rows holds only the changed
            // fields.
            meta.keys = Rows.List(Rows.Row("instance", "00000", "empid", "E1", "sequence", 1));
            meta.rows = Rows.List(Rows.Row("employee_name", "Ann Smith"));
            service.SaveChangeAll(ActionCRUDType.Update, meta, ParamType.Default, ref result);
            // end_date was never given, so it reads back empty.
            Assert.Equal("1|20240101||Ann Smith", Rows.Emp("E1"));

            // A delete takes the key values in rows.
            meta.rows = meta.keys;
            service.SaveChangeAll(ActionCRUDType.Delete, meta, ParamType.Default, ref result);
            Assert.Equal("", Rows.Emp("E1"));

            // A sequence of "x" fails the create, which reports messages and stores no row for E2.
            meta.rows = Rows.List(Rows.Row("instance", "00000", "empid", "E2", "sequence", "x", "start_date", 20240101));
            service.SaveChangeAll(ActionCRUDType.Create, meta, ParamType.Default, ref result);
            Assert.NotEmpty(result.messages);
            Assert.Equal("", Rows.Emp("E2"));
        }
    }
}
