/*
 * Singleton manager for stored XsdSchema rows, created on first read of Instance.
 * GetXsdSchemaByFileName finds a schema by its exact file name, returns null when none matches,
 * and closes the session in finally.
 */
using System;
using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    public class XsdSchemaManager : OrmModelManager<XsdSchema>, IXsdSchemaManager
    {
        public static XsdSchemaManager Instance
        {
            get
            {
                return Nested.XsdSchemaManager;
            }
        }

        private class Nested
        {
            internal static readonly XsdSchemaManager XsdSchemaManager = new XsdSchemaManager();
        }

        public override Type getModelClass()
        {
            return typeof(XsdSchema);
        }

        public XsdSchema GetXsdSchemaByFileName(string name)
        {
            try
            {
                return SessionManager.GetSession()
                    .CreateQuery("FROM XsdSchema AS schema WHERE schema.FileName = :name")
                    .SetParameter("name", name)
                    .UniqueResult<XsdSchema>();
            }
            finally
            {
                SessionManager.CloseSession();
            }
        }
    }
}
