/*
 * Shapes the menu and shortcut trees: each node holds a list of children of its own type, so a
 * tree can be returned as a list of top nodes.
 */
using System.Collections.Generic;

namespace SoldeVex.ERP.Data.Contract.Core
{
    public class V_SolreraERPMenus
    {
        public string instance { get; set; }

        public string menu_id { get; set; }

        public string parent_menu_id { get; set; }

        public string controller_id { get; set; }

        public string type { get; set; }

        public string text { get; set; }

        public string iconCls { get; set; }

        /// <summary>
        /// Menus use bool for leaf and expanded, while V_SolreraERPShortcut marks folders with the
        /// string isFolder.
        /// </summary>
        public bool leaf { get; set; }

        public bool expanded { get; set; }

        /// <summary>
        /// Stays null unless set; nothing here builds it from parent_menu_id.
        /// </summary>
        public List<V_SolreraERPMenus> children { get; set; }
    }

    public class V_SolreraERPShortcut
    {
        public string menu_id { get; set; }

        public string name { get; set; }

        public string iconCls { get; set; }

        public string isFolder { get; set; }

        public string par_menu_id { get; set; }

        public string module { get; set; }

        public List<V_SolreraERPShortcut> children { get; set; }
    }
}
