// Stand-in for the host's interop types: a plain in-memory model that lets the add-ins run
// without the host. Only the members that this repository calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace EA
{
    /// <summary>
    /// a live view of the repository: what is saved shows at once, foreach walks a snapshot
    /// </summary>
    public class Collection : IEnumerable
    {
        private readonly Func<IList> items;
        private readonly Func<string, string, object> add;
        private readonly Action<object> remove;

        internal Collection(Func<IList> items, Func<string, string, object> add, Action<object> remove)
        {
            this.items = items;
            this.add = add;
            this.remove = remove;
        }

        /// <summary>
        /// a collection of items kept in their owner's list
        /// </summary>
        internal static Collection Of<T>(List<T> list, Func<string, string, T> add)
        {
            return new Collection(() => list, (name, type) => add(name, type), item => list.Remove((T)item));
        }

        public short Count { get { return (short)items().Count; } }
        public dynamic GetAt(short index) { return items()[index]; }
        public dynamic AddNew(string Name, string Type) { return add(Name, Type); }
        public void Delete(short index) { remove(items()[index]); }
        /// <summary>
        /// Refresh does nothing in this stub, since items are read live from the owner's list; in
        /// Enterprise Architect it reloads the collection from the repository.
        /// </summary>
        public void Refresh() { }
        public IEnumerator GetEnumerator() { return items().Cast<object>().ToList().GetEnumerator(); }
    }

    public class EventProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class EventProperties
    {
        private readonly EventProperty[] properties;

        public EventProperties(params EventProperty[] properties)
        {
            this.properties = properties;
        }

        public EventProperty Get(object Index)
        {
            return properties[Convert.ToInt32(Index)];
        }
    }

    public class Repository
    {
        internal readonly List<Package> packages = new List<Package>();
        internal readonly List<Element> elements = new List<Element>();
        internal readonly List<Diagram> diagrams = new List<Diagram>();
        internal readonly List<DiagramObject> diagramObjects = new List<DiagramObject>();
        internal readonly List<Connector> connectors = new List<Connector>();
        internal readonly List<Dictionary<string, string>> documents = new List<Dictionary<string, string>>();
        private int lastID;
        private object treeSelection;

        /// <summary>
        /// the documentation paths that add-ins registered, by name
        /// </summary>
        public Dictionary<string, string> DocumentationPaths { get; } = new Dictionary<string, string>();

        internal int NewID()
        {
            return ++lastID;
        }

        internal static string NewGUID()
        {
            return "{" + Guid.NewGuid().ToString().ToUpper() + "}";
        }

        internal static void Join<T>(List<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        public Collection Models
        {
            get { return new Collection(() => packages.Where(p => p.ParentID == 0).ToList(), (name, type) => new Package(this, name, 0), Remove); }
        }

        /// <summary>
        /// An unknown ID gives null here through FirstOrDefault, unlike Enterprise Architect, where
        /// GetElementByID, GetPackageByID and GetDiagramByID throw.
        /// </summary>
        public Element GetElementByID(int ElementID) { return elements.FirstOrDefault(e => e.ElementID == ElementID); }
        public Package GetPackageByID(int PackageID) { return packages.FirstOrDefault(p => p.PackageID == PackageID); }
        public Diagram GetDiagramByID(int DiagramID) { return diagrams.FirstOrDefault(d => d.DiagramID == DiagramID); }
        public Element GetElementByGuid(string GUID) { return elements.FirstOrDefault(e => e.ElementGUID == GUID); }
        public Package GetPackageByGuid(string GUID) { return packages.FirstOrDefault(p => p.PackageGUID == GUID); }
        public Connector GetConnectorByGuid(string GUID) { return connectors.FirstOrDefault(c => c.ConnectorGUID == GUID); }

        public Project GetProjectInterface()
        {
            return new Project(this);
        }

        public void ShowInProjectView(object Item)
        {
            treeSelection = Item;
        }

        /// <summary>
        /// the selected package, or the package that holds the selected item
        /// </summary>
        public Package GetTreeSelectedPackage()
        {
            if (treeSelection is Element)
            {
                return GetPackageByID(((Element)treeSelection).PackageID);
            }
            if (treeSelection is Diagram)
            {
                return GetPackageByID(((Diagram)treeSelection).PackageID);
            }
            return treeSelection as Package;
        }

        /// <summary>
        /// Both do nothing in this stub; in Enterprise Architect they refresh the project browser
        /// and redraw the diagram.
        /// </summary>
        public void RefreshModelView(int PackageID) { }
        public void ReloadDiagram(int DiagramID) { }

        public bool AddDocumentationPath(string Name, string Path, int Type)
        {
            DocumentationPaths[Name] = Path;
            return true;
        }

        /// <summary>
        /// the rows of t_object (one for each element) or t_document (one for each baseline)
        /// </summary>
        private IEnumerable<Dictionary<string, string>> Rows(string table)
        {
            if (table.Equals("t_document", StringComparison.OrdinalIgnoreCase))
            {
                return documents;
            }
            // Any table name other than t_document is answered from element rows carrying only
            // Object_ID, ea_guid, Backcolor and PDATA1, unlike the real database tables.
            return elements.Select(Row);
        }

        private static Dictionary<string, string> Row(Element element)
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Object_ID", element.ElementID.ToString() }, { "ea_guid", element.ElementGUID }, { "Backcolor", element.backcolor.ToString() }, { "PDATA1", element.pdata1 }
            };
        }

        private static string Unquote(string value)
        {
            return value.StartsWith("'") ? value.Substring(1, value.Length - 2).Replace("''", "'") : value;
        }

        /// <summary>
        /// answers select column from table where column (=|like) 'value'
        /// </summary>
        public string SQLQuery(string SQL)
        {
            // Only a one-column select with a single = or like test on a quoted value is
            // understood, and anything else throws ArgumentException; Enterprise Architect passes
            // any query to its database.
            Match query = Regex.Match(SQL, @"^\s*select\s+(\w+)\s+from\s+(\w+)\s+where\s+(\w+)\s*(=|like)\s*('(?:[^']|'')*')\s*$", RegexOptions.IgnoreCase);
            if (!query.Success)
            {
                throw new ArgumentException("unsupported query: " + SQL);
            }
            string column = query.Groups[1].Value, value = Unquote(query.Groups[5].Value);
            Regex like = new Regex("^" + Regex.Escape(value).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase);
            Func<string, bool> matches = query.Groups[4].Value == "=" ? (Func<string, bool>)(v => v == value) : like.IsMatch;
            XElement data = new XElement("Data", Rows(query.Groups[2].Value)
                .Where(row => row.ContainsKey(query.Groups[3].Value) && matches(row[query.Groups[3].Value]))
                .Select(row => new XElement("Row", new XElement(column, row[column]))));
            return new XElement("EADATA", new XElement("Dataset_0", data)).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// runs update t_object set column = value where column = value
        /// </summary>
        public bool Execute(string SQL)
        {
            // Only an update of t_object is carried out here, and any set column other than PDATA1
            // writes the back colour; Enterprise Architect runs any SQL statement.
            Match update = Regex.Match(SQL, @"^\s*update\s+t_object\s+set\s+(\w+)\s*=\s*('(?:[^']|'')*'|\S+)\s+where\s+(\w+)\s*=\s*('(?:[^']|'')*'|\S+)\s*$", RegexOptions.IgnoreCase);
            if (!update.Success)
            {
                throw new ArgumentException("unsupported statement: " + SQL);
            }
            string value = Unquote(update.Groups[2].Value), key = Unquote(update.Groups[4].Value);
            foreach (Element element in elements.Where(e => Row(e)[update.Groups[3].Value] == key).ToList())
            {
                if (update.Groups[1].Value.Equals("PDATA1", StringComparison.OrdinalIgnoreCase))
                {
                    element.pdata1 = value;
                }
                else
                {
                    element.backcolor = Convert.ToInt32(value);
                }
            }
            return true;
        }

        /// <summary>
        /// removes an item from the model: a package with all it holds, an element with its
        /// diagram objects and connectors
        /// </summary>
        internal void Remove(object item)
        {
            if (item is Package)
            {
                Package package = (Package)item;
                packages.Where(p => p.ParentID == package.PackageID).ToList().ForEach(Remove);
                elements.Where(e => e.PackageID == package.PackageID).ToList().ForEach(Remove);
                diagrams.Where(d => d.PackageID == package.PackageID).ToList().ForEach(Remove);
                packages.Remove(package);
            }
            else if (item is Element)
            {
                Element element = (Element)item;
                diagramObjects.RemoveAll(o => o.ElementID == element.ElementID);
                connectors.RemoveAll(c => c.ClientID == element.ElementID || c.SupplierID == element.ElementID);
                elements.Remove(element);
            }
            else if (item is Diagram)
            {
                diagramObjects.RemoveAll(o => o.DiagramID == ((Diagram)item).DiagramID);
                diagrams.Remove((Diagram)item);
            }
            else
            {
                connectors.Remove(item as Connector);
                diagramObjects.Remove(item as DiagramObject);
            }
        }
    }
}
