/*
 * Writes login attempts to the database through a queue that survives until the database is
 * usable. LogAttempt adds the entry to the queue and then calls CatchUp. CatchUp does nothing
 * until DatabaseInitialised reports true. After that it tries every queued entry and removes only
 * the entries that were written. When an entry fails with a SqlException, it is logged and kept
 * for the next CatchUp.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Connect.Infrastructure.Logging
{
    public class LoginAttemptLogger:ILoginAttemptLogger
    {
        private readonly ILoginAttemptLogRepository loginAttemptLogRepository;
        private readonly IStaffUserRepository staffUserRepository;
        private readonly List<LoginAttemptLogParameters> logQueue=new List<LoginAttemptLogParameters>();
        /// <summary>
        /// Defaults to the static DatabaseInitialiser flag. The delegate can be swapped for another
        /// readiness check.
        /// </summary>
        public Func<bool> DatabaseInitialised { get; set; }=()=>DatabaseInitialiser.Initialised;

        public LoginAttemptLogger(ILoginAttemptLogRepository loginAttemptLogRepository, IStaffUserRepository staffUserRepository)
        {
            this.loginAttemptLogRepository = loginAttemptLogRepository ?? throw new ArgumentNullException(nameof(loginAttemptLogRepository));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
        }

        public void LogAttempt(LoginAttemptLogParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            // The entry is queued before anything is written, so a null result from
            // DatabaseInitialised does not lose it.
            logQueue.Add(parameters);
            CatchUp();
        }

        public void CatchUp()
        {
            if (!DatabaseInitialised())
            {
                return;
            }
            // Walking from the end means RemoveAt never shifts an index not yet visited, and
            // entries are written newest first. Example: for the queue [A, B, C] where only B
            // throws SqlException, the queue ends as [B]. Exceptions other than SqlException
            // propagate and leave the unvisited entries queued.
            for (var i = logQueue.Count - 1; i >= 0; i--)
            {
                var item = logQueue[i];
                if (LogEntry(item))
                {
                    logQueue.RemoveAt(i);
                }
            }
        }

        private bool LogEntry(LoginAttemptLogParameters entry)
        {
            try
            {
                var user = staffUserRepository.Get(entry.StaffUserId, false);
                // An unknown user is still logged, with an empty user name. The fixed source name
                // marks these entries as coming from this application.
                loginAttemptLogRepository.Log("silhouette_connect", entry.Reason, user?.UserName??string.Empty,entry.StaffUserId,entry.DateOccurred);
                return true;
            }
            catch (SqlException)
            {
                Log.InfoFormat("Failed to log login attempt for user '{0}'", entry.StaffUserId);
                return false;
            }
        }
    }
}
