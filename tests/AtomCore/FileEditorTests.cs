/*
 * Checks that each file editor, when asked to initialise an open-file dialog, sets the filter
 * matching its file kind.
 */
using System.Windows.Forms;
using Atom.Core;
using Atom.Core.Editors;
using Xunit;

namespace Atom.Tests.AtomCore
{
    public class FileEditorTests
    {
        /// <summary>
        /// These nested subclasses only make the protected InitializeDialog callable from the test.
        /// </summary>
        class All : AllFileEditor { public void Init(OpenFileDialog d) => InitializeDialog(d); }
        class Csv : CsvFileEditor { public void Init(OpenFileDialog d) => InitializeDialog(d); }
        class CsvOutput : CsvFileOutputEditor { public void Init(OpenFileDialog d) => InitializeDialog(d); }

        [Fact]
        public void Each_editor_sets_its_dialog_filter()
        {
            using (var dialog = new OpenFileDialog())
            {
                new All().Init(dialog);
                Assert.Equal(FileFilter.AllFilter, dialog.Filter);
                // The all-files editor also lets the dialog accept a name that does not exist yet.
                Assert.False(dialog.CheckFileExists);
                new Csv().Init(dialog);
                Assert.Equal(FileFilter.CsvFilter, dialog.Filter);
                new CsvOutput().Init(dialog);
                Assert.Equal(FileFilter.CsvOutputFilter, dialog.Filter);
            }
        }
    }
}
