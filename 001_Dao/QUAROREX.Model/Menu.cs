/*
 * Models a menu tree with a url per entry: PID and parent both name the parent without being
 * synced here, and Menu.MenuRoles pairs with MenuRole.Menus, though adding to one list leaves the
 * other unchanged.
 */
using System.Collections.Generic;

namespace QUAROREX.Model
{
    public class Menu
    {
        public virtual int ID { get; set; }
        public virtual bool DelFlag { get; set; }
        public virtual string Name { get; set; }
        public virtual string description { get; set; }
        public virtual string Remarks { get; set; }
        public virtual string url { get; set; }
        public virtual int PID { get; set; }
        public virtual Menu parent { get; set; }
        public virtual IList<Menu> children { get; set; } = new List<Menu>();
        public virtual IList<MenuRole> MenuRoles { get; set; } = new List<MenuRole>();

        public Menu() { }
        public Menu(string name) { Name = name; }
    }
}
