/*
 * Holds one area's key, name and color text plus its left, top, width and height as doubles;
 * strings start null and numbers at zero.
 */
namespace QUAROREX.Model
{
    public class Area
    {
        public virtual int ID { get; set; }
        public virtual bool DelFlag { get; set; }
        public virtual string key_ { get; set; }
        public virtual string name { get; set; }
        public virtual string color { get; set; }
        public virtual double left_ { get; set; }
        public virtual double top_ { get; set; }
        public virtual double width { get; set; }
        public virtual double height { get; set; }
    }
}
