/*
 * Runs SQL against the database named by configuration, either on a new connection for each call
 * or on a single transaction that BeginTransaction opens and CommitTransaction,
 * RollBackTransaction or CloseTransaction end. Every public query method goes through Execute,
 * which builds the command and its parameters, chooses the connection, and disposes any connection
 * it opened itself unless the result is a reader. ExecuteToDataTable and ExecuteToDictionary read
 * every row from ExecuteReader and then dispose the reader, which also closes a connection of its
 * own. The transaction fields belong to each instance, so a transaction covers only calls on the
 * same DbAccess that pass useTransaction true.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace SoldeVex.ERP.Data.Access
{
    /// <summary>
    /// Plain ADO.NET access to the database that the configuration names: the connection string
    /// "SoldeVexERP" and its provider (System.Data.SqlClient in production).
    /// </summary>
    public class DbAccess
    {
        private const string ConnectionName = "SoldeVexERP";

        /// <summary>
        /// Set by a caller that owns an outer transaction; DbAccess never sets it itself.
        /// </summary>
        public bool enableTransaction;

        /// <summary>
        /// Both are null when no transaction is open; BeginTransaction sets them together and
        /// CloseTransaction clears them together.
        /// </summary>
        private DbConnection connection;
        private DbTransaction transaction;

        /// <summary>
        /// The connection is opened before it is returned, so commands and transactions can be
        /// started on it at once; the provider comes from the providerName of the connection-string
        /// entry.
        /// </summary>
        private static DbConnection CreateConnection()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ConnectionName];
            if (settings == null)
                throw new ConfigurationErrorsException("Connection string '" + ConnectionName + "' is not configured.");
            DbConnection con = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            con.ConnectionString = settings.ConnectionString;
            con.Open();
            return con;
        }

        public void BeginTransaction()
        {
            // A second call while a transaction is open is ignored and keeps the existing
            // transaction.
            if (transaction != null)
                return;
            // The connection has to exist and be open before a transaction can begin on it.
            connection = CreateConnection();
            transaction = connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            // With no open transaction, a commit does nothing instead of throwing.
            if (transaction == null)
                return;
            transaction.Commit();
            // Clearing both fields after the commit makes the next BeginTransaction start on a new
            // connection.
            CloseTransaction();
        }

        public void RollBackTransaction()
        {
            if (transaction == null)
                return;
            transaction.Rollback();
            CloseTransaction();
        }

        /// <summary>
        /// Disposes without committing; with SqlClient, disposing an uncommitted transaction rolls
        /// it back. Calling it again does nothing.
        /// </summary>
        public void CloseTransaction()
        {
            if (transaction != null)
                transaction.Dispose();
            if (connection != null)
                connection.Dispose();
            transaction = null;
            connection = null;
        }

        /// <summary>
        /// Runs the work on the open transaction when asked and one is open, otherwise on a connection of its own.
        /// On a database error the error text is set and the error rethrown.
        /// </summary>
        private T Execute<T>(DBParameter[] inParameters, bool useTransaction, string sql, ref string error, Func<DbCommand, T> work, bool keepOpen = false)
        {
            // own is false only when the caller asks for the transaction and one is open.
            // useTransaction true with no transaction open runs on a new connection, and
            // useTransaction false after BeginTransaction runs outside that transaction.
            bool own = !(useTransaction && transaction != null);
            DbConnection con = null;
            try
            {
                con = own ? CreateConnection() : connection;
                T result;
                using (DbCommand command = con.CreateCommand())
                {
                    command.CommandText = sql;
                    // A command on a connection that has an open transaction must be enlisted in
                    // it, or providers such as SqlClient throw.
                    if (!own)
                        command.Transaction = transaction;
                    foreach (DBParameter p in inParameters ?? new DBParameter[0])
                    {
                        DbParameter parameter = command.CreateParameter();
                        // Adds a missing '@' prefix, so "user_id" becomes "@user_id"; a null name
                        // throws here and reaches the catch below.
                        parameter.ParameterName = p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName;
                        parameter.DbType = p.DbType;
                        // A null Value is treated by providers as a missing parameter, so null is
                        // sent as DBNull.Value.
                        parameter.Value = p.Value ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                    }
                    result = work(command);
                }
                // Only ExecuteReader passes keepOpen; its reader closes that connection through
                // CommandBehavior.CloseConnection when it is disposed.
                if (own && !keepOpen)
                    con.Dispose();
                return result;
            }
            catch (Exception ex)
            {
                // On failure, a connection this call opened is disposed even for ExecuteReader,
                // because no reader was handed out; the transaction's connection stays with the
                // transaction.
                if (own && con != null)
                    con.Dispose();
                // The message is stored and the original exception is rethrown with its stack, so
                // callers learn of a failure from the exception.
                error = ex.Message;
                throw;
            }
        }

        public object ExecuteScalar(DBParameter[] inParameters, ref DBParameter[] outParameters, bool useTransaction, string sql, ref string error)
        {
            // Returns the first column of the first row, or null when the query returns no rows.
            return Execute(inParameters, useTransaction, sql, ref error, c => c.ExecuteScalar());
        }

        public string GetScalarData(string sql, DBParameter[] inParameters, out DBParameter[] outParameters)
        {
            outParameters = new DBParameter[0];
            string error = string.Empty;
            object value = ExecuteScalar(inParameters, ref outParameters, false, sql, ref error);
            // Runs outside any transaction; both no row and a database NULL give null, and other
            // values use ToString in the current culture.
            return value == null || value == DBNull.Value ? null : value.ToString();
        }

        public int ExecuteNonQuery(DBParameter[] inParameters, ref DBParameter[] outParameters, bool useTransaction, string sql, ref string error)
        {
            return Execute(inParameters, useTransaction, sql, ref error, c => c.ExecuteNonQuery());
        }

        public IDataReader ExecuteReader(DBParameter[] inParameters, ref DBParameter[] outParameters, bool useTransaction, string sql, ref string error)
        {
            return Execute(inParameters, useTransaction, sql, ref error,
                c => c.ExecuteReader(c.Transaction == null ? CommandBehavior.CloseConnection : CommandBehavior.Default), true);
        }

        public DataTable ExecuteToDataTable(DBParameter[] inParameters, ref DBParameter[] outParameters, bool useTransaction, string sql, ref string error)
        {
            DataTable table = new DataTable();
            // DataTable.Load reads every row before the reader is disposed.
            using (IDataReader reader = ExecuteReader(inParameters, ref outParameters, useTransaction, sql, ref error))
                table.Load(reader);
            return table;
        }

        public List<Dictionary<string, object>> ExecuteToDictionary(DBParameter[] inParameters, ref DBParameter[] outParameters, string sql, ref string error)
        {
            // Always runs outside any transaction.
            return ExecuteToDictionary(inParameters, ref outParameters, false, sql, ref error);
        }

        public List<Dictionary<string, object>> ExecuteToDictionary(DBParameter[] inParameters, ref DBParameter[] outParameters, bool useTransaction, string sql, ref string error)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (IDataReader reader = ExecuteReader(inParameters, ref outParameters, useTransaction, sql, ref error))
            {
                while (reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[reader.GetName(i)] = reader.GetValue(i);
                    rows.Add(row);
                }
            }
            return rows;
        }
    }
}
