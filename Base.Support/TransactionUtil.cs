/*
 * Builds a TransactionScope whose timeout comes from configuration, so database work can be
 * wrapped in one transaction.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Transactions;

namespace Base.Support
{
    public static class TransactionUtil
    {
        public static TransactionScope GetTransactionScope(IConfiguration iConfig)
        {
            // Reads AppSetting:transactionTimeOut as whole minutes, so "5" gives a five-minute
            // timeout. A missing or non-integer value makes Int32.Parse throw.
            int transactionTimeOut = Int32.Parse(iConfig.GetSection("AppSetting").GetSection("transactionTimeOut").Value);
            TransactionOptions transactionOptions = new TransactionOptions
            {
                IsolationLevel = IsolationLevel.ReadCommitted,
                Timeout = TimeSpan.FromMinutes(transactionTimeOut)
            };
            // Required joins an ambient transaction if one exists. Enabled async flow keeps the
            // transaction with the code across await points. The caller must call Complete and
            // then dispose the scope.
            return new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled);
        }
    }
}
