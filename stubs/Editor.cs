// Stand-in for the diagnostics editor library, which can't be had here: a small working editor
// with only the members that the host control calls. It holds one XML database per ECU, lists
// the ECUs, shows the selected ECU's XML in a text box for editing, and reports through events.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BDEditor.Model.Serializable;

namespace BDEditor
{
    /// <summary>
    /// Edits one XML database per ECU.
    /// </summary>
    public class Editor : IDisposable
    {
        public delegate void OnDirtyFlagChangedHandler(bool isDirty);
        public delegate void OnHelpHandler();
        public delegate void OnConfigurationDialogHandler(string ecuName);
        public delegate void OnConsoleDialogHandler(string ecuName);
        public delegate void OnStatusChangedHandler(string status, Image image);
        public delegate void OnCommitHandler(List<string> ecuNames, bool silent);

        public event OnDirtyFlagChangedHandler OnDirtyFlagChanged;
        public event OnHelpHandler OnHelp;
        public event OnConfigurationDialogHandler OnConfigurationDialog;
        public event OnConsoleDialogHandler OnConsoleDialog;
        public event OnStatusChangedHandler OnStatusChanged;
        public event OnCommitHandler OnCommit;

        public Editor()
        {
            mXmlText = new TextBox();
            mXmlText.Name = "mXmlText";
            mXmlText.Multiline = true;
            mXmlText.Dock = DockStyle.Fill;
            mXmlText.TextChanged += new EventHandler(OnXmlTextChanged);
            mEcuList = new ListBox();
            mEcuList.Name = "mEcuList";
            mEcuList.Dock = DockStyle.Left;
            mEcuList.SelectedIndexChanged += new EventHandler(OnSelectedEcuChanged);
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Top;
            buttons.AutoSize = true;
            buttons.Controls.Add(CreateButton("Configuration...", new EventHandler(OnConfigurationClick)));
            buttons.Controls.Add(CreateButton("Console...", new EventHandler(OnConsoleClick)));
            buttons.Controls.Add(CreateButton("Help", new EventHandler(OnHelpClick)));
            // Docking runs from the last control added, so the list and the buttons take their
            // edges before the text box fills the rest.
            mControl = new Panel();
            mControl.Controls.Add(mXmlText);
            mControl.Controls.Add(buttons);
            mControl.Controls.Add(mEcuList);
            mStatusImage = SystemIcons.Information.ToBitmap();
        }

        public Control Control
        {
            get { return mControl; }
        }

        public bool IsDirty
        {
            get { return mDirty; }
        }

        public void SetDatabase(string ecuName, string xmlData)
        {
            Database database;
            if (mDatabases.TryGetValue(ecuName, out database))
            {
                database.XmlData = xmlData;
                if (ecuName == mEditedEcu)
                {
                    ShowDatabase(ecuName);
                }
            }
            else
            {
                mDatabases.Add(ecuName, new Database(xmlData));
                mEcuList.Items.Add(ecuName);
            }
        }

        public IDatabase GetDatabase(string ecuName)
        {
            Database database;
            return mDatabases.TryGetValue(ecuName, out database) ? database : null;
        }

        public void RemoveDatabase(string ecuName)
        {
            if (mDatabases.Remove(ecuName))
            {
                mChangedEcus.Remove(ecuName);
                if (ecuName == mEditedEcu)
                {
                    ShowDatabase(null);
                }
                mEcuList.Items.Remove(ecuName);
            }
        }

        public void RenameDatabase(string oldEcuName, string newEcuName)
        {
            Database database;
            if (mDatabases.TryGetValue(oldEcuName, out database))
            {
                mDatabases.Remove(oldEcuName);
                mDatabases.Add(newEcuName, database);
                if (mChangedEcus.Remove(oldEcuName))
                {
                    mChangedEcus.Add(newEcuName);
                }
                if (oldEcuName == mEditedEcu)
                {
                    mEditedEcu = newEcuName;
                }
                mEcuList.Items[mEcuList.Items.IndexOf(oldEcuName)] = newEcuName;
            }
        }

        /// <summary>
        /// Writes the text box's unsaved edit into the database of the ECU it shows.
        /// </summary>
        public void CommitPendingActions()
        {
            if (mPending)
            {
                mDatabases[mEditedEcu].XmlData = mXmlText.Text;
                if (!mChangedEcus.Contains(mEditedEcu))
                {
                    mChangedEcus.Add(mEditedEcu);
                }
                mPending = false;
            }
        }

        /// <summary>
        /// Commits all edits, reports the ECUs changed since the last commit and turns clean.
        /// </summary>
        public void CommitData(bool silent)
        {
            CommitPendingActions();
            List<string> changedEcus = mChangedEcus;
            mChangedEcus = new List<string>();
            SetDirty(false);
            if (OnCommit != null)
            {
                OnCommit(changedEcus, silent);
            }
            RaiseStatusChanged("Committed: " + string.Join(", ", changedEcus.ToArray()));
        }

        public void EnableGUI(bool enable)
        {
            mXmlText.ReadOnly = !enable;
        }

        public ViewState GetCurrentViewState()
        {
            return new ViewState(mEcuList.SelectedItem as string);
        }

        public void RestoreViewState(ViewState viewState)
        {
            mEcuList.SelectedItem = viewState.SelectedEcu;
        }

        public void Dispose()
        {
            mControl.Dispose();
            mStatusImage.Dispose();
        }

        private Button CreateButton(string text, EventHandler onClick)
        {
            Button button = new Button();
            button.Text = text;
            button.AutoSize = true;
            button.Click += onClick;
            return button;
        }

        private void ShowDatabase(string ecuName)
        {
            mEditedEcu = ecuName;
            mPending = false;
            mLoading = true;
            mXmlText.Text = (ecuName != null) ? mDatabases[ecuName].XmlData : string.Empty;
            mLoading = false;
        }

        private void SetDirty(bool dirty)
        {
            if (mDirty != dirty)
            {
                mDirty = dirty;
                if (OnDirtyFlagChanged != null)
                {
                    OnDirtyFlagChanged(dirty);
                }
            }
        }

        private void RaiseStatusChanged(string status)
        {
            if (OnStatusChanged != null)
            {
                OnStatusChanged(status, mStatusImage);
            }
        }

        private void OnSelectedEcuChanged(object sender, EventArgs e)
        {
            CommitPendingActions();
            ShowDatabase(mEcuList.SelectedItem as string);
            RaiseStatusChanged((mEditedEcu != null) ? "Editing " + mEditedEcu : "No ECU selected");
        }

        private void OnXmlTextChanged(object sender, EventArgs e)
        {
            if (!mLoading && mEditedEcu != null)
            {
                mPending = true;
                SetDirty(true);
            }
        }

        private void OnConfigurationClick(object sender, EventArgs e)
        {
            if (mEditedEcu != null && OnConfigurationDialog != null)
            {
                OnConfigurationDialog(mEditedEcu);
            }
        }

        private void OnConsoleClick(object sender, EventArgs e)
        {
            if (mEditedEcu != null && OnConsoleDialog != null)
            {
                OnConsoleDialog(mEditedEcu);
            }
        }

        private void OnHelpClick(object sender, EventArgs e)
        {
            if (OnHelp != null)
            {
                OnHelp();
            }
        }

        private Dictionary<string, Database> mDatabases = new Dictionary<string, Database>();
        private List<string> mChangedEcus = new List<string>();
        private Panel mControl;
        private ListBox mEcuList;
        private TextBox mXmlText;
        private Image mStatusImage;
        private string mEditedEcu;
        private bool mPending;
        private bool mLoading;
        private bool mDirty;
    }
}

namespace BDEditor.Model.Serializable
{
    /// <summary>
    /// One ECU's database.
    /// </summary>
    public interface IDatabase
    {
        string XmlData { get; }
    }

    internal class Database : IDatabase
    {
        public Database(string xmlData)
        {
            XmlData = xmlData;
        }

        public string XmlData { get; set; }
    }

    /// <summary>
    /// What the editor shows: the selected ECU.
    /// </summary>
    [Serializable]
    public class ViewState
    {
        public ViewState(string selectedEcu)
        {
            mSelectedEcu = selectedEcu;
        }

        public string SelectedEcu
        {
            get { return mSelectedEcu; }
        }

        private string mSelectedEcu;
    }
}
