/*
 * Holds one line of a diagram: its key, name and type, with from_ and to_ kept as strings rather
 * than object references.
 */
namespace QUAROREX.Model
{
    public class Line
    {
        public virtual int ID { get; set; }
        public virtual bool DelFlag { get; set; }
        public virtual string key_ { get; set; }
        public virtual string name { get; set; }
        public virtual string type { get; set; }
        public virtual string from_ { get; set; }
        public virtual string to_ { get; set; }
    }
}
