/*
 * Logs users in against base_sys_user and keeps the sessions it opens in a static dictionary keyed
 * by a random token. Login encrypts the given password with SolreraCryptography so that it can be
 * matched to the stored value inside the SQL query, then stores a SessionDataContract under a new
 * GUID token. ValidateToken, GetSession and RemoveSession all read or change that same dictionary,
 * so a token issued through one Authentication instance works through any other in the same
 * process, and every session is lost when the process ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using SoldeVex.Core.Security.Cryptography;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core;

namespace SoldeVex.ERP.Business.Core
{
    /// <summary>
    /// Database log-in and the sessions it opens (process-wide, by token).
    /// </summary>
    public class Authentication
    {
        /// <summary>
        /// Only RemoveSession takes entries out, so a session lasts until it is removed or the
        /// process ends.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SessionDataContract> Sessions = new ConcurrentDictionary<string, SessionDataContract>();

        private readonly DbAccess database;

        public Authentication()
            : this(new DbAccess())
        {
        }

        public Authentication(DbAccess _database)
        {
            database = _database;
        }

        /// <summary>
        /// The user whose stored password is the encrypted one given, with a new session token; null otherwise.
        /// </summary>
        public V_Authentication Login(string userid, string password)
        {
            DBParameter[] dbParameters = new DBParameter[]
            {
                new DBParameter() { ParameterName = "@user_id", DbType = DbType.String, Value = userid },
                new DBParameter() { ParameterName = "@password", DbType = DbType.String, Value = new SolreraCryptography().Encrypt(password ?? string.Empty) }
            };
            DBParameter[] returnParameter = new DBParameter[] { };
            string msg = string.Empty;
            // This overload runs outside any transaction on a connection of its own; a database
            // error sets msg and propagates as an exception.
            List<Dictionary<string, object>> users = database.ExecuteToDictionary(dbParameters, ref returnParameter,
                "SELECT user_id,format_name,instance FROM base_sys_user WITH(NOLOCK) WHERE user_id = @user_id AND password = @password", ref msg);
            if (users.Count == 0)
                return null;

            // When several rows match, only the first is used; a NULL column arrives as
            // DBNull.Value, whose ToString gives an empty string.
            Dictionary<string, object> user = users.First();
            SessionDataContract session = new SessionDataContract()
            {
                UserID = user["user_id"].ToString(),
                FullName = user["format_name"].ToString(),
                Landscape = user["instance"].ToString()
            };
            // Format "N" gives 32 hexadecimal digits without hyphens.
            string token = Guid.NewGuid().ToString("N");
            Sessions[token] = session;
            return new V_Authentication() { UserID = session.UserID, FullName = session.FullName, Landscape = session.Landscape, Token = token };
        }

        public virtual void ValidateToken(string hasKey)
        {
            // Null is checked first because ConcurrentDictionary.ContainsKey throws
            // ArgumentNullException on a null key.
            if (hasKey == null || !Sessions.ContainsKey(hasKey))
                throw new FaultException("Invalid token: " + hasKey);
        }

        public virtual SessionDataContract GetSession(string token)
        {
            // An unknown or null token throws FaultException here, before the indexer could throw
            // KeyNotFoundException.
            ValidateToken(token);
            return Sessions[token];
        }

        public virtual void RemoveSession(string token)
        {
            SessionDataContract removed;
            // Null becomes the empty string because TryRemove throws on a null key; removing an
            // unknown token does nothing.
            Sessions.TryRemove(token ?? string.Empty, out removed);
        }
    }
}
