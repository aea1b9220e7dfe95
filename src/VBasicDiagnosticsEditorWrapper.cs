using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization;
using Vector.CANalyzer.Serialization;



namespace Vector.CANalyzer.BasicDiagnosticsEditor
{
    /// <summary>
    /// Exposes the basic diagnostics editor to the host application and passes editor requests back
    /// to it.
    /// </summary>
    [Serializable]
    [RequiredApplicationVersion(72)]
    [Versionable(1, 0, 0)]
    public class VBasicDiagnosticsEditorWrapper : IControlProvider, IDisposable, IMeasurementClient, IComponent, ISerializable, ICANoe
    {

        private IApplication mApplication;

        [NonSerialized]
        private VBasicDiagnosticsEditorHost mHostControl;

        [NonSerialized]
        private IBasicDiagnosticsEditorCallbacks mCANoeInterface;

        [NonSerialized]
        private ISite mSite;

        /// <summary>
        /// Raised when Dispose has run.
        /// </summary>
        public event EventHandler Disposed;

        public ISite Site
        {
            get { return mSite; }
            set { mSite = value; }
        }
        
        /// <summary>
        /// Each read runs Initialize, which does the setup only on its first call.
        /// </summary>
        public Control Control 
        { 
            get 
            {
               // Adding the editor lazily keeps construction and deserialization from building its
               // control tree early.
               mHostControl.Initialize();
               return mHostControl;
            }
        }


        /// <summary>
        /// After this, mHostControl is null, so the measurement and database methods must not be
        /// called any more.
        /// </summary>
        public void Dispose()
        {
            if (mHostControl != null)
            {
                mHostControl.Dispose();
                mHostControl = null;
            }

            // Unsubscribing keeps the configuration from calling into a disposed host.
            if (mApplication != null && mApplication.Configuration != null)
            {
                // CANoeLib takes care of disposing of the configuration so no need to dispose here
                mApplication.Configuration.CommitPendingActions -= new EventHandler(Configuration_CommitPendingActions);
            }

            if (Disposed != null)
            {
                Disposed(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Called directly after a measurement has been stopped.
        /// </summary>
        public void EndMeasurement()
        {
            // Unlocks editing once the measurement has ended.
            mHostControl.EnableGUI(true);
        }

        /// <summary>
        /// Called directly after the measurement mode has been entered.
        /// </summary>
        public void InitMeasurement()
        {
            // Locks editing for the whole measurement.
            mHostControl.EnableGUI(false);
        }

        /// <summary>
        /// Called directly after a measurement has been started.
        /// </summary>
        public void StartMeasurement()
        {
        }

        /// <summary>
        /// Called directly after the measurement has been stopped.
        /// Called after "EndMeasurement()" but while in measurement mode.
        /// </summary>
        public void StopMeasurement()
        { }

        public bool HelpRequested()
        {
            ShowHelp();
            return true;
        }

        /// <summary>
        /// Serializes object data into the passed SerializationInfo object.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        /// <exception cref="SecurityException">The caller does not have the required permission.</exception>
        /// <seealso cref="ISerializable"/>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the application reference is stored; editor databases are handed over through
            // SetDatabase and GetDatabase.
            info.AddValue("Application", mApplication);
        }



        public VBasicDiagnosticsEditorWrapper(IApplication application)
        {
            mCANoeInterface = null;
 
            // The host is built before mApplication is set, so no host event may call SetDirty or
            // ShowHelp during construction.
            mHostControl = new VBasicDiagnosticsEditorHost(this);
            
            mApplication = application;
            mApplication.Configuration.CommitPendingActions += new EventHandler(Configuration_CommitPendingActions);
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info">The object to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        /// <exception cref="SecurityException">The caller does not have the required permission.</exception>
        protected VBasicDiagnosticsEditorWrapper(SerializationInfo info, StreamingContext context)
        {
            mCANoeInterface = null;
            mHostControl = new VBasicDiagnosticsEditorHost(this);

            // A wrapper without its application can't mark changes or show help, so a failure here
            // fails the load instead of leaving mApplication null or unsubscribed.
            try
            {
                mApplication = (IApplication)info.GetValue("Application", typeof(IApplication));
                mApplication.Configuration.CommitPendingActions += new EventHandler(Configuration_CommitPendingActions);
            }
            catch (Exception e)
            {
                throw new SerializationException("The application could not be restored.", e);
            }
        }

        private void Configuration_CommitPendingActions(object sender, EventArgs e)
        {
            mHostControl.CommitPendingActions();
        }

        public void SetCallbackInterface(IBasicDiagnosticsEditorCallbacks canoeInterface)
        {
            // Until this is called the dialog and commit requests are dropped.
            mCANoeInterface = canoeInterface;
        }

        public void SetDatabase(string ecuQualifier, string xmlData) 
        { 
            mHostControl.SetDatabase(ecuQualifier, xmlData);
        }

        public string GetDatabase(string ecuQualifier)
        {
            return mHostControl.GetDatabase(ecuQualifier);
        }

        public void RemoveDatabase(string ecuQualifier)
        {
            mHostControl.RemoveDatabase(ecuQualifier);
        }

        public void RenameDatabase(string ecuQualifierOld, string ecuQualifierNew)
        {
            mHostControl.RenameDatabase(ecuQualifierOld, ecuQualifierNew);
        }

        public string GetControlTitle()
        {
            return Resource.StrWndTitleSuffix;
        }

        public void CommitData()
        {
            mHostControl.CommitData();
        }

        public bool IsDirty()
        {
            return mHostControl.IsDirty();
        }

        public void SetDirty()
        {
            mApplication.Configuration.SetModified();
        }

        public void ShowHelp()
        {
            // Fixed help topic ID passed to the application.
            mApplication.ShowHelp(13984u);
        }

        public void ShowConfigurationDialog(string ecuName)
        {
            // Requests are ignored while no callback interface is set.
            if (mCANoeInterface != null)
            { 
                mCANoeInterface.ShowConfigurationDialog(ecuName);
            }
        }

        public void ShowConsoleDialog(string ecuName)
        {
            if (mCANoeInterface != null)
            {
                mCANoeInterface.ShowConsoleDialog(ecuName);
            }
        }

        public void ChangesCommitted(List<string> ecuNames)
        {
            if (mCANoeInterface != null)
            {
                mCANoeInterface.ChangesCommitted(ecuNames);
            }
        }
    }
}
