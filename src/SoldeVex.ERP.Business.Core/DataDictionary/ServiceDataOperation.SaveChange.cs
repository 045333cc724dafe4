/*
 * Applies a batch of deletions, updates and creations through the class's Delete, Update and
 * Create methods inside one database transaction, running the three steps in an order the caller
 * picks. Each step runs only when its input is present, and the messages each step returns are
 * gathered into one result. Those gathered messages decide the outcome: no messages leads to a
 * commit, any message leads to a rollback. On the normal path, the shared dbaccess object begins,
 * commits, rolls back and closes the transaction only when its enableTransaction flag is false. An
 * exception is not thrown on to the caller; it is turned into a single failure message.
 */
#region

using System;
using System.Collections.Generic;
using SoldeVex.ERP.Business.ICore;
using SoldeVex.ERP.Business.ICore.DataDictionary;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;

#endregion

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    public partial class ServiceDataOperation : Authentication, IDisposable, IServiceDataOperation, IMessageDictionary
    {
        #region "Dictionary Methods"

        /// <summary>
        /// The update step runs only when recordOriginalKey, recordNewKeys and updatedRows are all
        /// non-null and non-empty; if any one of them is missing, the step is skipped and no
        /// message says so. A sequenceAction value other than the five tested below runs no step at
        /// all, and the empty batch then takes the commit branch.
        /// </summary>
        public SolreraResult SaveChange(List<List<V_DataCollection>> recordCreate,
            List<List<V_DataCollection>> recordOriginalKey,
            List<List<V_DataCollection>> recordNewKeys,
            List<List<V_DataCollection>> updatedRows,
            List<List<V_DataCollection>> deletedKeys, SequenceAction sequenceAction, bool forceError)
        {
            var solreraResult = new SolreraResult();
            try
            {
                // Beginning the transaction here, and closing it in finally, both test the same
                // flag, so the two calls are always made as a pair.
                if (!dbaccess.enableTransaction)
                    dbaccess.BeginTransaction();

                // The list is created before any step runs, so each step below can append to it
                // without a null check.
                solreraResult.messages = new List<SolreraMessage>();
                List<SolreraMessage> solreraMessages;
                // Default shares the delete, update, create order with Delete_Update_Create. The
                // next block is a separate if rather than an else if, but neither of these two
                // values matches any of its conditions, so at most one order runs per call.
                if (sequenceAction == SequenceAction.Default ||
                    sequenceAction == SequenceAction.Delete_Update_Create)
                {
                    if (deletedKeys != null && deletedKeys.Count > 0)
                    {
                        solreraMessages = Delete(deletedKeys).messages;
                        // When forceError is true, a step's messages are dropped, and every step
                        // below does the same. The result then stays empty, so the commit branch
                        // is taken even if a step reported problems.
                        if (!forceError)
                            if (solreraMessages != null)
                                solreraResult.messages.AddRange(solreraMessages);
                    }
                    if (recordOriginalKey != null && recordOriginalKey.Count > 0 &&
                        recordNewKeys != null && recordNewKeys.Count > 0 && updatedRows != null &&
                        updatedRows.Count > 0)
                    {
                        solreraMessages = Update(recordOriginalKey, recordNewKeys, updatedRows).messages;
                        if (!forceError)
                            if (solreraMessages != null)
                                solreraResult.messages.AddRange(solreraMessages);
                    }
                    if (recordCreate != null && recordCreate.Count > 0)
                    {
                        solreraMessages = Create(recordCreate).messages;
                        if (!forceError)
                            if (solreraMessages != null)
                                solreraResult.messages.AddRange(solreraMessages);
                    }
                }
                // In this order updates run before deletes, so an update can still match rows that
                // the same batch deletes afterwards.
                if (sequenceAction == SequenceAction.Update_Delete_Create)
                {
                    if (recordOriginalKey != null && recordOriginalKey.Count > 0 &&
                        recordNewKeys != null && recordNewKeys.Count > 0 && updatedRows != null &&
                        updatedRows.Count > 0)
                    {
                        solreraMessages = Update(recordOriginalKey, recordNewKeys, updatedRows).messages;
                        if (!forceError)
                            if (solreraMessages != null)
                                solreraResult.messages.AddRange(solreraMessages);
                    }
                    if (deletedKeys != null && deletedKeys.Count > 0)
                    {
                        solreraMessages = Delete(deletedKeys).messages;
                        if (!forceError)
                            if (solreraMessages != null)
                                solreraResult.messages.AddRange(solreraMessages);
                    }
                    if (recordCreate != null && recordCreate.Count > 0)
                    {
                        solreraMessages = Create(recordCreate).messages;
                        if (!forceError)
                            if (solreraMessages != null)
                                solreraResult.messages.AddRange(solreraMessages);
                    }
                }
                else if (sequenceAction == SequenceAction.Delete_Create_Update)
                {
                    // Creates run before updates in this order, so updates in the same batch can
                    // match rows that were just created.
                    if (deletedKeys != null && deletedKeys.Count > 0)
                    {
                        solreraMessages = Delete(deletedKeys).messages;
                        if (!forceError)
                            if (solreraMessages != null)
                                solreraResult.messages.AddRange(solreraMessages);
                    }
                    if (recordCreate != null && recordCreate.Count > 0)
                    {
                        solreraMessages = Create(recordCreate).messages;
                        if (!forceError)
                            if (solreraMessages != null)
                                solreraResult.messages.AddRange(solreraMessages);
                    }
                    if (recordOriginalKey != null && recordOriginalKey.Count > 0 &&
                        recordNewKeys != null && recordNewKeys.Count > 0 && updatedRows != null &&
                        updatedRows.Count > 0)
                    {
                        solreraMessages = Update(recordOriginalKey, recordNewKeys, updatedRows).messages;
                        if (!forceError)
                            if (solreraMessages != null)
                                solreraResult.messages.AddRange(solreraMessages);
                    }
                }
                else if (sequenceAction == SequenceAction.Create_Update_Delete)
                {
                    // Deletes run last in this order, after the new and updated rows are in place.
                    if (recordCreate != null && recordCreate.Count > 0)
                    {
                        solreraMessages = Create(recordCreate).messages;
                        if (!forceError)
                            if (solreraMessages != null)
                                solreraResult.messages.AddRange(solreraMessages);
                    }
                    if (recordOriginalKey != null && recordOriginalKey.Count > 0 &&
                        recordNewKeys != null && recordNewKeys.Count > 0 && updatedRows != null &&
                        updatedRows.Count > 0)
                    {
                        solreraMessages = Update(recordOriginalKey, recordNewKeys, updatedRows).messages;
                        if (!forceError)
                            if (solreraMessages != null)
                                solreraResult.messages.AddRange(solreraMessages);
                    }
                    if (deletedKeys != null && deletedKeys.Count > 0)
                    {
                        solreraMessages = Delete(deletedKeys).messages;
                        if (!forceError)
                            if (solreraMessages != null)
                                solreraResult.messages.AddRange(solreraMessages);
                    }
                }

                // Any collected message, of whatever kind, rolls the whole batch back. For
                // example, if Delete returns one message and Create returns none, the count is 1
                // and the rollback branch is taken.
                if (solreraResult.messages == null || solreraResult.messages.Count == 0)
                {
                    if (!dbaccess.enableTransaction)
                        dbaccess.CommitTransaction();
                }
                else
                {
                    if (!dbaccess.enableTransaction)
                        dbaccess.RollBackTransaction();
                }
            }
            catch (Exception ex)
            {
                // Any messages collected before the exception are replaced by this single message
                // holding the exception text.
                var messages = new List<SolreraMessage>();
                messages.Add(new SolreraMessage { text = ex.Message });
                solreraResult.messages = messages;
                solreraResult.success = false;
                solreraResult.message.text = ex.Message;
                // This rollback runs only when enableTransaction is true, which is the opposite of
                // the test used in the try block.
                if (dbaccess.enableTransaction)
                    dbaccess.RollBackTransaction();
            }
            finally
            {
                // Finally runs on both the normal and the exception path, closing the transaction
                // under the same test that was used to begin it.
                if (!dbaccess.enableTransaction)
                    dbaccess.CloseTransaction();

            }
            // An empty messages list on return means the commit branch was taken. When forceError
            // is true, that can happen even though a step reported messages.
            return solreraResult;
        }

        #endregion "Dictionary Methods"
    }
}
