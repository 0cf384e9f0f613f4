/*
 * Answers containment questions about one EA package and can delete it. Elements, connectors and
 * diagrams are reduced to their owning package, and containsPackage then climbs parent IDs through
 * the repository until it meets this package or reaches a package whose ParentID is 0. delete
 * removes the package from the repository's Models collection when it is a model, and otherwise
 * from its parent's Packages collection.
 */
using EA;
using System;
namespace ACES_Commons
{
    public class PackageHelper
    {
        private Repository repository;
        private Package package;

        public PackageHelper(Repository repository, Package package)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            this.repository = repository;
            this.package = package;
        }

        /// <summary>
        /// A null element gives false. Otherwise containment is decided by the element's owning
        /// package, so an element placed directly in this package counts as contained.
        /// </summary>
        public bool containsElement(Element element)
        {
            if (element == null)
            {
                return false;
            }

            var elementParentPackage = repository.GetPackageByID(element.PackageID);
            return containsPackage(elementParentPackage);
        }

        /// <summary>
        /// A package counts as containing itself. Example: for the chain 7 -&gt; 3 -&gt; 1 (root,
        /// ParentID 0) and this package's ID 3, the loop checks 7, moves to 3, matches and returns
        /// true; with this ID 9 it ends at 1 and returns false.
        /// </summary>
        public bool containsPackage(Package containedPackage)
        {
            if (containedPackage == null)
            {
                return false;
            }

            var potentiallyContainedPackage = containedPackage;

            // go up the parent heirarchy until you reach package, or find that it is not contained
            while (potentiallyContainedPackage.ParentID != 0)
            {
                if (package.PackageID == potentiallyContainedPackage.PackageID)
                {
                    return true;
                }
                potentiallyContainedPackage = repository.GetPackageByID(potentiallyContainedPackage.ParentID);
            }

            // The loop stops before testing the package whose ParentID is 0, so that package is
            // compared here. This lets a top-level package be found as containing itself or as the
            // ancestor.
            if (package.PackageID == potentiallyContainedPackage.PackageID)
            {
                return true;
            }

            // package is not contained by package, return false
            return false;
        }

        public bool containsConnector(Connector connector)
        {
            if (connector == null)
            {
                return false;
            }
            // A connector is contained only when both its client and its supplier elements lie
            // inside this package. The && skips the supplier lookup when the client is outside.
            return containsElement(repository.GetElementByID(connector.ClientID)) && containsElement(repository.GetElementByID(connector.SupplierID));
        }

        public bool containsDiagram(Diagram diagram)
        {
            if (diagram == null)
            {
                return false;
            }
            // A diagram is contained when the package that holds it is this package or lies below
            // it.
            return containsPackage(repository.GetPackageByID(diagram.PackageID));
        }

        public bool delete()
        {
            // Models are matched by PackageID and child packages by GUID. Each path removes only
            // the first match, refreshes the collection afterwards, and returns false when the
            // package is not found.
            if (package.IsModel)
            {
                // package is model
                Int16 index = -1;
                for (Int16 i = 0; i < repository.Models.Count; i++)
                {
                    if (package.PackageID.Equals(((Package)repository.Models.GetAt(i)).PackageID))
                    {
                        index = i;
                        break;
                    }
                }

                if (index != -1)
                {
                    repository.Models.Delete(index);
                    repository.Models.Refresh();
                    return true;
                }
                return false;
            }
            else
            {
                // package is not a model
                var parentPackage = repository.GetPackageByID(package.ParentID);
                // The index search mirrors the model branch but runs over the parent's Packages
                // collection.
                Int16 index = -1;
                for (Int16 i = 0; i < parentPackage.Packages.Count; i++)
                {
                    if (package.PackageGUID.Equals(((Package)parentPackage.Packages.GetAt(i)).PackageGUID))
                    {
                        index = i;
                        break;
                    }
                }

                if (index != -1)
                {
                    parentPackage.Packages.Delete(index);
                    parentPackage.Packages.Refresh();
                    return true;
                }
                return false;
            }
        }

    }
}
