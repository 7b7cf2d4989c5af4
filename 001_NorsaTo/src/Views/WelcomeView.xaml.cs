/*
 * On construction, loads eula.rtf from the bootstrapper assembly's folder into EulaTextBox as RTF.
 * If the file is absent, the box keeps whatever its markup defined.
 */
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace NorsaTo.Views
{
    public partial class WelcomeView : UserControl
    {
        string EulaFileName = "eula.rtf";

        public WelcomeView()
        {
            InitializeComponent();
            // Path.Combine throws if InstallBA.AssemblyPath is null, so this depends on Run
            // setting it before the window is built.
            LoadTextDocument(Path.Combine(InstallBA.AssemblyPath, EulaFileName));
        }

        private void LoadTextDocument(string fileName)
        {
            if (File.Exists(fileName))
            {
                // The range spans the whole document, so loading the file replaces all of the
                // existing content.
                TextRange textRange = new TextRange(EulaTextBox.Document.ContentStart, EulaTextBox.Document.ContentEnd);
                FileStream fileStream = new FileStream(fileName, FileMode.OpenOrCreate);
                textRange.Load(fileStream, DataFormats.Rtf);
                fileStream.Close();
            }
        }
    }
}
