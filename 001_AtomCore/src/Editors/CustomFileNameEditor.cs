/*
 * Base for modal file-name editors: subclasses supply the filter text and may change the filter
 * index.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Atom.Core.Editors
{
    public abstract class CustomFileNameEditor : FileNameEditor
    {
        protected virtual int FilterIndex
        {
            get { return 0; }
        }

        protected abstract string FilesFilter
        {
            get;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// The dialog starts on the current value, in the directory that
        /// PathTools.GetFirstValidDirectory returns for it. The chosen name is read before the
        /// dialog is disposed. Cancelling returns the original value object unchanged.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = FilesFilter;
            fileDialog.FilterIndex = FilterIndex;
            fileDialog.CheckFileExists = false;

            string oldValue = (value != null) ? value.ToString() : string.Empty;
            fileDialog.FileName = oldValue;
            fileDialog.InitialDirectory = Atom.Core.PathTools.GetFirstValidDirectory(oldValue);

            DialogResult dr = fileDialog.ShowDialog();
            string newValue = fileDialog.FileName;

            fileDialog.Dispose();

            if (dr == DialogResult.OK)
                return newValue;

            return value;
        }
    }
}
