using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Atom.Core.Editors
{
    public class CsvFileOuputEditor : FileNameEditor
    {
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            openFileDialog.CheckFileExists = false;
            openFileDialog.Filter = Atom.Core.FileFilter.CsvOuputFilter;
        }
    }
}
