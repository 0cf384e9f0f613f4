using System;
using System.IO;
using EA;

namespace Tests
{
    /// <summary>
    /// a model built in the stand-in as a user builds it in the host: a root with a concept package
    /// (elements A with an attribute and an operation, B, a dependency from A to B, a diagram
    /// showing both) and an empty target package
    /// </summary>
    internal class Model
    {
        public readonly Repository Repository = new Repository();
        public readonly Package Root, Concept, Target;
        public readonly Element A, B;
        public readonly Connector Link;
        public readonly Diagram Diagram;

        public Model()
        {
            Root = Repository.Models.AddNew("Model", "");
            Root.Update();
            Concept = AddPackage(Root, "Concept");
            Concept.Notes = "What the concept is about.";
            Target = AddPackage(Root, "Target");
            A = AddElement(Concept, "A", "");
            EA.Attribute attribute = A.Attributes.AddNew("id", "int");
            attribute.Update();
            Method method = A.Methods.AddNew("place", "void");
            method.Update();
            B = AddElement(Concept, "B", "");
            Link = Connect(A, B, "Dependency");
            Diagram = Concept.Diagrams.AddNew("Main", "Logical");
            Diagram.Notes = "A and B.";
            Diagram.Update();
            Show(Diagram, A, "l=10;r=110;t=-10;b=-60;");
            Show(Diagram, B, "l=200;r=300;t=-10;b=-60;");
        }

        public static Package AddPackage(Package parent, string name)
        {
            Package package = parent.Packages.AddNew(name, "Package");
            package.Update();
            return package;
        }

        public static Element AddElement(Package package, string name, string stereotype)
        {
            Element element = package.Elements.AddNew(name, "Class");
            element.Stereotype = stereotype;
            element.Update();
            return element;
        }

        public static Connector Connect(Element client, Element supplier, string type)
        {
            Connector connector = client.Connectors.AddNew("", type);
            connector.SupplierID = supplier.ElementID;
            connector.Update();
            return connector;
        }

        public static DiagramObject Show(Diagram diagram, Element element, string position)
        {
            DiagramObject diagramObject = diagram.DiagramObjects.AddNew(position, "");
            diagramObject.ElementID = element.ElementID;
            diagramObject.Update();
            return diagramObject;
        }

        public static EventProperties NewElementEvent(Element element)
        {
            return new EventProperties(new EventProperty { Name = "ElementID", Value = element.ElementID });
        }

        /// <summary>
        /// a file shipped beside an add-in's DLL (read from where it was loaded, not a shadow copy)
        /// </summary>
        public static string ReadBesideDll(Type addin, string file)
        {
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(new Uri(addin.Assembly.CodeBase).LocalPath), file));
        }
    }
}
