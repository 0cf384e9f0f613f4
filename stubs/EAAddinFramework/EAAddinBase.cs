// Stand-in: a small working replacement of the add-in framework's base class, written from its
// callers in this repository; the real framework is not served by any registry.
namespace EAAddinFramework
{
    public class EAAddinBase
    {
        protected string menuHeader;
        protected string[] menuOptions;

        public virtual string EA_Connect(EA.Repository Repository)
        {
            return "a string";
        }

        public virtual object EA_GetMenuItems(EA.Repository Repository, string Location, string MenuName)
        {
            if (MenuName == "")
            {
                return this.menuHeader;
            }
            if (MenuName == this.menuHeader)
            {
                return this.menuOptions;
            }
            return "";
        }

        public virtual void EA_MenuClick(EA.Repository Repository, string Location, string MenuName, string ItemName)
        {
        }

        public virtual bool EA_OnPostNewElement(EA.Repository Repository, EA.EventProperties Info)
        {
            return false;
        }
    }
}
