using System;
using System.Collections.Generic;
using EA;
using System.Xml;
using System.IO;

namespace ACES_Commons
{
    public class CopyHelper
    {
        private Repository repository;
        private XMLHelper xmlHelper;

        public CopyHelper(Repository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }
            this.repository = repository;
            this.xmlHelper = new XMLHelper(repository);
        }

        /// <summary>
        /// copies the given model elements in a new package in the given parent package with new xmi.ids for elements and relationships (connectors)
        /// </summary>
        /// <param name="parentPackage">the parent package into which the new package should be placed</param>
        /// <param name="packageName">the name of the new package that copies should be copied into</param>
        /// <param name="elementGUIDs">a list of element guids of the object that should be copied</param>
        /// <returns>the new package</returns>
        public EA.Package copyElementsIntoNewPackageWithStrippedGUIDs(EA.Package parentPackage, string packageName, List<string> elementGUIDs)
        {
            if (parentPackage == null)
            {
                throw new ArgumentNullException("parentPackage");
            }
            if (packageName == null || packageName.Equals(""))
            {
                throw new ArgumentException("packageName");
            }
            if (elementGUIDs == null)
            {
                throw new ArgumentNullException("elementGUIDs");
            }
            Project project = repository.GetProjectInterface();
            List<string> ownedElements = new List<string>();

            foreach (string guid in elementGUIDs)
            {
                if (guid == null || guid.Equals(""))
                {
                    continue;
                }
                // null or empty guids are skipped silently, but a guid that does not resolve is
                // passed on to the helper as it is
                ownedElements.Add(xmlHelper.getElementXmlString(repository.GetElementByGuid(guid)));
            }
            string xmiString = xmlHelper.getXmiStringForNewPackageWithOwnedElements(packageName, ownedElements);
            // the package is built as one XMI document and imported under the parent; an empty
            // returned guid means the import failed, and null is returned
            string newPackageGUID = project.ImportPackageXMI(project.GUIDtoXML(parentPackage.PackageGUID), xmiString, 1, 1);
            if (newPackageGUID == null || newPackageGUID.Equals(""))
            {
                return null;
            }
            EA.Package result = repository.GetPackageByGuid(newPackageGUID);
            result.Elements.Refresh();
            result.Update();
            return result;
        }

        /// <summary>
        /// copies the given elements into the given package with new xmi ids
        /// </summary>
        /// <param name="package">the package the element should be copied into</param>
        /// <param name="elementGUIDs">a list of element guids that should be copied into the given package</param>
        public void copyElementsIntoPackageWithStrippedGUIDs(EA.Package package, List<string> elementGUIDs)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            if (elementGUIDs == null)
            {
                throw new ArgumentNullException("elementGUIDs");
            }

            Project project = repository.GetProjectInterface();
            EA.Package parentPackage = repository.GetPackageByID(package.ParentID);
            // the elements first get fresh ids by a round trip through a temporary sibling
            // package, which is deleted again below
            EA.Package copyPackage = this.copyElementsIntoNewPackageWithStrippedGUIDs(parentPackage, "temp_elementcopy", elementGUIDs);
            if (copyPackage == null)
            {
                throw new Exception("The elements could not be copied, the import of the temporary package failed!");
            }

            //export the target package so that we get a xmi fragment with the contained model items
            project.ExportPackageXMI(project.GUIDtoXML(package.PackageGUID), EA.EnumXMIType.xmiEADefault, 1, -1, 0, 0, Path.GetTempPath() + "temp_targetpackage.xml");
            string packageXml = File.ReadAllText(Path.GetTempPath() + "temp_targetpackage.xml");
            File.Delete(Path.GetTempPath() + "temp_targetpackage.xml");
            //load the xml into a new document
            XmlDocument tempPackageDoc = new XmlDocument();
            tempPackageDoc.LoadXml(packageXml);
            XmlNode tempXmiNode = tempPackageDoc.DocumentElement;
            //get the packages nsmap id
            string packageNSMSXmiID = project.GUIDtoXML(package.PackageGUID).Replace("EAID", "EAPK");
            //get a xmlNamespaceManager to work with the xml (namespaces!)
            XmlNamespaceManager NSMan = new XmlNamespaceManager(tempPackageDoc.NameTable);
            NSMan.AddNamespace("UML", "omg.org/UML1.3");
            //get the element container node
            XmlNode packageNode = tempXmiNode.SelectSingleNode("//UML:Package[@xmi.id='" + packageNSMSXmiID + "']/UML:Namespace.ownedElement/.", NSMan);

            //refresh the copy package
            copyPackage = repository.GetPackageByGuid(copyPackage.PackageGUID);
            //iterate over all copied elements and import them into the target package xml
            //also set the correct namespace id and package name in the taggedValue nodes
            foreach (Element element in copyPackage.Elements)
            {
                //get the xml of the current element
                string elementXml = xmlHelper.getElementXmlString(element);
                //create a xmlDoc to allow parsing the xml
                XmlDocument elementDoc = new XmlDocument();
                elementDoc.LoadXml(elementXml);
                //create a xmlNamespaceManager to allow namespace enabled xpath queries
                XmlNamespaceManager elementNSMan = new XmlNamespaceManager(elementDoc.NameTable);
                elementNSMan.AddNamespace("UML", "omg.org/UML1.3");
                //get the root node
                XmlNode elementRootNode = elementDoc.DocumentElement;
                //set the package taggedvalue value to the correct packageNSMSXmiID
                XmlElement element_package_ns_tag = (XmlElement)elementRootNode.SelectSingleNode("//UML:ModelElement.taggedValue/UML:TaggedValue[@tag='package']", elementNSMan);
                // the package and package_name tags are pointed at the target, or the imported
                // elements would go back to the temp package
                element_package_ns_tag.SetAttribute("value", packageNSMSXmiID);
                //set the package name taggedvalue valie to the target packages name
                XmlElement element_package_name_tag = (XmlElement)elementRootNode.SelectSingleNode("//UML:ModelElement.taggedValue/UML:TaggedValue[@tag='package_name']", elementNSMan);
                element_package_name_tag.SetAttribute("value", package.Name);
                //import the changed element xml into the target package xml node and append it to the target package
                XmlNode importedNode = packageNode.OwnerDocument.ImportNode(elementRootNode, true);
                packageNode.AppendChild(importedNode);
            }
            //delete the no longer needed temporary copyPackage
            (new PackageHelper(repository, copyPackage)).delete();

            //get the final xml string
            string newPackageXml = tempPackageDoc.OuterXml;
            //import the xml into the target package (this will overwrite existing models items by their xmi.id)
            project.ImportPackageXMI(project.GUIDtoXML(package.PackageGUID), newPackageXml, 1, 0);
            package.Elements.Refresh();
        }

        /// <summary>
        /// copies the given connector and its connected model elements into the given package with stripped xmi ids
        /// </summary>
        /// <param name="package">the target package that the elements and connector should be copied into</param>
        /// <param name="connectorGUID">the guid of the connector to copy</param>
        /// <returns>the guid of the copied connector</returns>
        public string copyConnectorIntoPackageWithStrippedGUIDs(EA.Package package, string connectorGUID)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            if(connectorGUID == null || connectorGUID.Equals("")) {
                throw new ArgumentException("connectorGUID");
            }

            // both ends are read from the live model, and no null check is made on guids that do
            // not resolve
            string connectorXml = this.xmlHelper.getConnectorXmlString(repository.GetConnectorByGuid(connectorGUID));
            List<string> connElementGUIDs = this.xmlHelper.getElementGUIDsFromConnectorXml(connectorXml);
            List<string> xmlList = new List<string>();
            xmlList.Add(connectorXml);
            foreach (string guid in connElementGUIDs)
            {
                string rootElementXmlString = xmlHelper.getElementXmlString(repository.GetElementByGuid(guid));
                xmlList.Add(rootElementXmlString);
            }
            return xmlHelper.copyConnectorWithConnectedElementsAsXMLIntoPackageWithStrippedGUIDs(package, xmlList);
        }

        /// <summary>
        /// copies the given connectors and their connected model elements into the given package with stripped xmi ids
        /// </summary>
        /// <param name="package">the target package that the elements and connectors should be copied into</param>
        /// <param name="connectorGUIDs">a list of guids of the connectors to copy</param>
        /// <returns>the guids of the copied connectors</returns>
        public List<string> copyConnectorsIntoPackageWithStrippedGUIDs(EA.Package package, List<string> connectorGUIDs)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            if (connectorGUIDs == null)
            {
                throw new ArgumentNullException("connectorGUIDs");
            }
            List<string> xmlList = new List<string>();
            foreach (string connGUID in connectorGUIDs)
            {
                // as with the baseline version, one flat list of fragments goes into a single
                // import call, with an end shared by two connectors listed once
                string connectorXml = this.xmlHelper.getConnectorXmlString(repository.GetConnectorByGuid(connGUID));
                List<string> connElementGUIDs = this.xmlHelper.getElementGUIDsFromConnectorXml(connectorXml);
                xmlList.Add(connectorXml);
                foreach (string guid in connElementGUIDs)
                {
                    string rootElementXmlString = xmlHelper.getElementXmlString(repository.GetElementByGuid(guid));
                    if (!xmlList.Contains(rootElementXmlString))
                    {
                        xmlList.Add(rootElementXmlString);
                    }
                }
            }
            return xmlHelper.copyConnectorsWithConnectedElementsAsXMLIntoPackageWithStrippedGUIDs(package, xmlList);
        }
    }
}
