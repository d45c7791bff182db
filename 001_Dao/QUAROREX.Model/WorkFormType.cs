/*
 * Holds a named form type whose WorkForms list starts empty; with no parameterized constructor,
 * Name is set after creation.
 */
using System.Collections.Generic;

namespace QUAROREX.Model
{
    public class WorkFormType
    {
        public virtual int ID { get; set; }
        public virtual bool DelFlag { get; set; }
        public virtual string Name { get; set; }
        public virtual string description { get; set; }
        public virtual string Remarks { get; set; }
        public virtual IList<WorkForm> WorkForms { get; set; } = new List<WorkForm>();
    }
}
