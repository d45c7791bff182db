// Stand-in for Spring.NET's Spring.Data.NHibernate.HibernateTemplate (Spring.NET is not served here).
// Only the members the DAOs call. It works on the session factory's current session (bound to each
// request by Global.asax) and flushes after each write, as Spring's template does outside a transaction.
using System;
using System.Collections;
using NHibernate;

namespace Spring.Data.NHibernate
{
    public class HibernateTemplate
    {
        public ISessionFactory SessionFactory { get; set; }

        private ISession Session { get { return SessionFactory.GetCurrentSession(); } }

        private T Flushed<T>(T result)
        {
            Session.Flush();
            return result;
        }

        public object Save(object entity) { return Flushed(Session.Save(entity)); }

        public object Get(Type type, object id) { return Session.Get(type, id); }

        public object Load(Type type, object id) { return Session.Load(type, id); }

        public object Merge(object entity) { return Flushed(Session.Merge(entity)); }

        public void Update(object entity) { Session.Update(entity); Session.Flush(); }

        public void Delete(object entity) { Session.Delete(entity); Session.Flush(); }

        public void SaveOrUpdate(object entity) { Session.SaveOrUpdate(entity); Session.Flush(); }

        /// <summary>HQL query with positional '?' parameters.</summary>
        public IList Find(string hql, params object[] values)
        {
            IQuery query = Session.CreateQuery(hql);
            for (int i = 0; i < values.Length; i++)
            {
                query.SetParameter(i, values[i]);
            }
            return query.List();
        }
    }
}
