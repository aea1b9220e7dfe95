/*
 * Callbacks, keyed by ECU name, for opening configuration and console dialogs and for reporting
 * which ECUs had changes committed.
 */
using System.Collections.Generic;

namespace Vector.CANalyzer.BasicDiagnosticsEditor
{
    public interface IBasicDiagnosticsEditorCallbacks 
    {
        void ShowConfigurationDialog(string ecuName);

        void ShowConsoleDialog(string ecuName);

        void ChangesCommitted(List<string> ecuNames);
    }
}
