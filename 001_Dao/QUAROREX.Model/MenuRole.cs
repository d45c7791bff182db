/*
 * Groups menus and users: Menus mirrors Menu.MenuRoles and Users mirrors User.MenuRoles, but each
 * side is its own list, so an entry added on one side does not appear on the other.
 */
using System.Collections.Generic;

namespace QUAROREX.Model
{
    public class MenuRole
    {
        public virtual int ID { get; set; }
        public virtual bool DelFlag { get; set; }
        public virtual string Name { get; set; }
        public virtual string description { get; set; }
        public virtual string Remarks { get; set; }
        public virtual IList<Menu> Menus { get; set; } = new List<Menu>();
        public virtual IList<User> Users { get; set; } = new List<User>();

        public MenuRole() { }
        public MenuRole(string name) { Name = name; }
    }
}
