/*
 * Writes an audit trail batch to the database by calling an insert stored procedure once per
 * audited column change, combining each row's fields with the batch-wide transaction, user and
 * entity values.
 */
using AuditTrail.Model;
using AuditTrail.Model.CustomModel;
using AuditTrail.DAL.IRepository;
using System;

namespace AuditTrail.DAL.Repository
{
    public class AuditTrailRepository : IAuditTrailRepository
    {
        /// <summary>
        /// TO Save The Audit Trail Data Information
        /// </summary>
        public void SaveAuditTrailData(AuditTrailSaveModel AuditTrailData)
        {
            try
            {
                using AuditDataEntities DBContext = new AuditDataEntities();
                // An empty AuditTrailEntities list issues no calls, and each item is sent as its
                // own procedure call.
                foreach (var item in AuditTrailData.AuditTrailEntities)
                {
                    // Empty strings for original value, new value and record ID are sent as null,
                    // so an added row with no prior value stores null rather than "".
                    DBContext.Usp_InsertAuditTrailTransaction(
                     item.SchemaName,
                     AuditTrailData.TransactionId,
                     AuditTrailData.UserId,
                     AuditTrailData.UserName,
                     item.TransactionTypeId,
                     item.TableName,
                     item.ColumnName,
                     string.IsNullOrEmpty(item.ColumnOrginValue) ? null : item.ColumnOrginValue,
                     string.IsNullOrEmpty(item.ColumnNewValue) ? null : item.ColumnNewValue,
                     string.IsNullOrEmpty(item.RecordID) ? null : item.RecordID,
                     item.TransactionDate,
                     AuditTrailData.EntityId);
                }
            }
            catch (System.Data.SqlClient.SqlException dbEx)
            {
                throw new Exception(dbEx.Message, dbEx.InnerException);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
    }
}
