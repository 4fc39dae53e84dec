using System;
using System.Windows.Forms;
using Silhouette.Connect.Outgoing;
using Xunit;

namespace Silhouette.Connect.Tests
{
    /// <summary>
    /// When another user runs the program, Program shows this view in a shell built without the container; it
    /// reads its texts and images from the program's resources and can only exit.
    /// </summary>
    public class ApplicationInUseViewTests
    {
        [Fact]
        public void In_use_view_is_built_from_the_resources_and_its_only_button_exits()
        {
            var shell = new RecordingShell();
            UiThread.Run(() =>
            {
                using (var view = new ApplicationInUseView())
                {
                    view.Shell = shell;

                    Assert.Equal("SilhouetteConnect", view.Title);
                    Assert.False(view.RequiresExitConfirmation);
                    Assert.Same(view.AcceptButton, view.CancelButton);
                    var exit = Assert.IsAssignableFrom<Button>(view.AcceptButton);
                    Assert.NotNull(exit.Image);

                    view.AcceptButton.PerformClick();
                }
            }, TimeSpan.FromSeconds(20));

            Assert.Equal(1, shell.ExitCount);
        }
    }
}
