using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using ethernetipconfigtool;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    public class FormTests
    {
        /// <summary>
        /// Shows Form1 in its own message loop, as Program does, runs the steps once it is shown,
        /// then closes it if the steps left it open. Returns the form.
        /// </summary>
        static Form1 Run(Action<Form1> steps)
        {
            Form1 form = null;
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                form = new Form1();
                form.Shown += (sender, e) =>
                {
                    try { steps(form); }
                    catch (Exception ex) { error = ex; }
                    if (!form.IsDisposed) form.Close();
                };
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            return form;
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        [Fact]
        public void StartShowsTitleWithVersionAndHidesSettings()
        {
            Run(form =>
            {
                Assert.Equal("Obribex EtherNet/IP Configuration Tool (V" + typeof(Form1).Assembly.GetName().Version + ")", form.Text);
                Assert.Empty(Find<ListBox>(form, "listBoxResults").Items);
                Assert.False(Find<GroupBox>(form, "groupBox1").Visible);
            });
        }
    }
}
