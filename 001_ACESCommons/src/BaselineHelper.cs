using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EA;
using System.Xml;
using System.IO;
using System.IO.Compression;

namespace ACES_Commons
{
    /// <summary>
    /// reads elements, connectors and diagrams out of one stored baseline snapshot, the decoded
    /// snapshot xml is fetched once and then reused for the life of the instance
    /// </summary>
    public class BaselineHelper
    {
        private string baselineGUID;
        private Repository repository;
        private string baselineXml;
        private XMLHelper xmlHelper;

        public BaselineHelper(Repository repository, string baselineGUID)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }
            // an empty guid is rejected here, so getBaselineXml never has to handle a missing
            // baseline id
            if (baselineGUID == null || baselineGUID == "")
            {
                throw new ArgumentException("baselineGUID");
            }
            this.baselineGUID = baselineGUID;
            this.repository = repository;
            // the xml helper is bound to the same repository so that imports land in the model
            // this baseline belongs to
            this.xmlHelper = new XMLHelper(repository);
        }

        /// <summary>
        /// checks whether the given GUID identifies a UML operation or attribute in the baseline
        /// </summary>
        /// <param name="guid">GUID to check</param>
        /// <returns>true when the given guid refers to an operation or attribute, false if otherwise</returns>
        public Boolean isUmlOperationOrAttributeGuid(string guid)
        {
            if (guid == null || guid.Equals(""))
            {
                throw new ArgumentException("guid");
            }
            // every call parses the whole cached snapshot into a fresh XmlDocument, so no state is
            // shared between calls
            string baseXml = getBaselineXml();
            XmlDocument baselineDoc = new XmlDocument();
            baselineDoc.LoadXml(baseXml);
            XmlNamespaceManager NSMan = new XmlNamespaceManager(baselineDoc.NameTable);
            // the UML prefix must be bound to this namespace or none of the UML: xpath steps below
            // will match
            NSMan.AddNamespace("UML", "omg.org/UML1.3");

            //does an element with the uml guid exist ?
            XmlNode exElement = baselineDoc.DocumentElement.SelectSingleNode("//UML:TaggedValue[@tag='ea_guid' and @value='" + guid + "']/parent::UML:ModelElement.taggedValue/parent::node()", NSMan);
            if (exElement == null)
            {
                return false;
            }
            //check element name
            if (exElement.Name.Equals("UML:Attribute") || exElement.Name.Equals("UML:Operation"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// returns the guid of the Element to which the given operation/attribute GUID belongs
        /// at the time of the baseline
        /// </summary>
        /// <param name="guid">operation/attribute guid from the baseline</param>
        /// <returns>the guid of the parent element from the baseline or null of a model error has occured</returns>
        public string getParentElementGuidOfOperationOrAttribute(string guid)
        {
            if (guid == null || guid.Equals(""))
            {
                throw new ArgumentException("guid");
            }
            string baseXml = getBaselineXml();
            XmlDocument baselineDoc = new XmlDocument();
            baselineDoc.LoadXml(baseXml);
            XmlNamespaceManager NSMan = new XmlNamespaceManager(baselineDoc.NameTable);
            NSMan.AddNamespace("UML", "omg.org/UML1.3");

            //select the element in which the given guid is found
            XmlNode featureRoot = baselineDoc.DocumentElement.SelectSingleNode("//UML:TaggedValue[@tag='ea_guid' and @value='" + guid + "']/parent::UML:ModelElement.taggedValue/parent::node()", NSMan);
            if (featureRoot == null)
            {
                return null;
            }
            // an attribute or operation sits inside Classifier.feature, whose parent is the owning
            // classifier; a hit outside a feature list yields null here
            XmlNode element = featureRoot.SelectSingleNode("parent::UML:Classifier.feature/parent::node()", NSMan);
            if (element == null)
            {
                return null;
            }
            // the classifier's xmi.id is in xml form and has to be turned back into a repository
            // guid
            return repository.GetProjectInterface().XMLtoGUID(element.Attributes["xmi.id"].Value);
        }

        /// <summary>
        /// copies the model elements identified by the given element GUIDs including
        ///  connected connectors and their connected elements and produces a copy of them in the given package
        /// </summary>
        /// <param name="package">target package</param>
        /// <param name="elementGUIDs">list of element GUIDs identifying the elements to copy</param>
        public void copyElementsFromBaselineIntoPackage(Package package, List<string> elementGUIDs)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            if (elementGUIDs == null)
            {
                throw new ArgumentNullException("elementGUIDs");
            }
            // the list holds one xml fragment per guid in input order; a guid that is missing from
            // the baseline throws in getNodeXmlByGUIDFromBaseline and nothing is copied
            List<string> xmlList = new List<string>();
            foreach (string guid in elementGUIDs)
            {
                xmlList.Add(getNodeXmlByGUIDFromBaseline(guid));
            }
            xmlHelper.copyElementsAsXMLIntoPackage(package, xmlList);
        }

        /// <summary>
        /// copies the connector identifed by the given guid into the given package along with all connected elements,
        /// the copy will contain new GUIDs and all connections will be stripped
        /// </summary>
        /// <returns>the new guid of the copied connector</returns>
        public string copyConnectorFromBaselineIntoPackageWithStrippedGUIDs(Package package, string connectorGUID)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            if (connectorGUID == null || connectorGUID.Equals(""))
            {
                throw new ArgumentException("connectorGUID");
            }
            string connectorXml = getNodeXmlByGUIDFromBaseline(connectorGUID);
            // the connector xml goes first in the list, followed by the xml of each element it
            // connects
            List<string> connElementGUIDs = xmlHelper.getElementGUIDsFromConnectorXml(connectorXml);
            List<string> xmlList = new List<string>();
            xmlList.Add(connectorXml);

            foreach (string guid in connElementGUIDs)
            {
                string rootElementXmlString = getNodeXmlByGUIDFromBaseline(guid);
                // connected elements that do not resolve are skipped, so the connector is still
                // copied without them
                if (rootElementXmlString == null)
                {
                    continue;
                }
                xmlList.Add(rootElementXmlString);
            }
            return xmlHelper.copyConnectorWithConnectedElementsAsXMLIntoPackageWithStrippedGUIDs(package, xmlList);
        }

        /// <summary>
        /// copies the connector identifed by the given guid into the given package along with all connected elements,
        /// the copy will contain new GUIDs and all connections will be stripped
        /// </summary>
        /// <returns>the new guids of the copied connectors</returns>
        public List<string> copyConnectorsFromBaselineIntoPackageWithStrippedGUIDs(Package package, List<string> connectorGUIDs)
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
            // the fragments of all connectors and their ends go into one flat list and are handed
            // over in a single import call; an end shared by two connectors is listed once
            foreach (string connGUID in connectorGUIDs)
            {
                string connectorXml = getNodeXmlByGUIDFromBaseline(connGUID);
                List<string> connElementGUIDs = xmlHelper.getElementGUIDsFromConnectorXml(connectorXml);

                xmlList.Add(connectorXml);
                foreach (string guid in connElementGUIDs)
                {
                    string rootElementXmlString = getNodeXmlByGUIDFromBaseline(guid);
                    if (rootElementXmlString == null || xmlList.Contains(rootElementXmlString))
                    {
                        continue;
                    }
                    xmlList.Add(rootElementXmlString);
                }
            }

            return xmlHelper.copyConnectorsWithConnectedElementsAsXMLIntoPackageWithStrippedGUIDs(package, xmlList);
        }

        /// <summary>
        /// copies the given connectors from the baseline into the given package
        /// </summary>
        /// <param name="package">the target package</param>
        /// <param name="connectorGUIDs">the GUIDs of the connectors to copy</param>
        public void copyConnectorsFromBaselineIntoPackage(Package package, List<string> connectorGUIDs)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            if (connectorGUIDs == null)
            {
                throw new ArgumentNullException("connectorGUIDs");
            }
            // only the connector fragments are collected here; their end elements are not added
            List<string> xmlList = new List<string>();
            foreach (string connGUID in connectorGUIDs)
            {
                string connectorXml = getNodeXmlByGUIDFromBaseline(connGUID);
                xmlList.Add(connectorXml);
            }
            xmlHelper.copyConnectorsAsXMLIntoPackage(package, xmlList);
        }

        /// <summary>
        /// copies the given connectors from the baseline into the given package along with all elements spanning the connectors
        /// the xmi ids will be stripped
        /// </summary>
        /// <param name="package">the target package</param>
        /// <param name="connectorGUIDs">the GUIDs of the connectors to copy</param>
        public List<String> copyConnectorsAndElementsFromBaselineIntoPackageWithStrippedGUIDs(Package package, List<String> connectorGUIDs, List<string> elementGUIDs)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            if (connectorGUIDs == null)
            {
                throw new ArgumentNullException("connectorGUIDs");
            }
            if (elementGUIDs == null)
            {
                throw new ArgumentNullException("elementGUIDs");
            }
            List<string> xmlList = new List<string>();
            // the number of elements of the list that are in xmlList already
            int listed = 0;
            foreach (string connGUID in connectorGUIDs)
            {
                string connectorXml = getNodeXmlByGUIDFromBaseline(connGUID);
                // the connector's end guids are appended to the caller's list, which is changed in
                // place; the Where filter keeps the list free of duplicates
                elementGUIDs.AddRange(xmlHelper.getElementGUIDsFromConnectorXml(connectorXml).Where(ceg => !elementGUIDs.Contains(ceg)));

                xmlList.Add(connectorXml);
                // only the elements not listed for an earlier connector are added, so each
                // element is in xmlList once
                foreach (string guid in elementGUIDs.Skip(listed))
                {
                    string rootElementXmlString = getNodeXmlByGUIDFromBaseline(guid);
                    if (rootElementXmlString == null)
                    {
                        continue;
                    }
                    xmlList.Add(rootElementXmlString);
                }
                listed = elementGUIDs.Count;
            }

            return xmlHelper.copyConnectorsWithConnectedElementsAsXMLIntoPackageWithStrippedGUIDs(package, xmlList);
        }

        /// <summary>
        /// the baseline xml is retrieved from EA, using the setted repository and baseline
        /// guid as parameters. After the query has been run the segment containing the zip'd
        /// baseline xml will be extracted from the xml returned by EA, the contained string will be
        /// decoded using the "UnicodeEncoding" formatter. 
        /// </summary>
        /// <returns>the decoded baseline xml</returns>
        private string getBaselineXml()
        {
            // the first call does the query and the unzip; every later call returns the cached
            // string
            if (baselineXml != null)
            {
                return baselineXml;
            }
            // quotes are doubled so the guid cannot end the SQL string literal early
            string result = repository.SQLQuery("select BinContent from t_document where DocID = '" + baselineGUID.Replace("'", "''") + "'");
            XmlDocument resultDoc = new XmlDocument();
            resultDoc.LoadXml(result);
            XmlNode binContentNode = resultDoc.DocumentElement.SelectSingleNode("//BinContent/.");
            if (binContentNode == null)
            {
                throw new Exception("Invalid baseline GUID, baseline does not exist!");
            }
            // BinContent holds a base64 zip archive, and only its first entry is read as the
            // baseline xml
            Byte[] array = Convert.FromBase64String(binContentNode.InnerXml);
            File.WriteAllBytes(Path.GetTempPath() + @"\baseline.BinContent.zip", array);
            ZipArchive archive = ZipFile.Open(Path.GetTempPath() + @"\baseline.BinContent.zip", ZipArchiveMode.Read);
            archive.Entries.First().ExtractToFile(Path.GetTempPath() + @"\" + "baselineXML.xml", true);
            // the archive must be closed before the temp zip is deleted at the end
            archive.Dispose(); //need to close or .NET holds the file lock on the zip archive
            FileStream fileStream
            = new FileStream(Path.GetTempPath() + @"\baselineXML.xml", FileMode.Open);
            BinaryReader binaryReader
            = new BinaryReader(fileStream);
            Byte[] bytes
            = binaryReader.ReadBytes((Int32)new FileInfo(
                Path.GetTempPath() + @"\baselineXML.xml").Length);
            binaryReader.Close();
            fileStream.Close();
            // the arguments select little-endian UTF-16 with a byte order mark, and invalid bytes
            // throw instead of being replaced
            UnicodeEncoding encoding = new UnicodeEncoding(false, true, true);
            char[] decChars = encoding.GetChars(bytes);
            baselineXml = new string(decChars);
            // fixed temp file names, so two decodes running at once would overwrite each other's
            // files
            File.Delete(Path.GetTempPath() + @"\baseline.BinContent.zip");
            File.Delete(Path.GetTempPath() + @"\baselineXML.xml");
            return baselineXml;
        }

        /// <summary>
        /// search for the node with the given guid in the baseline and return the xml for that node
        /// </summary>
        /// <param name="guid">target guid</param>
        /// <returns>the xml string or null</returns>
        public string getNodeXmlByGUIDFromBaseline(string guid)
        {
            if (guid == null || guid.Equals(""))
            {
                throw new ArgumentException("guid");
            }
            string baseXml = getBaselineXml();
            XmlDocument baselineDoc = new XmlDocument();
            baselineDoc.LoadXml(baseXml);
            XmlNamespaceManager NSMan = new XmlNamespaceManager(baselineDoc.NameTable);
            NSMan.AddNamespace("UML", "omg.org/UML1.3");
            XmlNode rootNode = baselineDoc.DocumentElement;
            // the first lookup is by xmi.id, which covers elements and connectors; features carry
            // their guid only as a tagged value, which the fallback looks for
            XmlNode node = rootNode.SelectSingleNode("//node()[@xmi.id='" + repository.GetProjectInterface().GUIDtoXML(guid) + "']", NSMan);
            //must be a operation or attribute
            if (node == null)
            {
                node = rootNode.SelectSingleNode("//UML:TaggedValue[@tag='ea_guid' and @value='" + guid + "']/parent::UML:ModelElement.taggedValue/parent::node()", NSMan);
            }
            if (node == null)
            {
                // unlike the other lookups this one throws, so callers' null checks on its result
                // are never reached through it
                throw new Exception("The referenced node does not exist, the given GUID might be invalid!");
            }
            return node.OuterXml;
        }

        /// <summary>
        /// extracts referenced connector guids from the given diagram in the baseline
        /// </summary>
        /// <param name="diagramGUID">the guid of the diagram whose connectors should be extracted</param>
        /// <returns>list of connector guids</returns>
        public List<string> getConnectorGUIDsInDiagram(string diagramGUID)
        {
            List<string> result = new List<string>();
            string baseXml = getBaselineXml();
            XmlDocument baselineDoc = new XmlDocument();
            baselineDoc.LoadXml(baseXml);
            XmlNamespaceManager NSMan = new XmlNamespaceManager(baselineDoc.NameTable);
            NSMan.AddNamespace("UML", "omg.org/UML1.3");
            // an unknown diagram guid leaves diagramNode null, and the loop below then throws
            XmlNode diagramNode = baselineDoc.DocumentElement.SelectSingleNode("//UML:Diagram[@xmi.id='"+ repository.GetProjectInterface().GUIDtoXML(diagramGUID) + "']", NSMan);
            foreach (XmlNode diagramElement in diagramNode.SelectNodes("descendant::UML:DiagramElement", NSMan))
            {
                // a diagram element whose geometry starts with SX is taken to be a link, and its
                // subject is the connector's xmi.id
                if (diagramElement.Attributes["geometry"].Value.StartsWith("SX"))
                {
                    //Diagram element is a link
                    result.Add(repository.GetProjectInterface().XMLtoGUID(diagramElement.Attributes["subject"].Value));
                }
            }
            return result;
        }

        /// <summary>
        /// extracts referenced element guids from the given diagram in the baseline
        /// </summary>
        /// <param name="diagramGUID">the guid of the diagram whose elements should be extracted</param>
        /// <returns>list of element guids</returns>
        public List<string> getElementGUIDsInDiagram(string diagramGUID)
        {
            List<string> result = new List<string>();
            string baseXml = getBaselineXml();
            XmlDocument baselineDoc = new XmlDocument();
            baselineDoc.LoadXml(baseXml);
            XmlNamespaceManager NSMan = new XmlNamespaceManager(baselineDoc.NameTable);
            NSMan.AddNamespace("UML", "omg.org/UML1.3");
            XmlNode diagramNode = baselineDoc.DocumentElement.SelectSingleNode("//UML:Diagram[@xmi.id='" + repository.GetProjectInterface().GUIDtoXML(diagramGUID) + "']", NSMan);
            foreach (XmlNode diagramElement in diagramNode.SelectNodes("descendant::UML:DiagramElement", NSMan))
            {
                // a geometry starting with Left is taken to mark an element placement
                if (diagramElement.Attributes["geometry"].Value.StartsWith("Left"))
                {
                    //Diagram element is a element
                    result.Add(repository.GetProjectInterface().XMLtoGUID(diagramElement.Attributes["subject"].Value));
                }
            }
            return result;
        }
    }
}
