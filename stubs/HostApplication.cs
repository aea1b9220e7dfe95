// Stand-in for the host application's plug-in library, which can't be had here: declarations
// only, with the members that the wrapper uses and the host calls. The host (a test or the
// example) implements IApplication and IConfiguration itself.
using System;
using System.Windows.Forms;

namespace Vector.CANalyzer.Serialization
{
    /// <summary>
    /// The host application as a plug-in sees it.
    /// </summary>
    public interface IApplication
    {
        IConfiguration Configuration { get; }

        void ShowHelp(uint helpTopicId);
    }

    /// <summary>
    /// The host's open configuration.
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// Raised before the configuration is saved, so that plug-ins store edits still pending.
        /// </summary>
        event EventHandler CommitPendingActions;

        void SetModified();
    }

    /// <summary>
    /// A plug-in that the host shows in one of its windows.
    /// </summary>
    public interface IControlProvider
    {
        Control Control { get; }

        string GetControlTitle();

        bool HelpRequested();
    }

    /// <summary>
    /// A plug-in that the host tells about the measurement.
    /// </summary>
    public interface IMeasurementClient
    {
        void InitMeasurement();

        void StartMeasurement();

        void StopMeasurement();

        void EndMeasurement();
    }

    /// <summary>
    /// The lowest application version that can load the plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RequiredApplicationVersionAttribute : Attribute
    {
        public RequiredApplicationVersionAttribute(int version)
        {
            mVersion = version;
        }

        public int Version
        {
            get { return mVersion; }
        }

        private int mVersion;
    }

    /// <summary>
    /// The version of the plug-in's saved data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class VersionableAttribute : Attribute
    {
        public VersionableAttribute(int major, int minor, int build)
        {
            mVersion = new Version(major, minor, build);
        }

        public Version Version
        {
            get { return mVersion; }
        }

        private Version mVersion;
    }
}
