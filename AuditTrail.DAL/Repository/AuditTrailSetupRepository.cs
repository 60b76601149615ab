/*
 * Loads the audit setup: every table column whose table is linked to at least one of the given
 * schema names.
 */
using AuditTrail.Model;
using AuditTrail.DAL.IRepository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AuditTrail.DAL.Repository
{
    public class AuditTrailSetupRepository : IAuditTrailSetupRepository
    {
        public List<TableColumn> GetAuditTrailSetupBySchemaNameList(List<string> SchemaNameList)
        {
            AuditDataEntities DBContext = new AuditDataEntities();
            try
            {
                // LINQ to Entities translates Any and Contains to SQL, so the filtering runs in
                // the database, and an empty name list matches no columns.
                List<TableColumn> tableList = (from x in DBContext.TableColumns 
                                             where x.Table.SchemaTables.Any(s => SchemaNameList.Contains(s.Schema.SchemaName))                                                          
                                             select x).ToList();
                return tableList;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
    }
}
