/*
 * Moves each newly created element into a folder chosen by its stereotype: Decision elements go to
 * a Decisions package, all others to an Elements package. The event hook checks the license,
 * stores the repository in a field that the helpers read, and tests the element's current package.
 * If the element is misplaced, it finds or creates the target package under the parent and
 * reassigns the element to it.
 */
using System;
using ACES_Commons;

namespace ACES_Element_Relocator
{
    public class Main : ACES_Commons.ACESBase
    {
        const string DECISIONS_FOLDER_NAME = "Decisions";
        const string DECISIONS_ELEMENT_STEREOTYPE = "Decision";
        const string ELEMENTS_FOLDER_NAME = "Elements";

        /// <summary>
        /// Set on each new-element event before any helper runs, because getParentPackage and
        /// GetSubPackage read it.
        /// </summary>
        EA.Repository Repository;

        public override bool EA_OnPostNewElement(EA.Repository Repository, EA.EventProperties info)
        {
            // Returns true on every path; without a valid license the element stays where it was
            // created.
            if (!LicenseValid)
                return true;

            this.Repository = Repository;

            // The first event property holds the new element's ID, which is converted to an int
            // for the lookup.
            EA.Element newElement = Repository.GetElementByID(Convert.ToInt32(info.Get(0).Value));

            if (!IsInCorrectLocation(newElement))
            {
                EA.Package targetSubPackage = GetSubPackage(newElement);

                // The package change is stored in the repository only once Update is called.
                newElement.PackageID = targetSubPackage.PackageID;
                newElement.Update();
            }

            return true;
        }

        private EA.Package GetSubPackage(EA.Element element)
        {
            EA.Package parentPackage = getParentPackage(element);
            EA.Package subPackage = null;

            // An element made in the other folder moves to the sibling folder, not into a nested one.
            if (parentPackage.Name == DECISIONS_FOLDER_NAME || parentPackage.Name == ELEMENTS_FOLDER_NAME)
                parentPackage = Repository.GetPackageByID(parentPackage.ParentID);

            // Example: a Decision created in P/Elements has P as its parent after the step above,
            // so it goes to P/Decisions, which is created if absent.
            if (element.Stereotype == DECISIONS_ELEMENT_STEREOTYPE)
            {
                subPackage = findSubPackage(parentPackage, DECISIONS_FOLDER_NAME);

                if (subPackage == null)
                {
                    subPackage = createSubPackage(parentPackage, DECISIONS_FOLDER_NAME);
                }
            }
            else
            {
                subPackage = findSubPackage(parentPackage, ELEMENTS_FOLDER_NAME);

                if (subPackage == null)
                {
                    subPackage = createSubPackage(parentPackage, ELEMENTS_FOLDER_NAME);
                }
            }

            return subPackage;
        }

        private EA.Package findSubPackage(EA.Package parentPackage, string folderName)
        {
            EA.Package subPackage = null;

            // Scans every child package, so with duplicate names the last match wins; returns null
            // when nothing matches.
            foreach (EA.Package package in parentPackage.Packages)
            {
                if (package.Name == folderName)
                    subPackage = package;
            }

            return subPackage;
        }

        private EA.Package createSubPackage(EA.Package parentPackage, string folderName)
        {
            EA.Package subPackage = parentPackage.Packages.AddNew(folderName, "Package");
            // Saves the new package so it exists before the element is moved into it.
            subPackage.Update();
            return subPackage;
        }

        private bool IsInCorrectLocation(EA.Element element)
        {
            EA.Package parentPackage = getParentPackage(element);

            // A decision is in place in a Decisions folder, any other element in an Elements folder.
            if (element.Stereotype == DECISIONS_ELEMENT_STEREOTYPE && parentPackage.Name == DECISIONS_FOLDER_NAME
                || element.Stereotype != DECISIONS_ELEMENT_STEREOTYPE && parentPackage.Name == ELEMENTS_FOLDER_NAME)
                return true;

            return false;
        }

        private EA.Package getParentPackage(EA.Element element)
        {
            return Repository.GetPackageByID(element.PackageID);
        }
    }
}
