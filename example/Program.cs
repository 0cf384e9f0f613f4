/*
 * Builds a small model in memory through the EA interop types, then acts as the host to drive each
 * add-in and the ACES_Commons helpers on it, printing what each step leaves behind. Every add-in
 * gets EA_Connect before any other call. Objects are Update()d before anything looks them up. The
 * navigation menu is clicked only after the package is shown in the project view. Later steps
 * reuse earlier objects: order and decision get a dependency for the baseline and the copy, and
 * root takes both the imported templates and the Archive package.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ACES_Commons;
using EA;

namespace Example
{
    /// <summary>
    /// plays the host for each add-in and the library on a model built in the stand-in
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // 1. the model: a root, a concept package with notes and two diagrams in it
            Repository repository = new Repository();
            Project project = repository.GetProjectInterface();
            Package root = repository.Models.AddNew("Model", "");
            // Update is what puts an object into the model; without it the GUID lookup in the
            // template import below would not find the root.
            root.Update();
            Package concept = root.Packages.AddNew("Ordering", "Package");
            concept.Notes = "How a customer's order is taken and delivered.";
            concept.Update();
            foreach (string name in new[] { "Structure", "Behaviour" })
            {
                Diagram diagram = concept.Diagrams.AddNew(name, "Logical");
                // For example, this gives "The structure of ordering." and "The behaviour of
                // ordering."
                diagram.Notes = "The " + name.ToLower() + " of ordering.";
                diagram.Update();
            }
            Console.WriteLine("Model: package '" + concept.Name + "' with diagrams " + string.Join(", ", concept.Diagrams.Cast<Diagram>().Select(d => "'" + d.Name + "'")));

            // 2. MDG technology and its model templates
            ACES_MDG.Main mdg = new ACES_MDG.Main();
            mdg.EA_Connect(repository);
            XmlDocument technology = new XmlDocument();
            // The technology comes back as an object holding the MDG XML text; the cast throws if
            // the add-in returns anything but a string.
            technology.LoadXml((string)mdg.EA_OnInitializeTechnologies(repository));
            // SelectSingleNode gives null when no Documentation element with a name attribute
            // exists, and .Value then throws.
            Console.WriteLine("\nMDG technology: " + technology.SelectSingleNode("//Documentation/@name").Value);
            foreach (KeyValuePair<string, string> path in repository.DocumentationPaths)
            {
                Console.WriteLine("  documentation '" + path.Key + "': " + path.Value);
            }
            foreach (XmlNode location in technology.SelectNodes("//ModelTemplates/Model/@location"))
            {
                string template = mdg.EA_OnRetrieveModelTemplate(repository, location.Value);
                // With StripGUID 1 the template's contents get fresh GUIDs. Unless the template
                // holds root's own package node, its first model or package becomes a new package
                // under root, and the returned GUID is that package's.
                Package imported = repository.GetPackageByGuid(project.ImportPackageXMI(project.GUIDtoXML(root.PackageGUID), template, 1, 1));
                Console.WriteLine("  template " + location.Value + " imported as package '" + imported.Name + "'");
            }

            // 3. new elements: the host fires the event to every add-in
            ACESBase[] addins = { new ACES_Description_Templates.Main(), new ACES_Element_Relocator.Main() };
            Console.WriteLine("\nNew elements:");
            Element decision = AddElement(concept, "Pay on delivery", "Decision");
            Element order = AddElement(concept, "Order", "");
            foreach (Element element in new[] { decision, order })
            {
                foreach (ACESBase addin in addins)
                {
                    addin.EA_Connect(repository);
                    // The element reaches each add-in only as its ElementID, in array order, so a
                    // later add-in sees what an earlier one changed.
                    addin.EA_OnPostNewElement(repository, new EventProperties(new EventProperty { Name = "ElementID", Value = element.ElementID }));
                }
                // PackageID and Notes are read after the event because the add-ins may have
                // changed them; line breaks become " | " to keep one line per element.
                Console.WriteLine("  '" + element.Name + "' now in package '" + repository.GetPackageByID(element.PackageID).Name + "', notes: " + element.Notes.Trim().Replace("\n", " | "));
            }

            // 4. navigation diagram for the selected package
            ACES_Navigation_Diagram_Generator.Main navigation = new ACES_Navigation_Diagram_Generator.Main();
            navigation.EA_Connect(repository);
            // An empty menu name asks for the header item as a string; asking again with that
            // header gives the string[] of its items, and either cast throws on another type.
            string header = (string)navigation.EA_GetMenuItems(repository, "TreeView", "");
            Console.WriteLine("\nMenu: " + header + " -> " + string.Join(", ", (string[])navigation.EA_GetMenuItems(repository, "TreeView", header)));
            // Selects the package, so the menu click below works on it.
            repository.ShowInProjectView(concept);
            navigation.EA_MenuClick(repository, "TreeView", header, "&Generate Diagram");
            // Single throws unless exactly one diagram of the package has a name ending in " -
            // Overview".
            Diagram overview = concept.Diagrams.Cast<Diagram>().Single(d => d.Name.EndsWith(" - Overview"));
            Console.WriteLine("Diagram '" + overview.Name + "':");
            foreach (DiagramObject diagramObject in overview.DiagramObjects)
            {
                Element element = repository.GetElementByID(diagramObject.ElementID);
                // A non-empty PDATA1 is read as a diagram ID, so "12" links to diagram 12;
                // Convert.ToInt32 throws if it is not a number.
                string link = element.MiscData(0) == "" ? "" : " -> diagram '" + repository.GetDiagramByID(Convert.ToInt32(element.MiscData(0))).Name + "'";
                Console.WriteLine("  " + element.Type + " '" + element.Name + "' at l=" + diagramObject.left + " t=" + diagramObject.top + " r=" + diagramObject.right + " b=" + diagramObject.bottom + link);
            }

            // 5. the library: baseline, restore, copy
            Connector dependency = order.Connectors.AddNew("", "Dependency");
            dependency.SupplierID = decision.ElementID;
            dependency.Update();
            // The baseline is taken before the rename, so it still holds the name "Order".
            string baseline = project.CreateBaseline(concept.PackageGUID, "1.0", "before the edit");
            Console.WriteLine("\nLibrary:\n  baseline " + baseline + " of '" + concept.Name + "'");
            order.Name = "Order (edited)";
            order.Update();
            Console.WriteLine("  edited: '" + order.Name + "'");
            // Copies the element with order's GUID from the baseline back into its current
            // package; the next line looks it up by that same GUID.
            new BaselineHelper(repository, baseline).copyElementsFromBaselineIntoPackage(repository.GetPackageByID(order.PackageID), new List<string> { order.ElementGUID });
            Console.WriteLine("  restored from the baseline: '" + repository.GetElementByGuid(order.ElementGUID).Name + "'");
            Package archive = root.Packages.AddNew("Archive", "Package");
            archive.Update();
            // The copy is looked up by the returned GUID, and its ends are printed by element
            // name.
            string copyGUID = new CopyHelper(repository).copyConnectorIntoPackageWithStrippedGUIDs(archive, dependency.ConnectorGUID);
            Connector copy = repository.GetConnectorByGuid(copyGUID);
            Console.WriteLine("  connector " + dependency.ConnectorGUID + " copied as " + copyGUID + " (" + copy.Type + ") from '" + repository.GetElementByID(copy.ClientID).Name
                + "' to '" + repository.GetElementByID(copy.SupplierID).Name + "'; '" + archive.Name + "' now holds " + string.Join(", ", archive.Elements.Cast<Element>().Select(e => "'" + e.Name + "'")));
        }

        /// <summary>
        /// Always makes a Class and calls Update() before returning, so the add-ins can find it by
        /// ElementID.
        /// </summary>
        private static Element AddElement(Package package, string name, string stereotype)
        {
            Element element = package.Elements.AddNew(name, "Class");
            element.Stereotype = stereotype;
            element.Update();
            return element;
        }
    }
}
