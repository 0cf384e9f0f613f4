/*
 * Serves as a shared base for add-ins built on the EAAddinFramework base, giving subclasses a
 * protected constant string and a license flag that starts true.
 */
using EA;

namespace ACES_Commons
{
    /// <summary>
    /// base class for addins
    /// </summary>
    public class ACESBase : EAAddinFramework.EAAddinBase
    {
        protected const string ValidationKey = "AMAAMACnrEeGaY9pFsRHqH0YyRt8S5tkp/qvyQ6C0YM8AztMlgWhzMkv1TIKyrfTt9dm2xUDAAEAAQ==";
        protected bool LicenseValid = true;
        public ACESBase()
        {
        }
    }
}
