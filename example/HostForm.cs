// Plays the host application, which can't be had here: it loads the plug-in, hands it one XML
// database per file named on the command line, and writes each call the plug-in makes to
// standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Vector.CANalyzer.BasicDiagnosticsEditor;
using Vector.CANalyzer.Serialization;

namespace BasicDiagnosticsEditor.Example
{
    /// <summary>
    /// The host's window, application object, configuration and callbacks in one.
    /// </summary>
    internal class HostForm : Form, IApplication, IConfiguration, IBasicDiagnosticsEditorCallbacks
    {
        /// <summary>
        /// Windows Forms needs the UI thread to run in a single-threaded apartment, and
        /// Application.Run keeps this thread in the form's message loop until the window closes.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(new HostForm(args));
        }

        public HostForm(string[] paths)
        {
            // The wrapper gets this form as its IApplication, and it reaches the host's
            // configuration through the Configuration property, which also returns this form.
            mWrapper = new VBasicDiagnosticsEditorWrapper(this);
            // Without this call, configuration and console dialog requests and commit reports
            // would not reach this form; the tests show such requests being dropped before the
            // callbacks are set.
            mWrapper.SetCallbackInterface(this);
            foreach (string path in paths)
            {
                try
                {
                    // The ECU is named after the file, so "dbs/Engine.xml" becomes "Engine".
                    string ecuName = Path.GetFileNameWithoutExtension(path);
                    mWrapper.SetDatabase(ecuName, File.ReadAllText(path));
                    // The name is added only after the read and SetDatabase succeed, so mEcuNames
                    // holds just the loaded ECUs, in command-line order.
                    mEcuNames.Add(ecuName);
                }
                catch (Exception e)
                {
                    // A file that cannot be read, or that the wrapper rejects, is reported on
                    // standard error, and loading goes on with the next path.
                    Console.Error.WriteLine("Skipped " + path + ": " + e.Message);
                }
            }

            MenuStrip menu = new MenuStrip();
            menu.Items.Add("Save", null, new EventHandler(OnSave));
            menu.Items.Add("Measurement start", null, new EventHandler(OnMeasurementStart));
            menu.Items.Add("Measurement stop", null, new EventHandler(OnMeasurementStop));
            menu.Items.Add("Undock/dock", null, new EventHandler(OnUndockDock));
            menu.Items.Add("Help", null, new EventHandler(OnHelp));
            Controls.Add(menu);
            Text = mWrapper.GetControlTitle();
            Size = new System.Drawing.Size(800, 600);
            // Fill has to be set before the control is docked, so that it takes all the space the
            // menu leaves.
            mWrapper.Control.Dock = DockStyle.Fill;
            // The control has no parent yet, so this call adds it and brings it to the front. The
            // front control docks last, so it fills the area below the menu strip.
            OnUndockDock(this, EventArgs.Empty);
            FormClosed += new FormClosedEventHandler(OnFormClosed);
        }

        /// <summary>
        /// The wrapper subscribes through Configuration. OnSave raises the event so the editor
        /// stores a text edit that has not been committed yet.
        /// </summary>
        public event EventHandler CommitPendingActions;

        public IConfiguration Configuration
        {
            get { return this; }
        }

        public void SetModified()
        {
            Console.WriteLine("SetModified");
        }

        public void ShowHelp(uint helpTopicId)
        {
            Console.WriteLine("ShowHelp " + helpTopicId);
        }

        public void ShowConfigurationDialog(string ecuName)
        {
            Console.WriteLine("ShowConfigurationDialog " + ecuName);
        }

        public void ShowConsoleDialog(string ecuName)
        {
            Console.WriteLine("ShowConsoleDialog " + ecuName);
        }

        public void ChangesCommitted(List<string> ecuNames)
        {
            Console.WriteLine("ChangesCommitted " + string.Join(", ", ecuNames.ToArray()));
        }

        private void OnSave(object sender, EventArgs e)
        {
            // The event is raised before CommitData so that an edit still in the text box is
            // stored and counted among the changed ECUs.
            if (CommitPendingActions != null)
            {
                CommitPendingActions(this, EventArgs.Empty);
            }
            mWrapper.CommitData();
            foreach (string ecuName in mEcuNames)
            {
                // Prints each loaded ECU's database after the commit, one line per name, in load
                // order.
                Console.WriteLine(ecuName + ": " + mWrapper.GetDatabase(ecuName));
            }
        }

        private void OnMeasurementStart(object sender, EventArgs e)
        {
            // Init comes before Start, and Stop before End. In the tests, editing stays read-only
            // until EndMeasurement.
            mWrapper.InitMeasurement();
            mWrapper.StartMeasurement();
        }

        private void OnMeasurementStop(object sender, EventArgs e)
        {
            mWrapper.StopMeasurement();
            mWrapper.EndMeasurement();
        }

        /// <summary>
        /// Takes the plug-in's control out of the window, or puts it back in front of the menu.
        /// </summary>
        private void OnUndockDock(object sender, EventArgs e)
        {
            // Acts as a toggle: a docked control is removed from the window, and an undocked one
            // is added back.
            if (mWrapper.Control.Parent == this)
            {
                Controls.Remove(mWrapper.Control);
            }
            else
            {
                Controls.Add(mWrapper.Control);
                // BringToFront makes the control dock after the menu strip, so it fills only the
                // space below it.
                mWrapper.Control.BringToFront();
            }
        }

        private void OnHelp(object sender, EventArgs e)
        {
            // The return value is ignored. The wrapper asks the host through ShowHelp, which
            // prints the topic.
            mWrapper.HelpRequested();
        }

        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            // Disposing the wrapper when the window closes releases its controls and unsubscribes
            // it from CommitPendingActions.
            mWrapper.Dispose();
        }

        private VBasicDiagnosticsEditorWrapper mWrapper;
        private List<string> mEcuNames = new List<string>();
    }
}
