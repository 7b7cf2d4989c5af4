/*
 * Contract for handing a list of external command-line arguments to the app; it returns a bool.
 */
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
