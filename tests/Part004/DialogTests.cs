/*
 * Checks the modal dialog manager, which creates and shows its form on a separate thread. A
 * subclass records the creating thread, the form and how often the display and close hooks ran.
 * The tests show that a second DisplayDialog opens no second dialog and that CloseDialog ends the
 * thread and disposes the form. A user close during CloseDialog's wait still ends promptly with
 * one close callback. For the progress dialog, the mode decides which bars are visible and which
 * bar takes detail progress.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using oracle.adf.client.windows.common_internal;
using Xunit;

namespace Tests.Part004
{
    /// <summary>
    /// Tests in one collection run one at a time, which the Single lookup in Application.OpenForms
    /// relies on.
    /// </summary>
    [Collection("Part004 dialogs")]
    public class DialogTests
    {
        private sealed class PlainDialogManager : ModalDialogManager
        {
            public Thread CreatedOn;
            public Form Form;
            public int Displayed, Closed;

            /// <summary>
            /// The base manager calls this to build the form; recording the current thread shows
            /// which thread that happens on.
            /// </summary>
            protected override Form CreateDialog()
            {
                CreatedOn = Thread.CurrentThread;
                return Form = new Form { ShowInTaskbar = false };
            }

            protected override void OnDialogDisplayed() { Displayed++; }
            protected override void OnDialogClosed() { Closed++; }
        }

        [Fact]
        public void DialogRunsOnItsOwnThreadUntilClosed()
        {
            using (var manager = new PlainDialogManager())
            {
                manager.DisplayDialog();
                // The second call while the dialog is up opens nothing new, so Displayed stays 1.
                manager.DisplayDialog();

                Assert.NotSame(Thread.CurrentThread, manager.CreatedOn);
                Assert.True(manager.CreatedOn.IsAlive);
                Assert.True(manager.Form.Visible);
                Assert.Equal(1, manager.Displayed);

                manager.CloseDialog();

                // The dialog thread has already exited when CloseDialog returns, and the form is
                // disposed.
                Assert.False(manager.CreatedOn.IsAlive);
                Assert.True(manager.Form.IsDisposed);
                Assert.Equal(1, manager.Closed);
            }
        }

        [Fact]
        public void UserClosingTheDialogWhileCloseDialogWaitsEndsAtOnce()
        {
            using (var manager = new PlainDialogManager())
            {
                manager.DisplayDialog();
                // the user closes the form while CloseDialog waits out the minimum display time
                manager.Form.BeginInvoke(new MethodInvoker(() => { Thread.Sleep(30); manager.Form.Close(); }));
                // The 3 s bound shows that CloseDialog stops waiting once the user has closed the
                // form.
                var watch = System.Diagnostics.Stopwatch.StartNew();
                manager.CloseDialog();

                Assert.True(watch.ElapsedMilliseconds < 3000, watch.ElapsedMilliseconds + " ms");
                Assert.False(manager.CreatedOn.IsAlive);
                // Closed is 1 even though both the user and CloseDialog asked the form to close.
                Assert.Equal(1, manager.Closed);
            }
        }

        [Theory]
        [InlineData(ProgressDisplayMode.MessageOnly, false, false, null)]
        [InlineData(ProgressDisplayMode.DetailOnly, true, false, "m_mainProgressBar")]
        [InlineData(ProgressDisplayMode.TwoBars, true, true, "m_detailProgressBar")]
        public void ModeDecidesTheBarsShownAndWhereDetailProgressGoes(ProgressDisplayMode mode, bool main, bool detail, string detailBar)
        {
            using (var manager = new ProgressDisplayManager { Title = "t", MainMessage = "m", DetailMessage = "d", Mode = mode })
            {
                manager.DisplayDialog();
                try
                {
                    var dialog = Application.OpenForms.OfType<ProgressDialog>().Single();
                    // The detail message label is visible exactly when the main bar is.
                    Assert.Equal(main, dialog.Controls["m_mainProgressBar"].Visible);
                    Assert.Equal(main, dialog.Controls["m_detailMessageLabel"].Visible);
                    Assert.Equal(detail, dialog.Controls["m_detailProgressBar"].Visible);

                    // 2 of 5 is 40 percent, which goes to the main bar in DetailOnly and to the
                    // detail bar in TwoBars; in MessageOnly no bar is checked.
                    manager.SetDetailProgressValue(2, 5);
                    if (detailBar != null)
                    {
                        Assert.Equal(40, ((ProgressBar)dialog.Controls[detailBar]).Value);
                    }
                }
                finally
                {
                    manager.CloseDialog();
                }
            }
        }
    }
}
