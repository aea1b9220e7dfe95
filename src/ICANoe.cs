/*
 * The operations the editor host calls on its owner: the three callback actions, plus marking the
 * configuration modified and showing help.
 */
using System.Collections.Generic;


namespace Vector.CANalyzer.BasicDiagnosticsEditor
{
    internal interface ICANoe
    {
        void SetDirty();

        void ShowHelp();

        void ShowConfigurationDialog(string ecuName);

        void ShowConsoleDialog(string ecuName);

        void ChangesCommitted(List<string> changedEcus);
    }
}
