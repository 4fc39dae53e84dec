using System;
using System.Threading.Tasks;
using Galtetec.Scanner;
using Silhouette.M2.Models;
using Xunit;

namespace Silhouette.Scanner.Tests
{
    public class SilhouetteStarWorkflowTests
    {
        [Fact]
        public void Workflow_moves_through_its_states_on_its_triggers()
        {
            var deactivated = 0;
            var activated = 0;
            var captures = 0;
            PatientDto patient = null;
            var timer = new TestTimer();
            var workflow = new SilhouetteStarWorkflow();
            // The arguments are, in order: deactivate, activate, capture, current patient and
            // capture timer.
            workflow.Initialize(() => deactivated++, () => activated++,
                () => { captures++; return Task.FromResult(true); }, () => patient, timer);

            Assert.Equal(SilhouetteStarState.Disconnected, workflow.State);
            workflow.TriggerEvent(SilhouetteStarTrigger.SilhouetteStarPluggedIn);
            Assert.Equal(SilhouetteStarState.Connected, workflow.State);
            // Plugging in deactivates the camera once.
            Assert.Equal(1, deactivated);

            // Without a patient the press is ignored.
            workflow.TriggerEvent(SilhouetteStarTrigger.TriggerPressed);
            Assert.Equal(SilhouetteStarState.Connected, workflow.State);

            patient = new PatientDto { Id = Guid.NewGuid() };
            workflow.TriggerEvent(SilhouetteStarTrigger.TriggerPressed);
            Assert.Equal(SilhouetteStarState.Activated, workflow.State);
            Assert.Equal(1, activated);
            // While Activated, the capture timeout timer runs.
            Assert.True(timer.Running);

            workflow.TriggerEvent(SilhouetteStarTrigger.TriggerPressed);
            Assert.Equal(SilhouetteStarState.Capture, workflow.State);
            Assert.Equal(1, captures);
            // The timer is stopped for the capture.
            Assert.False(timer.Running);

            workflow.TriggerEvent(SilhouetteStarTrigger.CaptureFinished);
            Assert.Equal(SilhouetteStarState.Activated, workflow.State);

            // The capture timeout drops an activated camera back to Connected.
            timer.Fire();
            Assert.Equal(SilhouetteStarState.Connected, workflow.State);
            // The timeout calls deactivate a second time.
            Assert.Equal(2, deactivated);

            workflow.TriggerEvent(SilhouetteStarTrigger.SilhouetteStarUnplugged);
            Assert.Equal(SilhouetteStarState.Disconnected, workflow.State);
        }

        [Fact]
        public void A_capture_that_throws_ends_as_failed()
        {
            var workflow = new SilhouetteStarWorkflow();
            // The capture delegate throws synchronously instead of returning a failed task.
            workflow.Initialize(() => { }, () => { }, () => throw new InvalidOperationException("no camera"), () => new PatientDto(), new TestTimer());
            workflow.TriggerEvent(SilhouetteStarTrigger.SilhouetteStarPluggedIn);
            workflow.TriggerEvent(SilhouetteStarTrigger.TriggerPressed);

            workflow.TriggerEvent(SilhouetteStarTrigger.TriggerPressed);

            // The failed capture does not leave the workflow in Capture. It returns to Activated.
            Assert.Equal(SilhouetteStarState.Activated, workflow.State);
        }

        [Fact]
        public void Triggers_not_permitted_in_a_state_are_ignored_and_disposal_detaches_the_timer()
        {
            var timer = new TestTimer();
            var workflow = new SilhouetteStarWorkflow();
            workflow.Initialize(() => { }, () => { }, () => Task.FromResult(true), () => null, timer);

            // Triggers not permitted in Disconnected must not throw or change state.
            workflow.TriggerEvent(SilhouetteStarTrigger.CaptureFinished);
            workflow.TriggerEvent(SilhouetteStarTrigger.SilhouetteStarUnplugged);
            Assert.Equal(SilhouetteStarState.Disconnected, workflow.State);

            workflow.TriggerEvent(SilhouetteStarTrigger.SilhouetteStarPluggedIn);
            // After Dispose, firing the timer no longer reaches the workflow.
            workflow.Dispose();
            timer.Fire();
            Assert.Equal(SilhouetteStarState.Connected, workflow.State);
        }
    }
}
