using Silhouette.Connect.Infrastructure;
using Xunit;

namespace Silhouette.Connect.Tests
{
    /// <summary>
    /// Program keeps a SingleApplicationInstanceVerifier for its whole run; a start that finds one already held
    /// does not start up (Mono shares named mutexes only within one process, so both starts are made here).
    /// </summary>
    public class SingleInstanceTests
    {
        [Fact]
        public void Second_start_while_one_runs_is_told_the_current_user_is_running_it_and_a_start_after_exit_runs()
        {
            using (var running = new SingleApplicationInstanceVerifier())
            {
                Assert.Equal(SingleApplicationInstanceState.OnlyInstance, running.RunState);

                using (var second = new SingleApplicationInstanceVerifier())
                {
                    Assert.Equal(SingleApplicationInstanceState.CurrentUserIsRunningSilhouetteConnect, second.RunState);
                }

                // The refused start must not release the running one's hold.
                using (var third = new SingleApplicationInstanceVerifier())
                {
                    Assert.Equal(SingleApplicationInstanceState.CurrentUserIsRunningSilhouetteConnect, third.RunState);
                }
            }

            using (var afterExit = new SingleApplicationInstanceVerifier())
            {
                Assert.Equal(SingleApplicationInstanceState.OnlyInstance, afterExit.RunState);
            }
        }
    }
}
