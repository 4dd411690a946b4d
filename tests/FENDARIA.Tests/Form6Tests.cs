/*
 * Drives Form6 over a pty pair: the test holds the far end as a plain SerialPort and plays the 4G
 * module, reading the form's command lines and writing replies that end in CR LF. The constructor
 * gives each test a fresh pair, an opened SerialManager and a shown form, and Dispose tears them
 * down. Form6's private fields and handlers are reached by reflection, so renaming them breaks
 * these tests. Replies arrive on the serial read thread, so results are waited for with
 * PtyPair.Until rather than checked at once.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FENDARIA;
using Xunit;

namespace FENDARIA.Tests
{
    /// <summary>
    /// Form6 on a pty pair whose far end the test plays as the 4G module. The handlers behind the
    /// Yes/No question are called directly; other message boxes are closed from a timer.
    /// </summary>
    public sealed class Form6Tests : IDisposable
    {
        private readonly PtyPair _pair = new PtyPair();
        private readonly SerialPort _module;
        private readonly SerialManager _serial;
        private readonly Form6 _form;

        public Form6Tests()
        {
            // The UI culture is set before the form is built, so the message keys compare against
            // English resources.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            _module = _pair.OpenFar();
            // ReadLine then strips the CR LF from each command the form sends, and the assertions
            // compare the bare text.
            _module.NewLine = "\r\n";
            _serial = new SerialManager(_pair.Near, 9600);
            _serial.Open();
            _form = new Form6(_serial);
            _form.Show();
        }

        public void Dispose()
        {
            // Closing first stops the read thread before the form and the far end go away.
            if (_serial.IsOpen) _serial.Close();
            _form.Dispose();
            _module.Close();
            _pair.Dispose();
        }

        /// <summary>
        /// Reads a private instance field of Form6 by name; GetField gives null for a wrong name,
        /// so a typo ends in a NullReferenceException. It is internal so LanguageManagerTests can
        /// use it.
        /// </summary>
        internal static T Get<T>(Form form, string name) =>
            (T)typeof(Form6).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// Invokes a private Form6 method taking one int; by the lines these tests expect, type 1
        /// is the dst address command and type 2 the user login command.
        /// </summary>
        private void Call(string method, int type) =>
            typeof(Form6).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, new object[] { type });

        /// <summary>
        /// True only when all four buttons are in the given state, so a false from
        /// ButtonsEnabled(true) means at least one button is disabled, not all of them.
        /// </summary>
        private bool ButtonsEnabled(bool enabled) =>
            new[] { "buttonGet", "buttonGet1", "Set4GInfoButton", "SetUserInfoButton" }.All(b => Get<Button>(_form, b).Enabled == enabled);

        /// <summary>
        /// Polls for up to 4 s for an open form with this title, such as the windows
        /// Utils.ShowNonBlockingMessage opens, which are titled with their message.
        /// </summary>
        private static bool Shows(string text) =>
            PtyPair.Until(() => Application.OpenForms.Cast<Form>().Any(f => f.Text == text), 4000, true);

        /// <summary>Runs the action and returns the text of the message box it shows, closing it.</summary>
        private static string MessageBoxText(Action action)
        {
            string text = null;
            // The timer ticks on this thread, so it can only run while the modal message box pumps
            // messages; it is started before action blocks.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The box is found by its type name and its text read from a private field; until
                // the modal box is up this finds nothing and the tick just waits.
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null) return;
                // Stopped before Close so the tick cannot run a second time.
                timer.Stop();
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            };
            timer.Start();
            action();
            timer.Dispose();
            // Null when the action showed no message box.
            return text;
        }

        [Fact]
        public void Opening_EnablesTheButtonsOnlyWhileThePortIsOpen()
        {
            Assert.True(ButtonsEnabled(true));
            _serial.Close();
            // Close raises PortStatusChanged on this thread, so the buttons are already disabled
            // when it returns.
            Assert.True(ButtonsEnabled(false));

            using (var closed = new Form6(_serial))
            {
                // A form built on a closed port shows the port-closed message from Show; the timer
                // in MessageBoxText closes it.
                Assert.Equal(LanguageManager.GetString("Message_PortColse"), MessageBoxText(closed.Show));
                Assert.False(Get<Button>(closed, "buttonGet").Enabled);
            }
        }

        [Fact]
        public void GetAddress_FillsTheFieldsFromTheReply()
        {
            Call("Serial_GetDeviceInfo", 1);
            // Sending disables the buttons until the reply or a timeout.
            Assert.False(ButtonsEnabled(true));
            Assert.Equal("get dst=?", _module.ReadLine());
            _module.Write("dst=86-99,example.org,6000,15\r\n");
            Assert.True(PtyPair.Until(() => ButtonsEnabled(true), 2000, true));
            Assert.Equal("example.org", Get<TextBox>(_form, "TextIPUrl").Text);
            Assert.Equal("6000", Get<TextBox>(_form, "TextPortNum").Text);
            Assert.Equal(15, Get<NumericUpDown>(_form, "IntervalTime").Value);

            Call("Serial_GetDeviceInfo", 1);
            _module.ReadLine();
            // A reply that does not match the dst= format leaves Err in both fields.
            _module.Write("ERROR\r\n");
            Assert.True(PtyPair.Until(() => ButtonsEnabled(true), 2000, true));
            Assert.Equal("Err", Get<TextBox>(_form, "TextIPUrl").Text);
            Assert.Equal("Err", Get<TextBox>(_form, "TextPortNum").Text);

            // A reply of over 255 bytes, the first part without its line end.
            string host = new string('h', 300);
            Call("Serial_GetDeviceInfo", 1);
            _module.ReadLine();
            _module.Write("dst=86-99," + host + ",6000,15");
            // The pause lets the form receive the first part on its own, before the line end
            // arrives.
            Thread.Sleep(150);
            _module.Write("\r\n");
            Assert.True(PtyPair.Until(() => ButtonsEnabled(true), 2000, true));
            Assert.Equal(host, Get<TextBox>(_form, "TextIPUrl").Text);
        }

        [Fact]
        public void SetAddress_SendsOnlyChangedValues()
        {
            Get<TextBox>(_form, "TextIPUrl").Text = "host.example";
            Get<TextBox>(_form, "TextPortNum").Text = "7000";
            Get<NumericUpDown>(_form, "IntervalTime").Value = 45;
            Call("SetInfo", 1);
            // The line is the fixed 86-99 prefix, then host, port and interval, separated by
            // commas.
            Assert.Equal("dst=86-99,host.example,7000,45", _module.ReadLine());
            _module.Write("OK\r\n");
            Assert.True(Shows("OK."));
            Assert.True(PtyPair.Until(() => ButtonsEnabled(true), 2000, true));

            Assert.Equal(LanguageManager.GetString("Message_NoChange"), MessageBoxText(() => Call("SetInfo", 1)));
            // BytesToRead of 0 shows that nothing at all was sent, not just a different line.
            Assert.Equal(0, _module.BytesToRead);
        }

        [Fact]
        public void Login_IsReadSetAndShown()
        {
            Call("Serial_GetDeviceInfo", 2);
            Assert.Equal("get user=", _module.ReadLine());
            // A reply that comes in three chunks is joined.
            foreach (string chunk in new[] { "User:\"bob\",", "Pwd:\"secret\"", "\r\n" })
            {
                _module.Write(chunk);
                Thread.Sleep(150);
            }
            // Waits on the password, which comes in the second chunk, so the user name is set by
            // then too.
            Assert.True(PtyPair.Until(() => Get<TextBox>(_form, "TextPassword").Text == "secret", 2000, true));
            Assert.Equal("bob", Get<TextBox>(_form, "TextUserName").Text);

            Get<TextBox>(_form, "TextPassword").Text = "pw123";
            Call("SetInfo", 2);
            Assert.Equal("User/Pwd:\"bob\",\"Pwd\":\"pw123\"", _module.ReadLine());
            _module.Write("OK\r\n");
            Assert.True(Shows("OK."));

            var show = typeof(Form6).GetMethod("ShowText_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            // Each call toggles the mask: the first reveals the password and sets the label to ○,
            // the second masks it again.
            show.Invoke(_form, new object[] { null, EventArgs.Empty });
            Assert.False(Get<TextBox>(_form, "TextPassword").UseSystemPasswordChar);
            Assert.Equal("○", Get<Label>(_form, "ShowText").Text);
            show.Invoke(_form, new object[] { null, EventArgs.Empty });
            Assert.True(Get<TextBox>(_form, "TextPassword").UseSystemPasswordChar);
        }

        [Fact]
        public void CheckedInputs_AreRefusedWithTheirMessage()
        {
            Assert.Equal(LanguageManager.GetString("Message_inputIsNone"), MessageBoxText(() => Call("SetInfo", 1)));
            // fourteen-chars has 14 characters and sixteen-chars-pw has 16; each is refused by its
            // length check.
            Get<TextBox>(_form, "TextUserName").Text = "fourteen-chars";
            Assert.Equal(LanguageManager.GetString("Message_userCount"), MessageBoxText(() => Call("SetInfo", 2)));
            Get<TextBox>(_form, "TextUserName").Text = "bob";
            Get<TextBox>(_form, "TextPassword").Text = "sixteen-chars-pw";
            Assert.Equal(LanguageManager.GetString("Message_passCount"), MessageBoxText(() => Call("SetInfo", 2)));
            // No refused input reaches the line.
            Assert.Equal(0, _module.BytesToRead);
        }

        [Fact]
        public void Timeouts_ClearAReadAndReadAgainAfterAFailedSet()
        {
            Call("Serial_GetDeviceInfo", 1);
            _module.ReadLine();
            // Closing is refused while the command waits for its reply.
            _form.Close();
            Assert.False(_form.IsDisposed);
            // No reply is written, so the form's own timeout fires, shows its notice and leaves
            // the host field empty.
            Assert.True(Shows(LanguageManager.GetString("Message_TimeOut")));
            Assert.Equal("", Get<TextBox>(_form, "TextIPUrl").Text);
            Assert.True(ButtonsEnabled(true));

            Get<TextBox>(_form, "TextIPUrl").Text = "host.example";
            Get<TextBox>(_form, "TextPortNum").Text = "7000";
            Call("SetInfo", 1);
            _module.ReadLine();
            // The module never answers the set, so after the edit-failed notice the form sends a
            // fresh read of the address.
            Assert.True(Shows(LanguageManager.GetString("Message_EditFail")));
            Assert.True(PtyPair.Until(() => _module.BytesToRead > 0, 2000, true));
            Assert.Equal("get dst=?", _module.ReadLine());
            _module.Write("dst=86-99,localhost,5000,30\r\n");
            Assert.True(PtyPair.Until(() => Get<TextBox>(_form, "TextIPUrl").Text == "localhost", 2000, true));

            // The reply comes while the busy dialog times the read out: later replies still arrive.
            Call("Serial_GetDeviceInfo", 1);
            _module.ReadLine();
            _module.Write("ERROR\r\n");
            // The sleep gives the ERROR reply time to be read before Timer1_Tick is run by hand,
            // as if the wait had run out.
            Thread.Sleep(300);
            typeof(Form6).GetMethod("Timer1_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, new object[] { null, EventArgs.Empty });
            // Lets the late reply's handler run to its end.
            PtyPair.Until(() => false, 300, true);
            Assert.True(ButtonsEnabled(true));
            // A later read must still get its reply, so the late reply must not leave the form
            // waiting.
            Call("Serial_GetDeviceInfo", 1);
            _module.ReadLine();
            _module.Write("dst=86-99,example.org,6000,15\r\n");
            Assert.True(PtyPair.Until(() => Get<TextBox>(_form, "TextIPUrl").Text == "example.org", 2000, true));
        }
    }
}
