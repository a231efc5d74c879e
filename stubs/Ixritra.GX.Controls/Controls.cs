/*
 * STAND-IN for the host's control library (Ixritra.GX.Controls), which can't be had here: plain
 * WinForms controls with only the members that the dialogs use.
 * - INI ties each parameter's buddy control to the host setting GroupName/Name: RefreshControls
 *   loads them, SyncDiskToMatchCurrentControls stores them, GetString reads the control.
 * - BaseForm.InitializeForm loads the form's INI values, closing with OK stores them, and
 *   bValidateDialog refuses an empty file control through ControlErrorProvider and
 *   FormatINIErrorString.
 * - FileEditControl is a text box with a browse button for its Filters.
 */
namespace Ixritra.GX.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using GeoEngine.Core.GXNet;
    using Ixritra.GX.Controls.Helpers;

    /// <summary>
    /// BaseForm finds its INI components by reflection over the instance fields, public or not, of
    /// the form's runtime type, so an INI held only in a property or a local is neither loaded by
    /// InitializeForm nor stored on OK; of the parameter arrays only StringParameters is ever read
    /// or written, and GetString throws ArgumentException for a name it lacks. Validation walks
    /// every nested FileEditControl, clears its error mark when it holds non-blank text, and
    /// collects one line per blank control for the warning box.
    /// </summary>
    public enum FileOpenSaveEnum
    {
        Open = 0,
        Save = 1
    }

    public enum FileMustExistEnum
    {
        No = 0
    }

    public enum FileMustBeWriteableEnum
    {
        NotNecessary = 0
    }

    public class BaseForm : Form
    {
        private readonly ErrorProvider errorProvider = new ErrorProvider();

        public BaseForm()
        {
        }

        /// <summary>
        /// iGeo is the host's handle for the calling program; the stand-in needs none.
        /// </summary>
        public BaseForm(int iGeo)
            : this()
        {
        }

        public string HelpTopicID { get; set; }

        protected ErrorProvider ControlErrorProvider
        {
            get { return errorProvider; }
        }

        public bool bValidateDialog()
        {
            string errors = string.Empty;
            if (bValidateDialog(ref errors, true))
            {
                return true;
            }
            MessageBox.Show(this, errors, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        public virtual bool bValidateDialog(ref string strINIError, bool bUseErrorProvider)
        {
            bool valid = true;
            foreach (FileEditControl file in Descendants(this).OfType<FileEditControl>())
            {
                string message = file.CurrentValue().Trim().Length == 0 ? "A file name is required." : string.Empty;
                if (bUseErrorProvider)
                {
                    errorProvider.SetError(file, message);
                }
                if (message.Length > 0)
                {
                    strINIError += file.FormatINIErrorString(message);
                    valid = false;
                }
            }
            return valid;
        }

        protected virtual void InitializeForm()
        {
            foreach (INI ini in Settings())
            {
                ini.RefreshControls();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                foreach (INI ini in Settings())
                {
                    ini.SyncDiskToMatchCurrentControls();
                }
            }
            base.OnFormClosed(e);
        }

        private static IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>
        /// The INI components that the derived form holds.
        /// </summary>
        private IEnumerable<INI> Settings()
        {
            return GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Where(f => typeof(INI).IsAssignableFrom(f.FieldType))
                .Select(f => (INI)f.GetValue(this))
                .Where(ini => ini != null);
        }
    }

    public class INI : Component
    {
        public INI(IContainer container)
        {
            container.Add(this);
            StringParameters = new StringParameter[0];
        }

        public string GroupName { get; set; }

        public StringParameter[] StringParameters { get; set; }

        public IntParameter[] IntParameters { get; set; }

        public RealParameter[] RealParameters { get; set; }

        public GSColorParameter[] GSColorParameters { get; set; }

        /// <summary>
        /// Loads each control from its setting, or from its default when the setting is empty.
        /// </summary>
        public void RefreshControls()
        {
            foreach (StringParameter parameter in StringParameters)
            {
                string value = string.Empty;
                CSYS.GtString(GroupName, parameter.Name, ref value);
                parameter.BuddyControl.Text = value.Length > 0 ? value : parameter.DefaultValue;
            }
        }

        public void SyncDiskToMatchCurrentControls()
        {
            foreach (StringParameter parameter in StringParameters)
            {
                CSYS.SetString(GroupName, parameter.Name, parameter.BuddyControl.Text);
            }
        }

        public string GetString(string name)
        {
            StringParameter parameter = StringParameters.FirstOrDefault(p => p.Name == name);
            if (parameter == null)
            {
                throw new ArgumentException("No parameter " + name + " in " + GroupName + ".");
            }
            return parameter.BuddyControl.Text;
        }
    }

    public class INIParameter
    {
        public Control BuddyControl { get; set; }

        public string HelpDescription { get; set; }

        public string Name { get; set; }
    }

    public class StringParameter : INIParameter
    {
        public string DefaultValue { get; set; }
    }

    public class IntParameter : INIParameter
    {
    }

    public class RealParameter : INIParameter
    {
    }

    public class GSColorParameter : INIParameter
    {
    }

    public class FileEditControl : UserControl
    {
        private readonly TextBox textBox = new TextBox();
        private readonly Button browseButton = new Button();

        public FileEditControl()
        {
            browseButton.Text = "...";
            browseButton.Width = 24;
            browseButton.Dock = DockStyle.Right;
            browseButton.Click += Browse;
            textBox.Dock = DockStyle.Fill;
            Controls.Add(textBox);
            Controls.Add(browseButton);
            Filters = new FileFilters[0];
        }

        public Control ErrorProviderBuddy { get; set; }

        public FileMustBeWriteableEnum FileMustBeWriteable { get; set; }

        public FileMustExistEnum FileMustExist { get; set; }

        public FileOpenSaveEnum FileOpenSave { get; set; }

        public FileFilters[] Filters { get; set; }

        public override string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        public string CurrentValue()
        {
            return textBox.Text;
        }

        public void GetFilePath(ref string path)
        {
            path = textBox.Text;
        }

        /// <summary>
        /// One line of an error list, named by the buddy label when there is one.
        /// </summary>
        public string FormatINIErrorString(string message)
        {
            return (ErrorProviderBuddy != null ? ErrorProviderBuddy.Text : Name) + ": " + message + Environment.NewLine;
        }

        private void Browse(object sender, EventArgs e)
        {
            using (FileDialog dialog = FileOpenSave == FileOpenSaveEnum.Save ? (FileDialog)new SaveFileDialog() : new OpenFileDialog())
            {
                dialog.Filter = string.Join("|", Filters.Select(FileFilterText).Concat(new[] { "All files (*.*)|*.*" }));
                dialog.FileName = textBox.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBox.Text = dialog.FileName;
                }
            }
        }

        private static string FileFilterText(FileFilters filter)
        {
            switch (filter)
            {
                case FileFilters.CSVs:
                    return "CSV files (*.csv)|*.csv";
                case FileFilters.Databases:
                    return "Databases (*.gdb)|*.gdb";
                default:
                    return "Voxels (*.vox)|*.vox";
            }
        }
    }

    public class LabelControl : Label
    {
        public Control BuddyControl { get; set; }
    }

    public class ButtonControl : Button
    {
        public Size RealMaximumSize { get; set; }

        public Size RealMinimumSize { get; set; }
    }

    public class PanelControl : Panel
    {
    }

    /// <summary>
    /// The host's button for advanced options; the exports add none.
    /// </summary>
    public class AdvancedButtonControl : Button
    {
        public AdvancedButtonControl()
        {
            Text = "Advanced";
        }
    }

    public class RadioButtonControl : RadioButton
    {
        public AutoSizeMode AutoSizeMode { get; set; }

        /// <summary>
        /// The value this button stands for in its group's setting.
        /// </summary>
        public int EnumValue { get; set; }

        public Control ErrorProviderBuddy { get; set; }

        public Size RealMaximumSize { get; set; }

        public Size RealMinimumSize { get; set; }
    }
}

namespace Ixritra.GX.Controls.Helpers
{
    public enum FileFilters
    {
        CSVs = 1,
        Databases = 2,
        VOXEL = 3
    }
}
