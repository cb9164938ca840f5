using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using BridgeDevice;
using ethernetipconfigtool;
using Sres.Net.EEIP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    public class FormTests
    {
        static readonly string[] Bridges = { "Bridge A@127.0.0.2", "Bridge B@127.0.0.3", "Bridge C@127.0.0.2" };

        /// <summary>
        /// Shows Form1 in its own message loop, as Program does, runs the steps once it is shown,
        /// then closes it if the steps left it open.
        /// </summary>
        static void Run(Action<Form1> steps)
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
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        static void SearchAndSelect(Form1 form, int index)
        {
            Find<Button>(form, "buttonSearch").PerformClick();
            Find<ListBox>(form, "listBoxResults").SelectedIndex = index;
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

        [Fact]
        public void SearchListsEachAddressOnceWithTheFirstName()
        {
            using (new Devices(Bridges))
            {
                Run(form =>
                {
                    Find<Button>(form, "buttonSearch").PerformClick();
                    Assert.Equal(new[] { "Bridge A (127.0.0.2)", "Bridge B (127.0.0.3)" }, Find<ListBox>(form, "listBoxResults").Items.Cast<string>());
                });
            }
        }

        [Fact]
        public void SelectingADeviceShowsItsSettings()
        {
            using (new Devices(Bridges))
            {
                Run(form =>
                {
                    SearchAndSelect(form, 1);
                    Assert.True(Find<GroupBox>(form, "groupBox1").Visible);
                    Assert.Equal("127.0.0.3", Find<Control>(form, "ipAddress1").Text);
                    Assert.Equal("255.0.0.0", Find<Control>(form, "NetworkMask1").Text);
                    Assert.Equal("0.0.0.0", Find<Control>(form, "Gateway1").Text);
                });
            }
        }

        [Fact]
        public void ApplyWritesTheFieldsAndKeepsTheRestOfTheSettings()
        {
            using (new Devices(Bridges))
            {
                // Name servers and domain name bytes of the device's own, which Apply must keep.
                EEIPClient client = new EEIPClient();
                client.RegisterSession("127.0.0.3");
                byte[] before = client.GetAttributeSingle(0xF5, 1, 5);
                for (int i = 12; i < before.Length; i++) before[i] = (byte)i;
                client.SetAttributeSingle(0xF5, 1, 5, before);
                client.UnRegisterSession();

                Run(form =>
                {
                    SearchAndSelect(form, 1);
                    Find<Control>(form, "ipAddress1").Text = "127.0.0.9";
                    Find<Control>(form, "NetworkMask1").Text = "255.255.0.0";
                    Find<Control>(form, "Gateway1").Text = "127.0.0.1";
                    Find<Button>(form, "buttonApply").PerformClick();
                });

                client.RegisterSession("127.0.0.3");
                byte[] after = client.GetAttributeSingle(0xF5, 1, 5);
                client.UnRegisterSession();
                Assert.Equal(new byte[] { 9, 0, 0, 127, 0, 0, 255, 255, 1, 0, 0, 127 }.Concat(before.Skip(12)), after);
            }
        }

        [Fact]
        public void ExitClosesTheWindow()
        {
            Run(form =>
            {
                Find<Button>(form, "buttonExit").PerformClick();
                Assert.True(form.IsDisposed);
            });
        }
    }
}
