/*
 * A file-name picker for a CSV output: the chosen file need not exist yet, and CSV or all files
 * are listed.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Atom.Core.Editors
{
    public class CsvFileOutputEditor : FileNameEditor
    {
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            openFileDialog.CheckFileExists = false;
            openFileDialog.Filter = Atom.Core.FileFilter.CsvOutputFilter;
        }
    }
}
