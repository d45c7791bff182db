/*
 * Models a user with LoginCode, Password and a string UserID distinct from the integer ID;
 * station, position and department each appear as an int ID and a reference that nothing here
 * keeps equal, and MenuRoles starts empty and pairs with MenuRole.Users without syncing.
 */
using System.Collections.Generic;

namespace QUAROREX.Model
{
    public class User
    {
        public virtual int ID { get; set; }
        public virtual bool DelFlag { get; set; }
        public virtual string Name { get; set; }
        public virtual string description { get; set; }
        public virtual string Remarks { get; set; }
        public virtual string LoginCode { get; set; }
        public virtual string Password { get; set; }
        public virtual string UserID { get; set; }
        public virtual int StationID { get; set; }
        public virtual int PositionsID { get; set; }
        public virtual int DepartmentID { get; set; }
        public virtual Station Station { get; set; }
        public virtual Positions Positions { get; set; }
        public virtual Department Department { get; set; }
        public virtual IList<MenuRole> MenuRoles { get; set; } = new List<MenuRole>();

        public User() { }
        public User(string name) { Name = name; }
    }
}
