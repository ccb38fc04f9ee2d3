using BelviMex;
using BelviMex.CoreClasses;

namespace BelviMex.FirebaseManager
{
    /// <summary>
    /// The registered Firebase manager. Nothing in the code asks it for a request, so it only
    /// takes its place among the core's managers.
    /// </summary>
    internal class LgFirebaseManagerImplementation : ILgFirebaseManager
    {
        internal LgFirebaseManagerImplementation()
            : base()
        {
        }
    }
}
