using System.Collections.Generic;

namespace AntivirusProject
{
    /// <summary>
    /// An application that takes the command line of a later start of itself.
    /// </summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
