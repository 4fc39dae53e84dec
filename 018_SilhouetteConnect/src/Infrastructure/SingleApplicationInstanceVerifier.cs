using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Silhouette.Connect.Infrastructure
{
    public sealed class SingleApplicationInstanceVerifier : IDisposable
    {
        private const string GlobalMutexName = @"Global\GALTETECMedicalSilhouetteConnect";
        private const string LocalMutexName = @"Local\GALTETECMedicalSilhouetteConnect";

        private readonly Mutex globalMutex;
        private readonly Mutex localMutex;
        private readonly bool ownsGlobalMutex;
        private readonly bool ownsLocalMutex;

        public SingleApplicationInstanceVerifier()
        {
            // First try to acquire the local mutex. This mutex will be removed when the interactive session is closed
            try
            {
                // Passing true asks for initial ownership; created is true only when this call
                // made the mutex, and only then is it owned.
                this.localMutex = new Mutex(true, LocalMutexName, out bool created);
                this.ownsLocalMutex = created;
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Error requesting local mutex: '{0}'", e.Message);
                // If creating the local mutex fails, the state reads as the current user already
                // running.
                this.ownsLocalMutex = false;
            }

            // Then try to acquire the global mutex if we got the local one. This mutex will remain after the interactive session is closed.
            //  => No other instances should be possible if this mutex exists (even if the session is recreated in the future).
            if (this.ownsLocalMutex)
            {
                try
                {
                    var mutexSecurity = CreateMutexSecurity();
                    // The global mutex is only attempted after the local one is owned, so a second
                    // copy in the same session never touches it.
                    this.globalMutex = new Mutex(true, GlobalMutexName, out bool created, mutexSecurity);
                    this.ownsGlobalMutex = created;
                }
                catch (Exception e)
                {
                    Log.ErrorFormat("Error requesting global mutex: '{0}'", e.Message);
                    this.ownsGlobalMutex = false;
                }
            }
        }

        /// <summary>
        /// Check if another instance of the application is running
        /// </summary>
        public SingleApplicationInstanceState RunState
        {
            get
            {
                // Both owned means no other copy runs here or in any other session.
                if (this.ownsLocalMutex && this.ownsGlobalMutex)
                {
                    return SingleApplicationInstanceState.OnlyInstance;
                }
                // Losing the local mutex means this session already has a copy running.
                if (!this.ownsLocalMutex)
                {
                    return SingleApplicationInstanceState.CurrentUserIsRunningSilhouetteConnect;
                }

                // Local owned but global not owned, or its creation failed, is reported as another
                // user's session holding the application.
                return SingleApplicationInstanceState.AnotherUserIsRunningSilhouetteConnect;
            }
        }

        /// <summary>
        /// The local mutex is released before the global one; each is released only if this
        /// instance created it.
        /// </summary>
        public void Dispose()
        {
            this.DisposeLocalMutex();
            this.DisposeGlobalMutex();
        }

        private void DisposeGlobalMutex()
        {
            if (this.globalMutex != null)
            {
                if (this.ownsGlobalMutex)
                {
                    // ReleaseMutex must run on the thread that took ownership, so Dispose should
                    // be called from the constructing thread.
                    this.globalMutex.ReleaseMutex();
                }

                this.globalMutex.Dispose();
            }
        }

        private void DisposeLocalMutex()
        {
            if (this.localMutex != null)
            {
                if (this.ownsLocalMutex)
                {
                    this.localMutex.ReleaseMutex();
                }

                this.localMutex.Dispose();
            }
        }

        // Create access control setting - 
        // so all user account(include Networkservice account) can synchronize with the global mutex.
        // (normal user account can't access to a mutex which is created by service account by default)
        private static MutexSecurity CreateMutexSecurity()
        {
            var mutexSecurity = new MutexSecurity();
            var allowEveryoneRule =
                new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                                    MutexRights.FullControl, AccessControlType.Allow);
            mutexSecurity.AddAccessRule(allowEveryoneRule);
            return mutexSecurity;
        }
    }
}
