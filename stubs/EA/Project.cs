// Stand-in for the host's interop types: the project interface, which turns the in-memory model
// into XMI 1.1 and back, and stores baselines as rows of t_document.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace EA
{
    public enum EnumXMIType
    {
        /// <summary>
        /// Has only this one member, unlike EA's enumeration, which names further XMI formats.
        /// </summary>
        xmiEADefault
    }

    public class Project
    {
        private static readonly XNamespace UML = "omg.org/UML1.3";
        private static readonly string[] ElementTags = { "ea_guid", "package", "package_name", "ea_stype", "stereotype", "documentation" };
        private readonly Repository repository;

        internal Project(Repository repository)
        {
            this.repository = repository;
        }

        public string GUIDtoXML(string GUID)
        {
            return "EAID_" + GUID.Trim('{', '}').Replace('-', '_');
        }

        /// <summary>
        /// turns an EAID_ or EAPK_ id back into a GUID
        /// </summary>
        public string XMLtoGUID(string GUID)
        {
            return "{" + GUID.Substring(5).Replace('_', '-') + "}";
        }

        public string GetElement(string GUID)
        {
            return Wrap("Element", ElementXml(repository.GetElementByGuid(XMLtoGUID(GUID))));
        }

        public string GetLink(string GUID)
        {
            return Wrap("Link", ConnectorXml(repository.GetConnectorByGuid(XMLtoGUID(GUID))));
        }

        public bool ExportPackageXMI(string PackageGUID, EnumXMIType ExportType, int DiagramXML, int DiagramImage, int FormatXML, int UseDTD, string FileName)
        {
            // ExportType, DiagramImage, FormatXML and UseDTD are ignored in this stub, whereas EA
            // honours them, for example writing diagram images when DiagramImage asks for a
            // format.
            File.WriteAllText(FileName, Export(repository.GetPackageByGuid(XMLtoGUID(PackageGUID)), DiagramXML == 1));
            return true;
        }

        /// <summary>
        /// imports the owned elements of the target's own package node, or else the first
        /// model or package of the text as a new package under the target; returns the GUID of
        /// the package imported into
        /// </summary>
        public string ImportPackageXMI(string PackageGUID, string Text, int ImportDiagrams, int StripGUID)
        {
            // ImportDiagrams is ignored and no diagram is ever imported in this stub, whereas EA
            // imports the diagrams in the XMI when it is 1.
            Package target = repository.GetPackageByGuid(XMLtoGUID(PackageGUID));
            XDocument doc = XDocument.Parse(Text);
            bool strip = StripGUID == 1;
            XElement root = doc.Descendants(UML + "Package").FirstOrDefault(p => (string)p.Attribute("xmi.id") == PackageXmlID(target));
            if (root == null)
            {
                root = doc.Descendants().First(x => x.Name == UML + "Model" || x.Name == UML + "Package");
                target = ImportPackage(root, target, strip);
            }
            Dictionary<string, Element> imported = new Dictionary<string, Element>();
            List<Tuple<XElement, Package>> links = new List<Tuple<XElement, Package>>();
            ImportOwned(root, target, strip, imported, links);
            foreach (Tuple<XElement, Package> link in links)
            {
                ImportConnector(link.Item1, link.Item2, strip, imported);
            }
            return target.PackageGUID;
        }

        /// <summary>
        /// stores the package's export as UTF-16, zipped and in base64, in a new t_document row
        /// </summary>
        public string CreateBaseline(string PackageGUID, string Version, string Notes)
        {
            byte[] xml = Encoding.Unicode.GetBytes(Export(repository.GetPackageByGuid(PackageGUID), true));
            MemoryStream zipped = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zipped, ZipArchiveMode.Create))
            using (Stream entry = archive.CreateEntry("str.dat").Open())
            {
                entry.Write(xml, 0, xml.Length);
            }
            string docID = Repository.NewGUID();
            repository.documents.Add(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "DocID", docID }, { "ElementID", PackageGUID }, { "Version", Version }, { "Notes", Notes }, { "BinContent", Convert.ToBase64String(zipped.ToArray()) }
            });
            return docID;
        }

        private static string Wrap(string name, XElement fragment)
        {
            return new XElement(name, new XAttribute(XNamespace.Xmlns + "UML", UML), fragment).ToString(SaveOptions.DisableFormatting);
        }

        private string PackageXmlID(Package package)
        {
            return GUIDtoXML(package.PackageGUID).Replace("EAID", "EAPK");
        }

        private static XElement Tags(IEnumerable<Tuple<string, string>> tags)
        {
            return new XElement(UML + "ModelElement.taggedValue", tags.Select(t => new XElement(UML + "TaggedValue", new XAttribute("tag", t.Item1), new XAttribute("value", t.Item2 ?? ""))));
        }

        private static Dictionary<string, string> ReadTags(XElement node)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>();
            foreach (XElement tag in node.Elements(UML + "ModelElement.taggedValue").Elements(UML + "TaggedValue"))
            {
                tags[(string)tag.Attribute("tag")] = (string)tag.Attribute("value");
            }
            return tags;
        }

        /// <summary>
        /// replaces the owner's tagged values by all the node's tags in their order, less the skipped ones
        /// </summary>
        private static void ReplaceTags(List<TaggedValue> owner, XElement node, params string[] skipped)
        {
            owner.Clear();
            owner.AddRange(node.Elements(UML + "ModelElement.taggedValue").Elements(UML + "TaggedValue").Where(t => !skipped.Contains((string)t.Attribute("tag")))
                .Select(t => new TaggedValue { owner = owner, Name = (string)t.Attribute("tag"), Value = (string)t.Attribute("value") }));
        }

        private XElement Feature(string kind, string name, string guid)
        {
            return new XElement(UML + kind, new XAttribute("name", name), new XAttribute("xmi.id", GUIDtoXML(guid)),
                Tags(new[] { Tuple.Create("ea_guid", guid) }));
        }

        private XElement ElementXml(Element element)
        {
            Package package = repository.GetPackageByID(element.PackageID);
            Tuple<string, string>[] tags =
            {
                Tuple.Create("ea_guid", element.ElementGUID), Tuple.Create("package", PackageXmlID(package)), Tuple.Create("package_name", package.Name),
                Tuple.Create("ea_stype", element.Type), Tuple.Create("stereotype", element.Stereotype), Tuple.Create("documentation", element.Notes)
            };
            return new XElement(UML + "Class", new XAttribute("name", element.Name), new XAttribute("xmi.id", GUIDtoXML(element.ElementGUID)), new XAttribute("namespace", PackageXmlID(package)),
                Tags(tags.Concat(element.taggedValues.Select(t => Tuple.Create(t.Name, t.Value)))),
                new XElement(UML + "Classifier.feature",
                    element.attributes.Select(a => Feature("Attribute", a.Name, a.AttributeGUID)),
                    element.methods.Select(m => Feature("Operation", m.Name, m.MethodGUID))));
        }

        private XElement ConnectorXml(Connector connector)
        {
            string client = GUIDtoXML(repository.GetElementByID(connector.ClientID).ElementGUID);
            string supplier = GUIDtoXML(repository.GetElementByID(connector.SupplierID).ElementGUID);
            XElement link;
            switch (connector.Type)
            {
                case "Generalization":
                    link = new XElement(UML + "Generalization", new XAttribute("subtype", client), new XAttribute("supertype", supplier));
                    break;
                case "Association":
                    link = new XElement(UML + "Association", new XElement(UML + "Association.connection",
                        new XElement(UML + "AssociationEnd", new XAttribute("type", client)), new XElement(UML + "AssociationEnd", new XAttribute("type", supplier))));
                    break;
                case "NoteLink":
                    link = new XElement("EANoteLink", new XAttribute("source", client), new XAttribute("target", supplier));
                    break;
                default:
                    link = new XElement(UML + "Dependency", new XAttribute("client", client), new XAttribute("supplier", supplier));
                    break;
            }
            link.Add(new XAttribute("xmi.id", GUIDtoXML(connector.ConnectorGUID)),
                Tags(new[] { Tuple.Create("ea_type", connector.Type) }.Concat(connector.taggedValues.Select(t => Tuple.Create(t.Name, t.Value)))));
            return link;
        }

        /// <summary>
        /// the package the connector belongs to: the one it was imported into, else its client's
        /// </summary>
        private int OwnerID(Connector connector)
        {
            Package owner = repository.GetPackageByID(connector.ownerPackageID);
            return owner != null ? owner.PackageID : repository.GetElementByID(connector.ClientID).PackageID;
        }

        private XElement PackageXml(Package package)
        {
            return new XElement(UML + "Package", new XAttribute("name", package.Name), new XAttribute("xmi.id", PackageXmlID(package)),
                new XElement(UML + "Namespace.ownedElement",
                    repository.elements.Where(e => e.PackageID == package.PackageID).Select(ElementXml),
                    repository.connectors.Where(c => OwnerID(c) == package.PackageID).Select(ConnectorXml),
                    repository.packages.Where(p => p.ParentID == package.PackageID).Select(PackageXml)));
        }

        private IEnumerable<Package> Subtree(Package package)
        {
            return new[] { package }.Concat(repository.packages.Where(p => p.ParentID == package.PackageID).SelectMany(Subtree));
        }

        private static XElement DiagramElement(string geometry, string subject)
        {
            return new XElement(UML + "DiagramElement", new XAttribute("geometry", geometry), new XAttribute("subject", subject));
        }

        private XElement DiagramXml(Diagram diagram)
        {
            List<DiagramObject> objects = repository.diagramObjects.Where(o => o.DiagramID == diagram.DiagramID && repository.GetElementByID(o.ElementID) != null).ToList();
            List<int> shown = objects.Select(o => o.ElementID).ToList();
            return new XElement(UML + "Diagram", new XAttribute("name", diagram.Name), new XAttribute("xmi.id", GUIDtoXML(diagram.DiagramGUID)),
                new XElement(UML + "Diagram.element",
                    objects.Select(o => DiagramElement("Left=" + o.left + ";Top=" + o.top + ";Right=" + o.right + ";Bottom=" + o.bottom + ";",
                        GUIDtoXML(repository.GetElementByID(o.ElementID).ElementGUID))),
                    repository.connectors.Where(c => shown.Contains(c.ClientID) && shown.Contains(c.SupplierID))
                        .Select(c => DiagramElement("SX=0;SY=0;EX=0;EY=0;", GUIDtoXML(c.ConnectorGUID)))));
        }

        private string Export(Package package, bool withDiagrams)
        {
            XElement content = new XElement("XMI.content",
                new XElement(UML + "Model", new XAttribute("name", "EA Model"), new XElement(UML + "Namespace.ownedElement", PackageXml(package))));
            if (withDiagrams)
            {
                content.Add(Subtree(package).SelectMany(p => repository.diagrams.Where(d => d.PackageID == p.PackageID)).Select(DiagramXml));
            }
            return new XElement("XMI", new XAttribute("xmi.version", "1.1"), new XAttribute(XNamespace.Xmlns + "UML", UML), content).ToString(SaveOptions.DisableFormatting);
        }

        private Package ImportPackage(XElement node, Package parent, bool strip)
        {
            string id = (string)node.Attribute("xmi.id");
            Package package = strip || id == null ? null : repository.GetPackageByGuid(XMLtoGUID(id));
            if (package == null)
            {
                package = new Package(repository, "", parent.PackageID);
                if (!strip && id != null)
                {
                    package.PackageGUID = XMLtoGUID(id);
                }
            }
            package.Name = (string)node.Attribute("name");
            package.ParentID = parent.PackageID;
            package.Update();
            return package;
        }

        /// <summary>
        /// imports the packages and elements below the node and collects the rest, the connectors,
        /// with the package they go into
        /// </summary>
        private void ImportOwned(XElement node, Package package, bool strip, Dictionary<string, Element> imported, List<Tuple<XElement, Package>> links)
        {
            foreach (XElement child in node.Elements(UML + "Namespace.ownedElement").Elements())
            {
                if (child.Name == UML + "Package")
                {
                    ImportOwned(child, ImportPackage(child, package, strip), strip, imported, links);
                }
                else if (child.Name == UML + "Class")
                {
                    ImportElement(child, package, strip, imported);
                }
                else
                {
                    links.Add(Tuple.Create(child, package));
                }
            }
        }

        /// <summary>
        /// an id met before in this import, or already in the model without strip, updates that
        /// element; any other makes a new one
        /// </summary>
        private void ImportElement(XElement node, Package package, bool strip, Dictionary<string, Element> imported)
        {
            string id = (string)node.Attribute("xmi.id");
            Element element;
            if (!imported.TryGetValue(id, out element))
            {
                element = strip ? null : repository.GetElementByGuid(XMLtoGUID(id));
                if (element == null)
                {
                    element = new Element(repository, "", "", package.PackageID);
                    if (!strip)
                    {
                        element.ElementGUID = XMLtoGUID(id);
                    }
                }
                imported[id] = element;
            }
            Dictionary<string, string> tags = ReadTags(node);
            element.Name = (string)node.Attribute("name");
            element.PackageID = package.PackageID;
            element.Type = tags.ContainsKey("ea_stype") ? tags["ea_stype"] : "Class";
            element.Stereotype = tags.ContainsKey("stereotype") ? tags["stereotype"] : "";
            element.Notes = tags.ContainsKey("documentation") ? tags["documentation"] : "";
            ReplaceTags(element.taggedValues, node, ElementTags);
            XElement features = node.Element(UML + "Classifier.feature") ?? new XElement("none");
            element.attributes.Clear();
            element.attributes.AddRange(features.Elements(UML + "Attribute").Select(a => new Attribute { owner = element.attributes, Name = (string)a.Attribute("name"), AttributeGUID = strip ? Repository.NewGUID() : ReadTags(a)["ea_guid"] }));
            element.methods.Clear();
            element.methods.AddRange(features.Elements(UML + "Operation").Select(m => new Method { owner = element.methods, Name = (string)m.Attribute("name"), MethodGUID = strip ? Repository.NewGUID() : ReadTags(m)["ea_guid"] }));
            element.Update();
        }

        /// <summary>
        /// the xmi ids of a connector's client and supplier, or null for a form that is not read
        /// </summary>
        private static string[] Ends(XElement node)
        {
            if (node.Name == UML + "Association")
            {
                return node.Descendants(UML + "AssociationEnd").Select(e => (string)e.Attribute("type")).ToArray();
            }
            string[][] forms = { new[] { "client", "supplier" }, new[] { "subtype", "supertype" }, new[] { "source", "target" } };
            string[] form = forms.FirstOrDefault(f => node.Attribute(f[0]) != null);
            return form == null ? null : new[] { (string)node.Attribute(form[0]), (string)node.Attribute(form[1]) };
        }

        private void ImportConnector(XElement node, Package package, bool strip, Dictionary<string, Element> imported)
        {
            string[] ends = Ends(node);
            if (ends == null)
            {
                return;
            }
            Element[] elements = ends.Select(end => imported.ContainsKey(end) ? imported[end] : repository.GetElementByGuid(XMLtoGUID(end))).ToArray();
            if (elements.Length != 2 || elements.Contains(null))
            {
                return;
            }
            string id = (string)node.Attribute("xmi.id");
            Connector connector = strip ? null : repository.GetConnectorByGuid(XMLtoGUID(id));
            if (connector == null)
            {
                connector = new Connector(repository, "", 0);
                if (!strip)
                {
                    connector.ConnectorGUID = XMLtoGUID(id);
                }
            }
            Dictionary<string, string> tags = ReadTags(node);
            connector.Type = tags.ContainsKey("ea_type") ? tags["ea_type"] : node.Name.LocalName.Replace("EANoteLink", "NoteLink");
            connector.ClientID = elements[0].ElementID;
            connector.SupplierID = elements[1].ElementID;
            connector.ownerPackageID = package.PackageID;
            ReplaceTags(connector.taggedValues, node, "ea_type");
            connector.Update();
        }
    }
}
