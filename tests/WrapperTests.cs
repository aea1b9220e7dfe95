/*
 * These xUnit tests drive VBasicDiagnosticsEditorWrapper through its public members and through
 * the editor controls found in its control tree. TestHost plays the application, configuration and
 * callbacks, recording each call as a string in Calls, and each test compares that list with the
 * sequence it expects. xUnit creates a new WrapperTests for every test, so each one starts with a
 * wrapper holding Engine and Brake on a shown form, with no callback interface set. SetModified
 * and ShowHelp reach the host through IApplication and IConfiguration, while dialog and commit
 * reports arrive only after SetCallbackInterface. One test also round-trips the wrapper through
 * BinaryFormatter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Vector.CANalyzer.BasicDiagnosticsEditor;
using Vector.CANalyzer.Serialization;
using Xunit;

namespace BasicDiagnosticsEditor.Tests
{
    /// <summary>
    /// Plays the host: its application, configuration and callbacks log each call the plug-in makes.
    /// </summary>
    public class TestHost : IApplication, IConfiguration, IBasicDiagnosticsEditorCallbacks
    {
        /// <summary>
        /// Entries look like "ShowHelp 13984" or "ChangesCommitted Brake,Engine".
        /// </summary>
        public List<string> Calls = new List<string>();

        public event EventHandler CommitPendingActions;

        public IConfiguration Configuration
        {
            get { return this; }
        }

        /// <summary>
        /// True while any handler is subscribed. The dispose test uses it to check that the wrapper
        /// unsubscribed.
        /// </summary>
        public bool IsListened
        {
            get { return CommitPendingActions != null; }
        }

        /// <summary>
        /// Stands in for the host's save, which asks plug-ins to store their pending edits.
        /// </summary>
        public void RaiseCommitPendingActions()
        {
            if (CommitPendingActions != null)
            {
                CommitPendingActions(this, EventArgs.Empty);
            }
        }

        public void SetModified() { Calls.Add("SetModified"); }

        public void ShowHelp(uint helpTopicId) { Calls.Add("ShowHelp " + helpTopicId); }

        public void ShowConfigurationDialog(string ecuName) { Calls.Add("ShowConfigurationDialog " + ecuName); }

        public void ShowConsoleDialog(string ecuName) { Calls.Add("ShowConsoleDialog " + ecuName); }

        /// <summary>
        /// Names are joined with a bare comma, in the order the wrapper reports them.
        /// </summary>
        public void ChangesCommitted(List<string> ecuNames) { Calls.Add("ChangesCommitted " + string.Join(",", ecuNames)); }
    }

    /// <summary>
    /// On loading, hands the live application back in place of the stored one, as a host does.
    /// </summary>
    public class LiveApplicationSurrogate : ISerializationSurrogate
    {
        /// <summary>
        /// Nothing is written for the host, so the stored stream holds no TestHost data.
        /// </summary>
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context) { }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            // The returned object takes the place of the stored one. The test puts the live mHost
            // in the context, so the loaded wrapper points at the same host.
            return context.Context;
        }
    }

    public class WrapperTests : IDisposable
    {
        private TestHost mHost = new TestHost();
        private Form mForm = new Form();
        private VBasicDiagnosticsEditorWrapper mWrapper;

        public WrapperTests()
        {
            mWrapper = Show(new VBasicDiagnosticsEditorWrapper(mHost));
        }

        /// <summary>
        /// The wrapper is disposed before the form that holds its control. After the loading test
        /// has replaced mWrapper, the loaded wrapper is the one disposed here.
        /// </summary>
        public void Dispose()
        {
            mWrapper.Dispose();
            mForm.Dispose();
        }

        private VBasicDiagnosticsEditorWrapper Show(VBasicDiagnosticsEditorWrapper wrapper)
        {
            // Engine is added before Brake, and the list order checked in the tests depends on
            // this.
            wrapper.SetDatabase("Engine", "<ecu>engine</ecu>");
            wrapper.SetDatabase("Brake", "<ecu>brake</ecu>");
            // Clearing the form first means only this wrapper's control is on it when a loaded
            // wrapper is shown.
            mForm.Controls.Clear();
            mForm.Controls.Add(wrapper.Control);
            mForm.Show();
            return wrapper;
        }

        private T Find<T>(Control root) where T : Control
        {
            // Searches depth-first in Controls order and returns the first match, or null if there
            // is none. Select is lazy, so the search stops at the first hit and later siblings are
            // not visited.
            return root.Controls.Cast<Control>().Select(c => (c as T) ?? Find<T>(c)).FirstOrDefault(c => c != null);
        }

        private ListBox EcuList { get { return Find<ListBox>(mWrapper.Control); } }

        private TextBox XmlText { get { return Find<TextBox>(mWrapper.Control); } }

        private void Edit(string ecuName, string xmlData)
        {
            // Selecting first ties the text to that ECU. Selecting a different ECU also stores the
            // previous ECU's pending edit.
            EcuList.SelectedItem = ecuName;
            XmlText.Text = xmlData;
        }

        private void Click(string buttonText)
        {
            Find<FlowLayoutPanel>(mWrapper.Control).Controls.Cast<Button>().Single(b => b.Text == buttonText).PerformClick();
        }

        [Fact]
        public void EmbedAddsEditorAboveStatusBarOnceAndGivesTitle()
        {
            Control control = mWrapper.Control;
            Assert.Same(control, mWrapper.Control);
            // The wrapper's control holds the editor control, which fills the area, and a
            // StatusStrip. The first assertion shows that reading Control twice does not embed the
            // editor again.
            Assert.Equal(2, control.Controls.Count);
            Assert.Equal(DockStyle.Fill, control.Controls[0].Dock);
            Assert.IsType<StatusStrip>(control.Controls[1]);
            Assert.Equal("Basic Diagnostics Editor", mWrapper.GetControlTitle());
            Assert.Equal(mWrapper.GetControlTitle(), control.Text);
        }

        [Fact]
        public void DatabasesAreSetRenamedAndRemoved()
        {
            Assert.Equal(new[] { "Engine", "Brake" }, EcuList.Items.Cast<string>());
            Assert.Equal("<ecu>brake</ecu>", mWrapper.GetDatabase("Brake"));
            Assert.Null(mWrapper.GetDatabase("Gearbox"));
            mWrapper.RenameDatabase("Brake", "Gearbox");
            Assert.Null(mWrapper.GetDatabase("Brake"));
            Assert.Equal("<ecu>brake</ecu>", mWrapper.GetDatabase("Gearbox"));
            mWrapper.RemoveDatabase("Engine");
            Assert.Null(mWrapper.GetDatabase("Engine"));
            Assert.Equal(new[] { "Gearbox" }, EcuList.Items.Cast<string>());
            // Setting, renaming and removing databases do not mark the editor dirty.
            Assert.False(mWrapper.IsDirty());
        }

        [Fact]
        public void EditMarksModifiedOnTheChangeToDirtyOnly()
        {
            Edit("Engine", "<ecu>1</ecu>");
            Edit("Brake", "<ecu>2</ecu>");
            Assert.True(mWrapper.IsDirty());
            mWrapper.CommitData();
            Assert.False(mWrapper.IsDirty());
            // Two edits give one SetModified, because the host is told only when the editor turns
            // from clean to dirty. No ChangesCommitted appears because the callbacks are not set.
            Assert.Equal(new[] { "SetModified" }, mHost.Calls);
        }

        [Fact]
        public void CommitReportsChangedEcusOnlyOnceCallbacksAreSet()
        {
            Edit("Engine", "<ecu>1</ecu>");
            // This commit reports nothing, since the callbacks are not set yet, but it still
            // returns the editor to clean.
            mWrapper.CommitData();
            mWrapper.SetCallbackInterface(mHost);
            Edit("Brake", "<ecu>2</ecu>");
            // Selecting Engine stores Brake's edit, and the commit then stores Engine's, so Brake
            // is reported first. Engine was committed earlier, but it counts again because it
            // changed again.
            Edit("Engine", "<ecu>3</ecu>");
            mWrapper.CommitData();
            // There are two SetModified calls because the first commit made the editor clean, and
            // then the Brake edit dirtied it again.
            Assert.Equal(new[] { "SetModified", "SetModified", "ChangesCommitted Brake,Engine" }, mHost.Calls);
            Assert.Equal("<ecu>3</ecu>", mWrapper.GetDatabase("Engine"));
            Assert.Equal("<ecu>2</ecu>", mWrapper.GetDatabase("Brake"));
        }

        [Fact]
        public void CommitPendingActionsStoresThePendingEdit()
        {
            Edit("Brake", "<ecu>2</ecu>");
            // The edit is still only in the text box, so the database keeps its old XML until the
            // host asks for pending actions.
            Assert.Equal("<ecu>brake</ecu>", mWrapper.GetDatabase("Brake"));
            mHost.RaiseCommitPendingActions();
            Assert.Equal("<ecu>2</ecu>", mWrapper.GetDatabase("Brake"));
        }

        [Fact]
        public void HelpFromHostAndEditorOpensTopic()
        {
            Assert.True(mWrapper.HelpRequested());
            Click("Help");
            // The host's help request and the editor's Help button open the same topic, and
            // HelpRequested reports the request as handled.
            Assert.Equal(new[] { "ShowHelp 13984", "ShowHelp 13984" }, mHost.Calls);
        }

        [Fact]
        public void DialogRequestsReachCallbacksOnceSet()
        {
            EcuList.SelectedItem = "Brake";
            // These clicks happen before SetCallbackInterface, so they leave no entry in Calls.
            Click("Configuration...");
            Click("Console...");
            mWrapper.SetCallbackInterface(mHost);
            Click("Configuration...");
            Click("Console...");
            Assert.Equal(new[] { "ShowConfigurationDialog Brake", "ShowConsoleDialog Brake" }, mHost.Calls);
        }

        [Fact]
        public void StatusAppearsInStatusBar()
        {
            EcuList.SelectedItem = "Engine";
            // Selecting an ECU raised a status change, which the wrapper shows as the first item
            // of its status strip, with an image.
            ToolStripItem label = Find<StatusStrip>(mWrapper.Control).Items[0];
            Assert.Equal("Editing Engine", label.Text);
            Assert.NotNull(label.Image);
        }

        [Fact]
        public void MeasurementLocksEditing()
        {
            mWrapper.InitMeasurement();
            mWrapper.StartMeasurement();
            Assert.True(XmlText.ReadOnly);
            mWrapper.StopMeasurement();
            // Stopping is not enough: editing stays locked until EndMeasurement.
            Assert.True(XmlText.ReadOnly);
            mWrapper.EndMeasurement();
            Assert.False(XmlText.ReadOnly);
            // The measurement calls make no calls to the host.
            Assert.Empty(mHost.Calls);
        }

        [Fact]
        public void RedockingRestoresSelectedEcu()
        {
            EcuList.SelectedItem = "Brake";
            mForm.Controls.Remove(mWrapper.Control);
            // This selection is made while the control is off the form, and re-adding the control
            // replaces it with the one saved at removal.
            EcuList.SelectedItem = "Engine";
            mForm.Controls.Add(mWrapper.Control);
            Assert.Equal("Brake", EcuList.SelectedItem);
        }

        [Fact]
        public void LoadedWrapperIsJoinedToTheApplication()
        {
            BinaryFormatter formatter = new BinaryFormatter();
            SurrogateSelector selector = new SurrogateSelector();
            StreamingContext context = new StreamingContext(StreamingContextStates.All, mHost);
            // Any TestHost reached while the wrapper is saved or loaded goes through the
            // surrogate.
            selector.AddSurrogate(typeof(TestHost), context, new LiveApplicationSurrogate());
            formatter.SurrogateSelector = selector;
            formatter.Context = context;
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, mWrapper);
            // The old wrapper is disposed so that it stops listening to mHost before the loaded
            // one is tested.
            mWrapper.Dispose();
            stream.Position = 0;
            // Show adds Engine and Brake again and puts the loaded wrapper's control on the form.
            mWrapper = Show((VBasicDiagnosticsEditorWrapper)formatter.Deserialize(stream));
            Edit("Engine", "<ecu>1</ecu>");
            mHost.RaiseCommitPendingActions();
            Assert.True(mWrapper.HelpRequested());
            Assert.Equal("<ecu>1</ecu>", mWrapper.GetDatabase("Engine"));
            // The loaded wrapper reports to mHost: the edit gives SetModified, raising the event
            // stores the edit, and the help request reaches ShowHelp.
            Assert.Equal(new[] { "SetModified", "ShowHelp 13984" }, mHost.Calls);
        }

        [Fact]
        public void DisposeReleasesControlsAndConfigurationAndRaisesDisposed()
        {
            Control control = mWrapper.Control;
            Control editorControl = control.Controls[0];
            object sender = null;
            // The handler keeps the sender so the test can check that the wrapper raised the event
            // itself.
            mWrapper.Disposed += new EventHandler(delegate(object s, EventArgs e) { sender = s; });
            mWrapper.Dispose();
            Assert.Same(mWrapper, sender);
            Assert.True(control.IsDisposed);
            Assert.True(editorControl.IsDisposed);
            // After disposal, no handler is left on the configuration's CommitPendingActions.
            Assert.False(mHost.IsListened);
        }
    }
}
