// Stand-in for the host's interop types: the objects of the in-memory model. Each gets its ID
// and GUID when it is made and joins the model on its first Update().
using System.Collections.Generic;
using System.Linq;

namespace EA
{
    public class Package
    {
        private readonly Repository repository;

        internal Package(Repository repository, string name, int parentID)
        {
            this.repository = repository;
            this.PackageID = repository.NewID();
            this.PackageGUID = Repository.NewGUID();
            this.Name = name;
            this.ParentID = parentID;
        }

        public int PackageID { get; private set; }
        public string PackageGUID { get; internal set; }
        public int ParentID { get; set; }
        public bool IsModel { get { return ParentID == 0; } }
        public string Name { get; set; }
        public string Notes { get; set; } = "";

        public Collection Packages
        {
            get { return new Collection(() => repository.packages.Where(p => p.ParentID == PackageID).ToList(), (name, type) => new Package(repository, name, PackageID), repository.Remove); }
        }

        public Collection Elements
        {
            get { return new Collection(() => repository.elements.Where(e => e.PackageID == PackageID).ToList(), (name, type) => new Element(repository, name, type, PackageID), repository.Remove); }
        }

        public Collection Diagrams
        {
            get { return new Collection(() => repository.diagrams.Where(d => d.PackageID == PackageID).ToList(), (name, type) => new Diagram(repository, name, PackageID), repository.Remove); }
        }

        /// <summary>
        /// Always returns true in this stub, whereas EA returns false when the save fails and gives
        /// the reason by GetLastError.
        /// </summary>
        public bool Update()
        {
            Repository.Join(repository.packages, this);
            return true;
        }
    }

    public class Element
    {
        private readonly Repository repository;
        internal string pdata1 = "";
        internal int backcolor = -1;
        internal readonly List<TaggedValue> taggedValues = new List<TaggedValue>();
        internal readonly List<Attribute> attributes = new List<Attribute>();
        internal readonly List<Method> methods = new List<Method>();

        internal Element(Repository repository, string name, string type, int packageID)
        {
            this.repository = repository;
            this.ElementID = repository.NewID();
            this.ElementGUID = Repository.NewGUID();
            this.Name = name;
            this.Type = type;
            this.PackageID = packageID;
        }

        public int ElementID { get; private set; }
        public string ElementGUID { get; internal set; }
        public int PackageID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Stereotype { get; set; } = "";
        public string Notes { get; set; } = "";

        public Collection TaggedValues
        {
            get { return Collection.Of(taggedValues, (name, value) => new TaggedValue { owner = taggedValues, Name = name, Value = value }); }
        }

        public Collection Attributes
        {
            get { return Collection.Of(attributes, (name, type) => new Attribute { owner = attributes, Name = name }); }
        }

        public Collection Methods
        {
            get { return Collection.Of(methods, (name, type) => new Method { owner = methods, Name = name }); }
        }

        /// <summary>
        /// connectors at either end; a new one has this element as its client
        /// </summary>
        public Collection Connectors
        {
            get { return new Collection(() => repository.connectors.Where(c => c.ClientID == ElementID || c.SupplierID == ElementID).ToList(), (name, type) => new Connector(repository, type, ElementID), repository.Remove); }
        }

        /// <summary>
        /// field 0 is PDATA1
        /// </summary>
        public string MiscData(int index)
        {
            // Any index but 0 gives "" in this stub, unlike EA, where indexes 1 to 4 give PDATA2
            // to PDATA5.
            return index == 0 ? pdata1 : "";
        }

        /// <summary>
        /// appearance item 0 is the background colour
        /// </summary>
        public void SetAppearance(int Scope, int Item, int Value)
        {
            // Scope is ignored and only item 0 is kept in this stub, whereas EA also sets font
            // colour, border colour and border width by items 1 to 3.
            if (Item == 0)
            {
                backcolor = Value;
            }
        }

        public bool Update()
        {
            Repository.Join(repository.elements, this);
            return true;
        }
    }

    /// <summary>
    /// an item kept in its owner's list (a tagged value, attribute or method); it joins that list
    /// on Update()
    /// </summary>
    public class Owned<T> where T : Owned<T>
    {
        internal List<T> owner;

        public string Name { get; set; }

        public bool Update()
        {
            Repository.Join(owner, (T)this);
            return true;
        }
    }

    public class TaggedValue : Owned<TaggedValue>
    {
        public string Value { get; set; }
    }

    public class Attribute : Owned<Attribute>
    {
        public string AttributeGUID { get; internal set; } = Repository.NewGUID();
    }

    public class Method : Owned<Method>
    {
        public string MethodGUID { get; internal set; } = Repository.NewGUID();
    }

    public class Diagram
    {
        private readonly Repository repository;

        internal Diagram(Repository repository, string name, int packageID)
        {
            this.repository = repository;
            this.DiagramID = repository.NewID();
            this.DiagramGUID = Repository.NewGUID();
            this.Name = name;
            this.PackageID = packageID;
        }

        public int DiagramID { get; private set; }
        public string DiagramGUID { get; private set; }
        public int PackageID { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; } = "";

        /// <summary>
        /// AddNew takes the new object's position from a name such as "l=20;r=220;t=-20;b=-100;"
        /// </summary>
        public Collection DiagramObjects
        {
            get { return new Collection(() => repository.diagramObjects.Where(o => o.DiagramID == DiagramID).ToList(), (name, type) => new DiagramObject(repository, DiagramID, name), repository.Remove); }
        }

        public bool Update()
        {
            Repository.Join(repository.diagrams, this);
            return true;
        }
    }

    public class DiagramObject
    {
        private readonly Repository repository;

        internal DiagramObject(Repository repository, int diagramID, string position)
        {
            this.repository = repository;
            this.DiagramID = diagramID;
            Dictionary<string, int> edges = position.Split(';').Where(p => p.Contains("="))
                .ToDictionary(p => p.Split('=')[0], p => int.Parse(p.Split('=')[1]));
            edges.TryGetValue("l", out left);
            edges.TryGetValue("r", out right);
            edges.TryGetValue("t", out top);
            edges.TryGetValue("b", out bottom);
        }

        public int ElementID { get; set; }
        public int DiagramID { get; private set; }
        public int left;
        public int right;
        public int top;
        public int bottom;

        public bool Update()
        {
            Repository.Join(repository.diagramObjects, this);
            return true;
        }
    }

    public class Connector
    {
        private readonly Repository repository;
        internal readonly List<TaggedValue> taggedValues = new List<TaggedValue>();
        /// <summary>
        /// the package the connector was imported into; 0 means its client's package
        /// </summary>
        internal int ownerPackageID;

        internal Connector(Repository repository, string type, int clientID)
        {
            this.repository = repository;
            this.ConnectorGUID = Repository.NewGUID();
            this.Type = type;
            this.ClientID = clientID;
        }

        public string ConnectorGUID { get; internal set; }
        public string Type { get; set; }
        public int ClientID { get; set; }
        public int SupplierID { get; set; }

        public Collection TaggedValues
        {
            get { return Collection.Of(taggedValues, (name, value) => new TaggedValue { owner = taggedValues, Name = name, Value = value }); }
        }

        public bool Update()
        {
            Repository.Join(repository.connectors, this);
            return true;
        }
    }
}
