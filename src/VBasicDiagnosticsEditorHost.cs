/*
 * Embeds an Editor in a WinForms UserControl and relays the editor's events to an ICANoe for dirty
 * marking, help, dialogs and commits, while status changes update a status-bar label. The editor's
 * control joins the layout only in Initialize, which must run before the control is shown.
 * Database, commit and enable calls pass straight through to the editor. Detaching from a parent
 * saves the editor's view state, and reattaching restores it.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using BDEditor;
using BDEditor.Model.Serializable;
using System.Drawing;
using System.Resources;


namespace Vector.CANalyzer.BasicDiagnosticsEditor
{
    internal class VBasicDiagnosticsEditorHost : UserControl
    {
        /// <summary>
        /// At this point Controls holds only the status bar from InitializeComponent; the editor's
        /// control is added later by Initialize.
        /// </summary>
        public VBasicDiagnosticsEditorHost(ICANoe canoe)
        {
            mInitialized = false;
            mCANoeInterface = canoe;
            mBasicDiagnosticsEditor = new Editor();

            InitializeComponent();

            this.HelpRequested += new HelpEventHandler(OnHelpRequested);
            this.Text = Resource.StrWndTitleSuffix;

            mBasicDiagnosticsEditor.OnDirtyFlagChanged += new Editor.OnDirtyFlagChangedHandler(OnDirtyFlagChanged);
            mBasicDiagnosticsEditor.OnHelp += new Editor.OnHelpHandler(OnHelp);
            mBasicDiagnosticsEditor.OnConfigurationDialog += new Editor.OnConfigurationDialogHandler(OnConfigurationDialog);
            mBasicDiagnosticsEditor.OnConsoleDialog += new Editor.OnConsoleDialogHandler(OnConsoleDialog);
            mBasicDiagnosticsEditor.OnStatusChanged += new Editor.OnStatusChangedHandler(OnStatusChanged);
            mBasicDiagnosticsEditor.OnCommit += new Editor.OnCommitHandler(OnCommit);

            // Tracks attach and detach so that the editor's view state survives being taken out of
            // a parent and put back into one.
            ParentChanged += OnParentChanged;
        }


        /// <summary>
        /// Parent becomes null on detach, when the current view is captured; on reattach the view
        /// is restored, but only if a detach happened earlier, since mViewState starts null.
        /// </summary>
        private void OnParentChanged(object sender, EventArgs args)
        {
            if (Parent == null)
            {
                // save state for restore
                mViewState = mBasicDiagnosticsEditor.GetCurrentViewState();
            }
            else
            {
                // restore previous state
                if (mViewState != null)
                {
                    mBasicDiagnosticsEditor.RestoreViewState(mViewState);
                }
            }
        }
        

        
        internal void Initialize()
        {
            // mInitialized makes repeat calls do nothing, so the control tree is rebuilt only
            // once.
            if (!mInitialized)
            {
                mBasicDiagnosticsEditor.Control.Dock = DockStyle.Fill;
                // Clearing drops the status bar that InitializeComponent added; adding the
                // Fill-docked editor before the status bar lets WinForms dock the status bar at
                // the bottom first and give the editor the remaining space.
                Controls.Clear();
                Controls.Add(mBasicDiagnosticsEditor.Control);
                Controls.Add(mStatusBar);
                mInitialized = true;
            }
        }

        public void CommitPendingActions()
        {
            mBasicDiagnosticsEditor.CommitPendingActions();
        }

        public void CommitData()
        {
            mBasicDiagnosticsEditor.CommitData(true);
        }


        /// <summary>
        /// Only a change to dirty is reported; a return to clean sends nothing to the ICANoe.
        /// </summary>
        internal void OnDirtyFlagChanged(bool isDirty)
        {
            if (isDirty)
            {
                mCANoeInterface.SetDirty();
            }
        }

        internal void SetDatabase(string ecuQualifier, string xmlData) 
        { 
            mBasicDiagnosticsEditor.SetDatabase(ecuQualifier, xmlData);
        }

        internal string GetDatabase(string ecuQualifier)
        {
            IDatabase dbByName = mBasicDiagnosticsEditor.GetDatabase(ecuQualifier);
            // Null when the editor has no database under this qualifier, otherwise that database's
            // XML text.
            return (dbByName != null) ? dbByName.XmlData : null;
        }

        internal void RemoveDatabase(string ecuQualifier)
        {
            mBasicDiagnosticsEditor.RemoveDatabase(ecuQualifier);
        }

        internal void RenameDatabase(string ecuQualifierOld, string ecuQualifierNew)
        {
            mBasicDiagnosticsEditor.RenameDatabase(ecuQualifierOld, ecuQualifierNew);
        }

        internal void EnableGUI(bool enable)
        {
            mBasicDiagnosticsEditor.EnableGUI(enable);
        }

        internal bool IsDirty()
        {
            return mBasicDiagnosticsEditor.IsDirty;
        }

        internal void OnHelp()
        {
            mCANoeInterface.ShowHelp();
        }

        /// <summary>
        /// F1 on this control and the editor's own help event both end in the same ShowHelp call.
        /// </summary>
        internal void OnHelpRequested(object sender, HelpEventArgs hlpevent)
        {
            mCANoeInterface.ShowHelp();
        }

        internal void OnConfigurationDialog(string ecuName)
        {
            mCANoeInterface.ShowConfigurationDialog(ecuName);
        }

        internal void OnConsoleDialog(string ecuName)
        {
            mCANoeInterface.ShowConsoleDialog(ecuName);
        }

        internal void OnStatusChanged(string status, Image img)
        {
            // Text and image are replaced together, so a null image clears the previous icon.
            mLabelStatus.Text = status;
            mLabelStatus.Image = img;
        }


        internal void OnCommit(List<string> ecuNames, bool silent)
        {
            mCANoeInterface.ChangesCommitted(ecuNames);
        }


        protected override void Dispose(bool disposing)
        {
            // mDisposed makes repeated calls skip the teardown, while base.Dispose still runs
            // every time.
            if (!mDisposed)
            {
                if (disposing)
                {
                    // dispose managed resources
                    HelpRequested -= OnHelpRequested;
                    ParentChanged -= OnParentChanged;
                    // Handlers are removed before the editor is disposed, so events it raises
                    // while disposing no longer reach this control.
                    mBasicDiagnosticsEditor.OnDirtyFlagChanged -= new Editor.OnDirtyFlagChangedHandler(OnDirtyFlagChanged);
                    mBasicDiagnosticsEditor.OnHelp -= new Editor.OnHelpHandler(OnHelp);
                    mBasicDiagnosticsEditor.OnConfigurationDialog -= new Editor.OnConfigurationDialogHandler(OnConfigurationDialog);
                    mBasicDiagnosticsEditor.OnConsoleDialog -= new Editor.OnConsoleDialogHandler(OnConsoleDialog);
                    mBasicDiagnosticsEditor.OnStatusChanged -= new Editor.OnStatusChangedHandler(OnStatusChanged);
                    mBasicDiagnosticsEditor.Dispose();
                    mBasicDiagnosticsEditor = null;

                    mCANoeInterface = null;

                    // free other managed objects that implement IDisposable only
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }

                mDisposed = true;
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.mStatusBar = new System.Windows.Forms.StatusStrip();
            this.mLabelStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.mStatusBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // mStatusBar
            // 
            this.mStatusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mLabelStatus});
            this.mStatusBar.Location = new System.Drawing.Point(0, 718);
            this.mStatusBar.Name = "mStatusBar";
            this.mStatusBar.Size = new System.Drawing.Size(851, 22);
            this.mStatusBar.TabIndex = 0;
            this.mStatusBar.Text = "statusStrip1";
            // 
            // mLabelStatus
            // 
            this.mLabelStatus.Name = "mLabelStatus";
            this.mLabelStatus.Size = new System.Drawing.Size(0, 17);
            // 
            // VBasicDiagnosticsEditorHost
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CausesValidation = false;
            this.Controls.Add(this.mStatusBar);
            this.Name = "VBasicDiagnosticsEditorHost";
            this.Size = new System.Drawing.Size(851, 740);
            this.mStatusBar.ResumeLayout(false);
            this.mStatusBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        private StatusStrip mStatusBar;
        private ToolStripStatusLabel mLabelStatus;
        /// <summary>
        /// Receives the editor's dirty, help, dialog and commit notifications and this control's
        /// help requests; status changes stay local.
        /// </summary>
        private ICANoe mCANoeInterface;
        private Editor mBasicDiagnosticsEditor;

        private bool mInitialized;
        private bool mDisposed = false;
        /// <summary>
        /// Holds the view captured on the last detach; null until the first detach.
        /// </summary>
        private ViewState mViewState;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
