using System;

namespace Gardalor.Archiving
{
    // The rest of this class (its attributes) stands in Main.cs, which is not yet in the build; DbSaverBase.Start
    // throws it when the saver is already running.
    partial class DbManagerAlreadyStartedException : Exception { }
}
