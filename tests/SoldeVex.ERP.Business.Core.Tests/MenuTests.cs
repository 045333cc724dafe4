/*
 * Checks the menu queries of DevelopmentObjectService against a seeded database in which the admin
 * user reaches menus through roles and profiles. The constructor builds that graph, logs in once
 * and keeps the token, which every test passes back with instance 00000 and user admin. Menus come
 * back as trees, and the Tree helper flattens them to a string of ids, so one assertion checks
 * which menus appear, their order and their nesting.
 */
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ERP.Data.Contract.Core;
using Xunit;

namespace SoldeVex.ERP.Business.Core.Tests
{
    public class MenuTests
    {
        private readonly DevelopmentObjectService service = new DevelopmentObjectService();
        private readonly string token;

        public MenuTests()
        {
            TestDatabase.Create(seed: true);
            // Role ADM is active and OLD inactive; admin holds both, so anything reached only
            // through OLD must stay hidden.
            TestDatabase.Exec("INSERT INTO base_cust_role VALUES ('ADM', '1'), ('OLD', '0')");
            TestDatabase.Exec("INSERT INTO base_cust_profile VALUES ('PRF', '1'), ('OFF', '0'), ('RET', '1')");
            TestDatabase.Exec("INSERT INTO base_sys_user_role VALUES ('admin', 'ADM', '0'), ('admin', 'OLD', '0')");
            // Profile OFF is inactive although ADM links to it, and RET is active but hangs only
            // from the inactive role OLD.
            TestDatabase.Exec("INSERT INTO base_cust_role_profile VALUES ('ADM', 'PRF'), ('ADM', 'OFF'), ('OLD', 'RET')");
            // id, parent, seq, text, target, isfolder, menutype
            string[] menus =
            {
                "W1||2|Personnel|hr.folder|1|W", "W2|W1|2|Hire|hr.pa.hire|0|W", "W3|W1|1|Fire|hr.pa.fire|0|W",
                "W4|W1|3|Reports|hr.rep|1|W", "W5|W4|1|Headcount|hr.rep.count|0|W", "W0||1|Home|home|0|W",
                "WX||3|Hidden by profile|x|0|W", "WR||4|Hidden by role|x|0|W",
                "R1||1|Approvals|wf|1|R", "R2|R1|1|Leave|wf.leave|0|R", "R3|R1|2|Travel|wf.travel|0|R",
                "R4||2|Other|wf.other|1|R", "R5|R4|1|Claims|wf.claims|0|R", "R6||3|Overtime|wf.ot|0|R",
                "S1|DESK|1|Quick hire|hr.pa.hire|0|SWF"
            };
            foreach (string menu in menus)
            {
                string[] m = menu.Split('|');
                // An empty parent field becomes null, passed with its type stated because the
                // value itself carries none; seq sets the order siblings are expected in.
                TestDatabase.Exec("INSERT INTO base_cust_menu VALUES (@id, @parent, @seq, @text, @target, @folder, 'icon', '1', '100', '1', @type)",
                    new Data.Access.DBParameter("@id", m[0]), new Data.Access.DBParameter("@parent", typeof(string), m[1] == "" ? null : m[1]),
                    new Data.Access.DBParameter("@seq", int.Parse(m[2])), new Data.Access.DBParameter("@text", m[3]), new Data.Access.DBParameter("@target", m[4]),
                    new Data.Access.DBParameter("@folder", m[5]), new Data.Access.DBParameter("@type", m[6]));
                // Every menu goes to the reachable profile PRF except WX, behind the inactive
                // profile, and WR, behind the inactive role, so both must be missing from the
                // trees.
                string profile = m[0] == "WX" ? "OFF" : m[0] == "WR" ? "RET" : "PRF";
                TestDatabase.Exec("INSERT INTO base_cust_profile_menu VALUES (@profile, @id)", new Data.Access.DBParameter("@profile", profile), new Data.Access.DBParameter("@id", m[0]));
            }
            // Only R2 and R6 are listed for mass approval, so that tree keeps R1 as the parent of
            // R2 and drops R4, whose only child R5 is not listed.
            TestDatabase.Exec("INSERT INTO core_wf_cust_mass_approval VALUES ('100', '00000', 'R2'), ('100', '00000', 'R6')");
            token = service.Login("admin", "admin").Token;
        }

        private static string Tree(IEnumerable<V_SolreraERPMenus> menus)
        {
            // Folders print as id(children) and leaves as the bare id; a folder whose children
            // list is null prints as empty parentheses.
            return string.Join(",", menus.Select(m => m.menu_id + (m.leaf ? "" : "(" + Tree(m.children ?? new List<V_SolreraERPMenus>()) + ")")));
        }

        [Fact]
        public void GetMenuERP_NestsTheMenusThatTheUserReachesInSeqOrder()
        {
            SolreraResult result = new SolreraResult();
            List<V_SolreraERPMenus> menus = service.GetMenuERP("00000", "admin", token, ref result);

            Assert.True(result.success);
            // Siblings sort by seq, not id: W0 (seq 1) comes before W1 (seq 2), and inside W1 the
            // order is W3, W2, W4 for seq 1, 2, 3.
            Assert.Equal("W0,W1(W3,W2,W4(W5))", Tree(menus));
            // A leaf comes back with type proc and keeps its parent id, with its target as
            // controller_id; a folder such as W4 comes back as proc_group.
            Assert.Equal(new[] { "Fire", "proc", "W1", "hr.pa.fire" }, new[] { menus[1].children[0].text, menus[1].children[0].type, menus[1].children[0].parent_menu_id, menus[1].children[0].controller_id });
            Assert.Equal("proc_group", menus[1].children[2].type);
        }

        [Fact]
        public void GetMenuInboxRequestAndMassApproval_GiveTheRequestMenus()
        {
            SolreraResult result = new SolreraResult();
            // The inbox request tree holds every reached R-type menu, including R4, whose child
            // has no mass-approval row.
            Assert.Equal("R1(R2,R3),R4(R5),R6", Tree(service.GetMenuInboxRequest("00000", "admin", token, ref result)));
            Assert.Equal("R1(R2),R6", Tree(service.GetMenuMassApproval("00000", "admin", token, ref result)));
            Assert.True(result.success);
        }

        [Fact]
        public void GetMenuShortcut_GivesTheWorkflowShortcutsUnderAParent()
        {
            SolreraResult result = new SolreraResult();
            // Only S1 has type SWF and parent DESK; its target hr.pa.hire is expected back as the
            // module program-hr-pa-hire.
            V_SolreraERPShortcut shortcut = Assert.Single(service.GetMenuShortcut("00000", "admin", "DESK", token, ref result));
            Assert.Equal(new[] { "S1", "Quick hire", "0", "DESK", "program-hr-pa-hire" }, new[] { shortcut.menu_id, shortcut.name, shortcut.isFolder, shortcut.par_menu_id, shortcut.module });
        }

        [Fact]
        public void Menus_RefuseAnUnknownToken()
        {
            SolreraResult result = new SolreraResult();
            // An unknown token yields an empty list rather than null, with success false and the
            // token repeated in the message.
            Assert.Empty(service.GetMenuERP("00000", "admin", "bad-token", ref result));
            Assert.False(result.success);
            Assert.Contains("bad-token", result.message.text);
        }
    }
}
