/*
 * Copies EA elements and connectors into a package by round-tripping XMI through the EA project
 * interface. Elements and connectors are first read out as XML fragments. To copy them, the target
 * package is exported to the temp folder, the fragments are appended under its ownedElement node
 * with package references rewritten, and the whole document is imported back over the package. The
 * connector copy methods first import the fragments as a temporary package beside the target and
 * export it again, so the fragments carry the ids that import gave them. They then delete that
 * package before the final import.
 */
using EA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ACES_Commons
{

    public class XMLHelper
    {
        /// <summary>
        /// This namespace URI is bound to the UML prefix for every XPath query below. It matches
        /// the xmlns:UML declaration in the XMI header that
        /// getXmiStringForNewPackageWithOwnedElements writes.
        /// </summary>
        private const string UML_NAMESPACE = "omg.org/UML1.3";

        private Repository repository;

        /// <summary>
        /// Only the repository is held. Each method fetches the project interface from it again, so
        /// no other state is shared between calls.
        /// </summary>
        public XMLHelper(Repository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }
            this.repository = repository;
        }

        /// <summary>
        /// Converts the root node's xmi.id back to an EA GUID. It is used on connector and message
        /// nodes taken from an exported package. Null or empty input throws ArgumentException, and
        /// a root without xmi.id throws when .Value is read.
        /// </summary>
        private string getGUIDFromConnectorOrElementXML(string xml)
        {
            if (xml == null || xml.Equals(""))
            {
                throw new System.ArgumentException("xml");
            }

            var project = repository.GetProjectInterface();

            // get the xmi.id from the exported link or element
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            // Every XmlDocument in this class has XmlResolver set to null, so loading never
            // resolves external resources.
            doc.LoadXml(xml);

            XmlNode main = doc.DocumentElement;

            return project.XMLtoGUID(main.Attributes["xmi.id"].Value);
        }

        /// <summary>
        /// Wraps the given fragments into a complete XMI 1.1 document holding one UML:Model named
        /// packageName, so they can be imported in one call as a new package. Fragments are
        /// concatenated in list order and null entries are skipped. An empty list gives a model
        /// with an empty ownedElement node.
        /// </summary>
        internal string getXmiStringForNewPackageWithOwnedElements(string packageName, List<string> ownedElementXmlList)
        {

            if (packageName.Equals("") || packageName == null)
            {
                throw new ArgumentException("packageName");
            }
            const string startXmi = "<?xml version=\"1.0\" encoding=\"windows-1252\"?><XMI xmi.version=\"1.1\" xmlns:UML=\"omg.org/UML1.3\"><XMI.header><XMI.documentation><XMI.exporter>Enterprise Architect</XMI.exporter><XMI.exporterVersion>2.5</XMI.exporterVersion></XMI.documentation></XMI.header><XMI.content>";
            // The model gets a fresh random GUID in braces, converted to XMI id form by GUIDtoXML,
            // so each call yields a distinct package id.
            var uml_model = "<UML:Model name=\"" + packageName + "\" xmi.id=\"" + repository.GetProjectInterface().GUIDtoXML("{"+Guid.NewGuid().ToString()+"}") + "\"><UML:Namespace.ownedElement>";
            const string uml_model_end = "</UML:Namespace.ownedElement></UML:Model>";
            const string endXmi = "</XMI.content></XMI>";

            // The header and model opening come first and the closing tags last, so the fragments
            // end up inside UML:Namespace.ownedElement.
            var xml = startXmi + uml_model;

            foreach (var ownedElement in ownedElementXmlList)
            {
                if (ownedElement != null)
                {
                xml += ownedElement;
                }
            }

            xml += uml_model_end + endXmi;

            return xml;
        }

        /// <summary>
        /// Asks EA for the element's XMI by its XML-form id and returns the first child under the
        /// Element wrapper as a string. This fragment is the form that copyElementsAsXMLIntoPackage
        /// takes. If there is no such child, the last line throws.
        /// </summary>
        public string getElementXmlString(Element element)
        {
            if (element == null) {
                throw new System.ArgumentNullException("element");
            }
            var project = repository.GetProjectInterface();

            var elementXml = project.GetElement(project.GUIDtoXML(element.ElementGUID));

            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(elementXml);

            XmlNode main = doc.DocumentElement;
            return main.SelectSingleNode("//Element/child::node()").OuterXml;
        }

        /// <summary>
        /// Appends element fragments to the target package's own export and reimports that export.
        /// Unlike the connector methods, there is no temporary package step, so the fragments go in
        /// with the xmi.id values they already carry.
        /// </summary>
        public void copyElementsAsXMLIntoPackage(Package package, List<string> elementXmlList)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            // The target package is exported to a fixed file name in the temp folder, read back
            // into memory and deleted at once. That export is the base document the fragments are
            // added to.
            var project = repository.GetProjectInterface();

            // export target package as xmi to get handle on existing owned elements
            project.ExportPackageXMI(project.GUIDtoXML(package.PackageGUID), EnumXMIType.xmiEADefault, 1, -1,0,0,Path.GetTempPath()+"temp_targetpackage.xml");

            // load XMI as XmlDocument
            string targetPackagexml = File.ReadAllText(Path.GetTempPath() + "temp_targetpackage.xml");
            File.Delete(Path.GetTempPath() + "temp_targetpackage.xml");

            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(targetPackagexml);

            // set main xmi node
            XmlNode main = doc.DocumentElement;
            // The ownedElement lookup matches the package's XML id with EAID replaced by EAPK. For
            // example, an id beginning EAID_ is searched as EAPK_ with the rest unchanged.
            string packageExportName = (project.GUIDtoXML(package.PackageGUID)).Replace("EAID", "EAPK");
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("UML", UML_NAMESPACE);
            // If the export has no node with that id, this is null and the first AppendChild in
            // the loop throws. An empty elementXmlList leaves the exported document unchanged.
            XmlNode packageOwnedElement = main.SelectSingleNode("//UML:Package[@xmi.id='" + packageExportName + "']/UML:Namespace.ownedElement/.", nsmgr);

            foreach (string elementxml in elementXmlList)
            {
                XmlDocument childDoc = new XmlDocument { XmlResolver = null };
                // Each fragment is parsed into its own document so it can be queried with the UML
                // prefix and then imported.
                childDoc.LoadXml(elementxml);
                // set namespaces in element xml nodes
                XmlNamespaceManager childNsmgr = new XmlNamespaceManager(childDoc.NameTable);
                childNsmgr.AddNamespace("UML", UML_NAMESPACE);
                XmlNode childMain = childDoc.DocumentElement;
                // set localnode packageExportName
                XmlElement packageTaggedValue = (XmlElement)childMain.SelectSingleNode("//UML:ModelElement.taggedValue/UML:TaggedValue[@tag='package']", childNsmgr);
                if (packageTaggedValue != null)
                {
                    packageTaggedValue.SetAttribute("value", packageExportName);
                }
                XmlElement packagenameTaggedValue = (XmlElement)childMain.SelectSingleNode("//UML:ModelElement.taggedValue/UML:TaggedValue[@tag='package_name']", childNsmgr);
                if (packagenameTaggedValue != null)
                {
                    packagenameTaggedValue.SetAttribute("value", package.Name);
                }

                // copy element xml into targetPackage ownedElement node
                XmlNode importedNode = packageOwnedElement.OwnerDocument.ImportNode(childMain, true);
                packageOwnedElement.AppendChild(importedNode);
            }

            // The whole export, existing members plus appended fragments, is imported back over
            // the target package. Its Elements collection is then refreshed so it shows the
            // result.
            string targetPackageXmiString = doc.OuterXml;

            //import xmi
            project.ImportPackageXMI(project.GUIDtoXML(package.PackageGUID), targetPackageXmiString, 1, 0);
            package.Elements.Refresh();
        }

        /// <summary>
        /// Same pattern as getElementXmlString but for connectors: GetLink returns the connector's
        /// XMI, and the first child under the Link wrapper is returned. The root name of that
        /// fragment is what getElementGUIDsFromConnectorXml switches on.
        /// </summary>
        public string getConnectorXmlString(Connector connector)
        {
            if (connector == null)
            {
                throw new System.ArgumentNullException("connector");
            }
            var project = repository.GetProjectInterface();

            var linkXml = project.GetLink(project.GUIDtoXML(connector.ConnectorGUID));

            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(linkXml);

            XmlNode main = doc.DocumentElement;
            return main.SelectSingleNode("//Link/child::node()").OuterXml;
        }

        /// <summary>
        /// Returns the EA GUIDs of the elements a connector fragment refers to, chosen by the root
        /// node's name. For example, a UML:Dependency gives [client, supplier]. An unknown root
        /// name returns an empty list, and null or empty input throws ArgumentException.
        /// </summary>
        public List<string> getElementGUIDsFromConnectorXml(string connectorXml)
        {
            if (connectorXml == null || connectorXml.Equals(""))
            {
                throw new System.ArgumentException("connectorXml");
            }
            List<string> returnvalue = new List<string>();
            var project = repository.GetProjectInterface();

            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(connectorXml);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("UML", UML_NAMESPACE);

            XmlNode content = doc.DocumentElement;

            switch (content.Name) {
                case "UML:Association":
                    // The leading // searches the whole document, which holds only this fragment,
                    // so each AssociationEnd adds its type in document order. Two ends give two
                    // GUIDs.
                    XmlNodeList associationEndNodes = content.SelectNodes("//UML:AssociationEnd", nsmgr);
                    foreach (XmlNode assocEndNode in associationEndNodes)
                    {
                        returnvalue.Add(project.XMLtoGUID(assocEndNode.Attributes["type"].Value));
                    }
                    break;
                case "UML:Dependency":
                    // Each pair is added first end then second end. A missing attribute throws
                    // when .Value is read.
                    returnvalue.Add(project.XMLtoGUID(content.Attributes["client"].Value));
                    returnvalue.Add(project.XMLtoGUID(content.Attributes["supplier"].Value));
                    break;
                case "UML:Collaboration":
                    // Every message in the collaboration adds sender then receiver, so n messages
                    // give 2n entries, repeats included.
                    XmlNodeList messageNodes = content.SelectNodes("//UML:Message", nsmgr);
                    foreach (XmlNode messageNode in messageNodes)
                    {
                        returnvalue.Add(project.XMLtoGUID(messageNode.Attributes["sender"].Value));
                        returnvalue.Add(project.XMLtoGUID(messageNode.Attributes["receiver"].Value));
                    }
                    break;
                case "UML:Message":
                    returnvalue.Add(project.XMLtoGUID(content.Attributes["sender"].Value));
                    returnvalue.Add(project.XMLtoGUID(content.Attributes["receiver"].Value));
                    break;
                case "UML:Generalization":
                    returnvalue.Add(project.XMLtoGUID(content.Attributes["subtype"].Value));
                    returnvalue.Add(project.XMLtoGUID(content.Attributes["supertype"].Value));
                    break;
                // EANoteLink and UML:Transition both name their ends with source and target
                // attributes.
                case "EANoteLink":
                    returnvalue.Add(project.XMLtoGUID(content.Attributes["source"].Value));
                    returnvalue.Add(project.XMLtoGUID(content.Attributes["target"].Value));
                    break;
                case "UML:Transition":
                    returnvalue.Add(project.XMLtoGUID(content.Attributes["source"].Value));
                    returnvalue.Add(project.XMLtoGUID(content.Attributes["target"].Value));
                    break;
                default:
                    break;
            }

            return returnvalue;
        }

        /// <summary>
        /// Copies connector and element fragments into the package with new ids. It returns the
        /// GUID of the last connector or collaboration message met, or null if there was none.
        /// Steps: build a temporary package from the fragments under the target's parent, export it
        /// so each node carries the id the import gave it, splice those nodes into the target's
        /// export, delete the temporary package, and reimport the target.
        /// </summary>
        public string copyConnectorWithConnectedElementsAsXMLIntoPackageWithStrippedGUIDs(Package package, List<string> xmlList)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            if (xmlList == null) {
                throw new ArgumentNullException("xmlList");
            }
            // Overwritten for each connector or collaboration found, so with several connectors
            // only the last one's GUID is returned.
            string newGUID = null;
            var project = repository.GetProjectInterface();

            // create temporary xmi string for new package
            string xmiString = getXmiStringForNewPackageWithOwnedElements("temp_package", xmlList);

            // grab a handle on parent of target package
            Package targetPackageParent = repository.GetPackageByID(package.ParentID);

            // import xmi with owned elements as new package on parent of (temporary) target package,
            //	grabbing handle on new PackageGUID and therefore sub-XmlNode "owned elements"
            string tempXmlPackageGUID = project.ImportPackageXMI(project.GUIDtoXML(targetPackageParent.PackageGUID), xmiString, 1, 1);
            // The string ImportPackageXMI returned is used as the GUID of the created package to
            // load it from the repository.
            Package tempEAPackage = repository.GetPackageByGuid(tempXmlPackageGUID);

            // export temporary package as xmi to strip GUIDs
            project.ExportPackageXMI(project.GUIDtoXML(tempEAPackage.PackageGUID), EnumXMIType.xmiEADefault, 1, -1,0,0,Path.GetTempPath()+"temp_package.xml");

            // load XMI as XmlDocument
            string xml = File.ReadAllText(Path.GetTempPath() + "temp_package.xml");
            // The temporary package's export is read and its file deleted at once. Its nodes carry
            // the ids the import assigned, not the ones in xmlList.
            File.Delete(Path.GetTempPath() + "temp_package.xml");

            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);

            // set temp package ownedElements
            XmlNode main = doc.DocumentElement;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            // The temporary package's node is found by its EAPK-form id. All child nodes of its
            // ownedElement are what the loop copies.
            string tempPackageExportName = (project.GUIDtoXML(tempEAPackage.PackageGUID)).Replace("EAID", "EAPK");
            nsmgr.AddNamespace("UML", UML_NAMESPACE);
            XmlNodeList tempPackageOwnedElement = main.SelectNodes("//UML:Package[@xmi.id='" + tempPackageExportName + "']/UML:Namespace.ownedElement/child::node()", nsmgr);

            // export target package as xmi to get handle on existing owned elements
            project.ExportPackageXMI(project.GUIDtoXML(package.PackageGUID), EnumXMIType.xmiEADefault, 1, -1,0,0,Path.GetTempPath()+"temp_targetpackage.xml");

            // load XMI as XmlDocument
            string targetPackagexml = File.ReadAllText(Path.GetTempPath() + "temp_targetpackage.xml");
            // A second export, of the target package, supplies the document that receives the
            // copied nodes and is imported at the end.
            File.Delete(Path.GetTempPath() + "temp_targetpackage.xml");

            XmlDocument docTargetPackage = new XmlDocument { XmlResolver = null };
            docTargetPackage.LoadXml(targetPackagexml);

            // set targetpackage main xmi node
            XmlNode targetMain = docTargetPackage.DocumentElement;
            string packageExportName = (project.GUIDtoXML(package.PackageGUID)).Replace("EAID", "EAPK");
            XmlNamespaceManager nsmgr2 = new XmlNamespaceManager(docTargetPackage.NameTable);
            nsmgr2.AddNamespace("UML", UML_NAMESPACE);
            XmlNode packageOwnedElement = targetMain.SelectSingleNode("//UML:Package[@xmi.id='" + packageExportName + "']/UML:Namespace.ownedElement/.", nsmgr2);

            foreach (XmlNode ownedelement in tempPackageOwnedElement)
            {
                // set namespaces in element xml nodes
                if (ownedelement.Attributes["namespace"] != null)
                {
                    // Where present, the namespace attribute is pointed at the target's EAPK id so
                    // the node belongs to the target package after import.
                    ownedelement.Attributes["namespace"].Value = packageExportName;
                }
                // The leading // searches the whole temporary export rather than only this node,
                // so every 'package' tagged value in it is set to the target id on each pass.
                XmlNodeList packageTaggedValue = ownedelement.SelectNodes("//UML:TaggedValue[@tag='package']", nsmgr2);
                foreach (XmlNode singleTaggedValue in packageTaggedValue)
                {
                    singleTaggedValue.Attributes["value"].Value = packageExportName;
                }

                // special case connectors
                string ownedelementname = ownedelement.Name;
                // For these connector kinds the node itself carries the xmi.id, which is converted
                // back to the GUID returned to the caller.
                if (ownedelementname.Equals("UML:Message") || ownedelementname.Equals("UML:Association") || ownedelementname.Equals("UML:Dependency") || ownedelementname.Equals("UML:Generalization") || ownedelementname.Equals("EANoteLink") || ownedelementname.Equals("UML:Transition"))
                {
                    newGUID = getGUIDFromConnectorOrElementXML(ownedelement.OuterXml);
                }
                else if (ownedelementname.Equals("UML:Collaboration"))
                {
                    // Only the first message of a collaboration is taken. If the target export
                    // already has a collaboration message list, the message is appended there and
                    // the collaboration node is skipped. Otherwise the whole collaboration is
                    // appended below.
                    XmlNode collaborationMessage = ownedelement.SelectSingleNode("descendant::UML:Message/.", nsmgr2);
                    // The leading // searches the whole target document, so the first
                    // collaboration message list anywhere in it is used.
                    XmlNode messageEmptyNode = packageOwnedElement.SelectSingleNode("//UML:Collaboration/UML:Collaboration.interaction/UML:Interaction/UML:Interaction.message/.", nsmgr2);
                    // A collaboration without any message gives a null node here, and reading
                    // OuterXml then throws.
                    newGUID = getGUIDFromConnectorOrElementXML(collaborationMessage.OuterXml);
                    if (messageEmptyNode != null)
                    {
                        // copy element xml into targetPackage ownedElement node
                        XmlNode addedCollabMessage = packageOwnedElement.OwnerDocument.ImportNode(collaborationMessage, true);
                        messageEmptyNode.AppendChild(addedCollabMessage);
                        // no need for separate collaboration, already imported message
                        continue;
                    }
                }

                // copy element xml into targetPackage ownedElement node
                XmlNode importedNode = packageOwnedElement.OwnerDocument.ImportNode(ownedelement, true);
                // Every other node, elements included, is appended under the target's ownedElement
                // in the order of the temporary export.
                packageOwnedElement.AppendChild(importedNode);
            }

            // The target document is serialized first. The temporary package is then removed from
            // its parent through PackageHelper.delete, and the target package is reimported.
            string targetPackageXmiString = docTargetPackage.OuterXml;

            // remove temp package
            new PackageHelper(repository, tempEAPackage).delete();

            //import xmi
            project.ImportPackageXMI(project.GUIDtoXML(package.PackageGUID), targetPackageXmiString, 1, 0);
            package.Elements.Refresh();

            return newGUID;
        }


        /// <summary>
        /// Same steps as the single-connector version, but every connector and every collaboration
        /// message adds its GUID to the returned list, in the order the nodes appear in the
        /// temporary export. For example, a dependency followed by a collaboration with two
        /// messages yields three GUIDs.
        /// </summary>
        public List<string> copyConnectorsWithConnectedElementsAsXMLIntoPackageWithStrippedGUIDs(Package package, List<string> xmlList)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            if (xmlList == null) {
                throw new ArgumentNullException("xmlList");
            }
            List<string> returnvalue = new List<string>();
            var project = repository.GetProjectInterface();

            // create temporary xmi string for new package
            string xmiString = getXmiStringForNewPackageWithOwnedElements("temp_package", xmlList);

            // grab a handle on parent of target package
            Package targetPackageParent = repository.GetPackageByID(package.ParentID);

            // import xmi with owned elements as new package on parent of (temporary) target package,
            //	grabbing handle on new PackageGUID and therefore sub-XmlNode "owned elements"
            string tempXmlPackageGUID = project.ImportPackageXMI(project.GUIDtoXML(targetPackageParent.PackageGUID), xmiString, 1, 1);
            // This temporary package is created beside the target from the wrapped fragments. Its
            // export is the source of the nodes copied into the target.
            Package tempEAPackage = repository.GetPackageByGuid(tempXmlPackageGUID);

            // export temporary package as xmi to strip GUIDs
            project.ExportPackageXMI(project.GUIDtoXML(tempEAPackage.PackageGUID), EnumXMIType.xmiEADefault, 1, -1,0,0,Path.GetTempPath()+"temp_package.xml");

            // load XMI as XmlDocument
            string xml = File.ReadAllText(Path.GetTempPath() + "temp_package.xml");
            File.Delete(Path.GetTempPath() + "temp_package.xml");

            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);

            // set temp package ownedElements
            XmlNode main = doc.DocumentElement;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            string tempPackageExportName = (project.GUIDtoXML(tempEAPackage.PackageGUID)).Replace("EAID", "EAPK");
            nsmgr.AddNamespace("UML", UML_NAMESPACE);
            // Child nodes of the temporary package's ownedElement, copied one by one in the loop
            // below.
            XmlNodeList tempPackageOwnedElement = main.SelectNodes("//UML:Package[@xmi.id='" + tempPackageExportName + "']/UML:Namespace.ownedElement/child::node()", nsmgr);

            // export target package as xmi to get handle on existing owned elements
            project.ExportPackageXMI(project.GUIDtoXML(package.PackageGUID), EnumXMIType.xmiEADefault, 1, -1,0,0,Path.GetTempPath()+"temp_targetpackage.xml");

            // load XMI as XmlDocument
            string targetPackagexml = File.ReadAllText(Path.GetTempPath() + "temp_targetpackage.xml");
            File.Delete(Path.GetTempPath() + "temp_targetpackage.xml");

            XmlDocument docTargetPackage = new XmlDocument { XmlResolver = null };
            docTargetPackage.LoadXml(targetPackagexml);

            // set targetpackage main xmi node
            XmlNode targetMain = docTargetPackage.DocumentElement;
            string packageExportName = (project.GUIDtoXML(package.PackageGUID)).Replace("EAID", "EAPK");
            XmlNamespaceManager nsmgr2 = new XmlNamespaceManager(docTargetPackage.NameTable);
            nsmgr2.AddNamespace("UML", UML_NAMESPACE);
            XmlNode packageOwnedElement = targetMain.SelectSingleNode("//UML:Package[@xmi.id='" + packageExportName + "']/UML:Namespace.ownedElement/.", nsmgr2);

            foreach (XmlNode ownedelement in tempPackageOwnedElement)
            {
                // set namespaces in element xml nodes
                if (ownedelement.Attributes["namespace"] != null)
                {
                    ownedelement.Attributes["namespace"].Value = packageExportName;
                }
                XmlNodeList packageTaggedValue = ownedelement.SelectNodes("//UML:TaggedValue[@tag='package']", nsmgr2);
                foreach (XmlNode singleTaggedValue in packageTaggedValue)
                {
                    singleTaggedValue.Attributes["value"].Value = packageExportName;
                }

                // special case connectors
                string ownedelementname = ownedelement.Name;
                if (ownedelementname.Equals("UML:Message") || ownedelementname.Equals("UML:Association") || ownedelementname.Equals("UML:Dependency") || ownedelementname.Equals("UML:Generalization") || ownedelementname.Equals("EANoteLink") || ownedelementname.Equals("UML:Transition"))
                {
                    // Each connector adds exactly one GUID, so the list grows in step with the
                    // connector nodes copied.
                    returnvalue.Add(getGUIDFromConnectorOrElementXML(ownedelement.OuterXml));
                }
                else if (ownedelementname.Equals("UML:Collaboration"))
                {
                    // Unlike the single-connector method, all messages are taken. Each adds its
                    // GUID, and each is appended to the target's collaboration message list when
                    // one exists.
                    XmlNodeList collaborationMessages = ownedelement.SelectNodes("descendant::UML:Message/.", nsmgr2);
                    XmlNode messageEmptyNode = packageOwnedElement.SelectSingleNode("//UML:Collaboration/UML:Collaboration.interaction/UML:Interaction/UML:Interaction.message/.", nsmgr2);
                    foreach (XmlNode collaborationMessage in collaborationMessages)
                    {
                        returnvalue.Add(getGUIDFromConnectorOrElementXML(collaborationMessage.OuterXml));
                        if (messageEmptyNode != null)
                        {
                            // copy element xml into targetPackage ownedElement node
                            XmlNode addedCollabMessage = packageOwnedElement.OwnerDocument.ImportNode(collaborationMessage, true);
                            messageEmptyNode.AppendChild(addedCollabMessage);
                        }
                    }
                    // no need for separate collaboration, already imported message
                    if (messageEmptyNode != null)
                    {
                        // The collaboration node is skipped only when its messages went into an
                        // existing list. With no list, the whole collaboration, messages included,
                        // is appended below.
                        continue;
                    }
                }

                // copy element xml into targetPackage ownedElement node
                XmlNode importedNode = packageOwnedElement.OwnerDocument.ImportNode(ownedelement, true);
                packageOwnedElement.AppendChild(importedNode);
            }

            string targetPackageXmiString = docTargetPackage.OuterXml;

            // remove temp package
            new PackageHelper(repository, tempEAPackage).delete();

            //import xmi
            project.ImportPackageXMI(project.GUIDtoXML(package.PackageGUID), targetPackageXmiString, 1, 0);
            package.Elements.Refresh();

            // One GUID per connector plus one per collaboration message. The list is empty when
            // the fragments hold no connectors.
            return returnvalue;
        }

        /// <summary>
        /// Copies connector fragments into the package the same way but returns nothing and
        /// collects no GUIDs. It passes 0 rather than 1 as the last argument when importing the
        /// temporary package.
        /// </summary>
        public void copyConnectorsAsXMLIntoPackage(Package package, List<string> xmlList)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            if (xmlList == null) {
                throw new ArgumentNullException("xmlList");
            }
            var project = repository.GetProjectInterface();

            // create temporary xmi string for new package
            string xmiString = getXmiStringForNewPackageWithOwnedElements("temp_package", xmlList);

            // grab a handle on parent of target package
            Package targetPackageParent = repository.GetPackageByID(package.ParentID);

            // import xmi with owned elements as new package on parent of (temporary) target package,
            //	grabbing handle on new PackageGUID and therefore sub-XmlNode "owned elements"
            string tempXmlPackageGUID = project.ImportPackageXMI(project.GUIDtoXML(targetPackageParent.PackageGUID), xmiString, 1, 0);
            Package tempEAPackage = repository.GetPackageByGuid(tempXmlPackageGUID);

            // export temporary package as xmi to strip GUIDs
            project.ExportPackageXMI(project.GUIDtoXML(tempEAPackage.PackageGUID), EnumXMIType.xmiEADefault, 1, -1,0,0,Path.GetTempPath()+"temp_package.xml");

            // load XMI as XmlDocument
            string xml = File.ReadAllText(Path.GetTempPath() + "temp_package.xml");
            // As in the other copy methods, the temporary export is read into memory and its file
            // removed before any node is touched.
            File.Delete(Path.GetTempPath() + "temp_package.xml");

            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);

            // set temp package ownedElements
            XmlNode main = doc.DocumentElement;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            string tempPackageExportName = (project.GUIDtoXML(tempEAPackage.PackageGUID)).Replace("EAID", "EAPK");
            nsmgr.AddNamespace("UML", UML_NAMESPACE);
            XmlNodeList tempPackageOwnedElement = main.SelectNodes("//UML:Package[@xmi.id='" + tempPackageExportName + "']/UML:Namespace.ownedElement/child::node()", nsmgr);

            // export target package as xmi to get handle on existing owned elements
            project.ExportPackageXMI(project.GUIDtoXML(package.PackageGUID), EnumXMIType.xmiEADefault, 1, -1,0,0,Path.GetTempPath()+"temp_targetpackage.xml");

            // load XMI as XmlDocument
            string targetPackagexml = File.ReadAllText(Path.GetTempPath() + "temp_targetpackage.xml");
            File.Delete(Path.GetTempPath() + "temp_targetpackage.xml");

            XmlDocument docTargetPackage = new XmlDocument { XmlResolver = null };
            docTargetPackage.LoadXml(targetPackagexml);

            // set targetpackage main xmi node
            XmlNode targetMain = docTargetPackage.DocumentElement;
            string packageExportName = (project.GUIDtoXML(package.PackageGUID)).Replace("EAID", "EAPK");
            XmlNamespaceManager nsmgr2 = new XmlNamespaceManager(docTargetPackage.NameTable);
            nsmgr2.AddNamespace("UML", UML_NAMESPACE);
            XmlNode packageOwnedElement = targetMain.SelectSingleNode("//UML:Package[@xmi.id='" + packageExportName + "']/UML:Namespace.ownedElement/.", nsmgr2);

            // Non-collaboration connectors need no special handling here because no GUID is
            // collected. They are appended with the other nodes below.
            foreach (XmlNode ownedelement in tempPackageOwnedElement)
            {
                // set namespaces in element xml nodes
                if (ownedelement.Attributes["namespace"] != null)
                {
                    ownedelement.Attributes["namespace"].Value = packageExportName;
                }
                XmlNodeList packageTaggedValue = ownedelement.SelectNodes("//UML:TaggedValue[@tag='package']", nsmgr2);
                foreach (XmlNode singleTaggedValue in packageTaggedValue)
                {
                    singleTaggedValue.Attributes["value"].Value = packageExportName;
                }

                // special case connectors
                if (ownedelement.Name.Equals("UML:Collaboration"))
                {
                    // Every message of the collaboration goes into the target's existing message
                    // list if one exists. Without such a list the messages stay inside the
                    // collaboration that is appended whole.
                    XmlNodeList collaborationMessages = ownedelement.SelectNodes("descendant::UML:Message/.", nsmgr2);
                    XmlNode messageEmptyNode = packageOwnedElement.SelectSingleNode("//UML:Collaboration/UML:Collaboration.interaction/UML:Interaction/UML:Interaction.message/.", nsmgr2);
                    foreach (XmlNode collaborationMessage in collaborationMessages)
                    {
                        if (messageEmptyNode != null)
                        {
                            // copy element xml into targetPackage ownedElement node
                            XmlNode addedCollabMessage = packageOwnedElement.OwnerDocument.ImportNode(collaborationMessage, true);
                            messageEmptyNode.AppendChild(addedCollabMessage);
                        }
                    }

                    // no need for separate collaboration, already imported message
                    if (messageEmptyNode != null)
                    {
                        // Skipping here keeps the collaboration node out of ownedElement once its
                        // messages are already in the existing list.
                        continue;
                    }
                }

                // copy element xml into targetPackage ownedElement node
                XmlNode importedNode = packageOwnedElement.OwnerDocument.ImportNode(ownedelement, true);
                packageOwnedElement.AppendChild(importedNode);
            }

            // Serialized before the temporary package is deleted and the result is imported over
            // the target, as in the other copy methods.
            string targetPackageXmiString = docTargetPackage.OuterXml;

            // remove temp package
            new PackageHelper(repository, tempEAPackage).delete();

            //import xmi
            project.ImportPackageXMI(project.GUIDtoXML(package.PackageGUID), targetPackageXmiString, 1, 0);
            package.Elements.Refresh();
        }
    }
}
