using System;
using System.IO;
using EA;

namespace Tests
{
    /// <summary>
    /// builds the models that the tests run on in the stand-in, as a user would in the host
    /// </summary>
    internal static class Model
    {
        public static Repository New(out Package concept)
        {
            Repository repository = new Repository();
            Package root = repository.Models.AddNew("Model", "");
            root.Update();
            concept = root.Packages.AddNew("Concept", "Package");
            concept.Notes = "What the concept is about.";
            concept.Update();
            return repository;
        }

        public static Element AddElement(Package package, string name, string stereotype = "")
        {
            Element element = package.Elements.AddNew(name, "Class");
            element.Stereotype = stereotype;
            element.Update();
            return element;
        }

        /// <summary>
        /// a file shipped beside an add-in's DLL (read from where it was loaded, not a shadow copy)
        /// </summary>
        public static string ReadBesideDll(Type addin, string file)
        {
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(new Uri(addin.Assembly.CodeBase).LocalPath), file));
        }

        public static EventProperties NewElementEvent(Element element)
        {
            return new EventProperties(new EventProperty { Name = "ElementID", Value = element.ElementID });
        }
    }
}
