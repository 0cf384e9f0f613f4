/*
 * Runs four add-ins against the in-memory repository the way the host would drive them. Each test
 * builds a fresh Model and connects the add-in to its Repository. It then raises a new-element
 * event, a technology or model-template request, or a tree-view menu click, and reads the same
 * Repository back to check what changed. The assembly attribute below makes xUnit run all tests in
 * this assembly one at a time rather than in parallel.
 */
using System.Linq;
using EA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class AddinTests
    {
        /// <summary>
        /// Connects the add-in to the model's repository before raising the event, the order the
        /// host uses. The test fails unless EA_OnPostNewElement returns true; the event properties
        /// come from Model.NewElementEvent.
        /// </summary>
        private static void PostNewElement(ACES_Commons.ACESBase addin, Model model, Element element)
        {
            addin.EA_Connect(model.Repository);
            Assert.True(addin.EA_OnPostNewElement(model.Repository, Model.NewElementEvent(element)));
        }

        [Fact]
        public void DecisionGetsItsTemplateAsNotes()
        {
            Model model = new Model();
            Element decision = Model.AddElement(model.Concept, "Use XMI", "Decision");

            PostNewElement(new ACES_Description_Templates.Main(), model, decision);

            // Reads the element back by its ID so the check is on what the add-in stored. The
            // expected notes are the text of Decision.tplt found beside the add-in's assembly.
            Assert.Equal(Model.ReadBesideDll(typeof(ACES_Description_Templates.Main), "Templates/Decision.tplt"), model.Repository.GetElementByID(decision.ElementID).Notes);
        }

        [Fact]
        public void StereotypeWithoutTemplateKeepsItsNotes()
        {
            Model model = new Model();
            Element requirement = Model.AddElement(model.Concept, "Fast", "Requirement");
            requirement.Notes = "as written";
            requirement.Update();

            PostNewElement(new ACES_Description_Templates.Main(), model, requirement);

            // A Requirement is expected to have no template, so notes set and saved before the
            // event must come through unchanged.
            Assert.Equal("as written", requirement.Notes);
        }

        /// <summary>
        /// Re-reads the element by ID so a PackageID the relocator changed is seen, then returns
        /// the package that now holds it.
        /// </summary>
        private static Package Parent(Model model, Element element)
        {
            return model.Repository.GetPackageByID(model.Repository.GetElementByID(element.ElementID).PackageID);
        }

        /// <summary>
        /// Starting with no sub-packages, a Decision must end in a Decisions package and an element
        /// with an empty type in an Elements package, both created directly under Concept.
        /// </summary>
        [Fact]
        public void NewElementsMoveIntoDecisionsOrElements()
        {
            Model model = new Model();
            Element decision = Model.AddElement(model.Concept, "Use XMI", "Decision");
            Element order = Model.AddElement(model.Concept, "Order", "");
            ACES_Element_Relocator.Main relocator = new ACES_Element_Relocator.Main();

            PostNewElement(relocator, model, decision);
            PostNewElement(relocator, model, order);

            Assert.Equal("Decisions", Parent(model, decision).Name);
            Assert.Equal(model.Concept.PackageID, Parent(model, decision).ParentID);
            Assert.Equal("Elements", Parent(model, order).Name);
            Assert.Equal(model.Concept.PackageID, Parent(model, order).ParentID);
        }

        /// <summary>
        /// Decisions and Elements already exist, so the relocator must use them rather than create
        /// more. The Decision in Concept and the one filed under Elements both go to Decisions, and
        /// the one already in Decisions stays. The untyped element in Decisions goes to Elements.
        /// </summary>
        [Fact]
        public void SubPackageIsReusedAndAnElementInPlaceStays()
        {
            Model model = new Model();
            Package decisions = Model.AddPackage(model.Concept, "Decisions");
            Package elements = Model.AddPackage(model.Concept, "Elements");
            Element decision = Model.AddElement(model.Concept, "Use XMI", "Decision");
            Element inDecisions = Model.AddElement(decisions, "Keep baselines", "Decision");
            Element decisionInElements = Model.AddElement(elements, "Zip them", "Decision");
            Element orderInDecisions = Model.AddElement(decisions, "Order", "");
            ACES_Element_Relocator.Main relocator = new ACES_Element_Relocator.Main();

            foreach (Element element in new[] { decision, inDecisions, decisionInElements, orderInDecisions })
            {
                PostNewElement(relocator, model, element);
            }

            Assert.Equal(decisions.PackageID, Parent(model, decision).PackageID);
            Assert.Equal(decisions.PackageID, Parent(model, inDecisions).PackageID);
            Assert.Equal(decisions.PackageID, Parent(model, decisionInElements).PackageID);
            Assert.Equal(elements.PackageID, Parent(model, orderInDecisions).PackageID);
            // Exactly two sub-packages under Concept, and none under either of them, show that no
            // duplicate or nested Decisions or Elements package was made.
            Assert.Equal(2, model.Concept.Packages.Count);
            Assert.Equal(0, decisions.Packages.Count + elements.Packages.Count);
        }

        [Fact]
        public void TechnologyIsReturnedAndItsLearningCenterRegistered()
        {
            Model model = new Model();
            ACES_MDG.Main mdg = new ACES_MDG.Main();
            mdg.EA_Connect(model.Repository);

            object technology = mdg.EA_OnInitializeTechnologies(model.Repository);

            // The technology is the text of BravavexACESMDG.xml beside the add-in's assembly.
            // Initialising also registers AssemblyDirectory plus a backslash and Learning Center
            // under the name ACES Technologies.
            Assert.Equal(Model.ReadBesideDll(typeof(ACES_MDG.Main), "BravavexACESMDG.xml"), technology);
            Assert.Equal(ACES_MDG.Main.AssemblyDirectory + "\\Learning Center", model.Repository.DocumentationPaths["ACES Technologies"]);
        }

        /// <summary>
        /// For each known template location the add-in returns that file's text unchanged.
        /// Importing it under Root through ImportPackageXMI yields a package with the expected name
        /// directly below Root, found by the GUID the import returns.
        /// </summary>
        [Theory]
        [InlineData("ACESProjectTemplate.xml", "ACES Project")]
        [InlineData("ACESLearningProjectTemplate.xml", "ACES Learning Project")]
        public void ModelTemplateImportsAsItsPackage(string location, string packageName)
        {
            Model model = new Model();
            Project project = model.Repository.GetProjectInterface();

            string template = new ACES_MDG.Main().EA_OnRetrieveModelTemplate(model.Repository, location);

            Assert.Equal(Model.ReadBesideDll(typeof(ACES_MDG.Main), location), template);
            Package imported = model.Repository.GetPackageByGuid(project.ImportPackageXMI(project.GUIDtoXML(model.Root.PackageGUID), template, 1, 1));
            Assert.Equal(packageName, imported.Name);
            Assert.Equal(model.Root.PackageID, imported.ParentID);
        }

        [Fact]
        public void UnknownModelTemplateGivesEmpty()
        {
            // A location that is not one of the two known templates gives an empty string rather
            // than null or an error.
            Assert.Equal("", new ACES_MDG.Main().EA_OnRetrieveModelTemplate(new Model().Repository, "Other.xml"));
        }

        /// <summary>
        /// Walks the menu as the host does. The first EA_GetMenuItems call, with no parent menu,
        /// gives the header string; the second, with that header, must give exactly one option. The
        /// package is selected in the project view before the click. The result is the diagram
        /// named after the package plus " - Overview", or null if none was made.
        /// </summary>
        private static Diagram GenerateFromMenu(Model model, Package selected)
        {
            ACES_Navigation_Diagram_Generator.Main generator = new ACES_Navigation_Diagram_Generator.Main();
            generator.EA_Connect(model.Repository);
            string header = (string)generator.EA_GetMenuItems(model.Repository, "TreeView", "");
            string option = ((string[])generator.EA_GetMenuItems(model.Repository, "TreeView", header)).Single();
            model.Repository.ShowInProjectView(selected);
            generator.EA_MenuClick(model.Repository, "TreeView", header, option);
            return selected.Diagrams.Cast<Diagram>().SingleOrDefault(d => d.Name == selected.Name + " - Overview");
        }

        [Fact]
        public void GenerateDiagramLinksAndDescribesEveryOtherDiagram()
        {
            Model model = new Model();
            Diagram second = model.Concept.Diagrams.AddNew("Second", "Logical");
            second.Notes = "The second view.";
            second.Update();

            Diagram overview = GenerateFromMenu(model, model.Concept);

            Element[] shown = overview.DiagramObjects.Cast<DiagramObject>().Select(o => model.Repository.GetElementByID(o.ElementID)).ToArray();
            // Six objects: the Diagram Description and Concept Notes elements, plus a Text link
            // and a notes element for each of the two other diagrams, model.Diagram and Second (2
            // + 2 × 2 = 6).
            Assert.Equal(6, shown.Length);
            Assert.Equal(overview.Notes, shown.Single(e => e.Name == "Diagram Description").Notes);
            Assert.Equal(model.Concept.Notes, shown.Single(e => e.Name == "Concept Notes").Notes);
            foreach (Diagram diagram in new[] { model.Diagram, second })
            {
                // A link is the Text element whose MiscData(0) holds the target diagram's ID as a
                // string. It must have a single NoteLink connector whose supplier is that
                // diagram's notes element.
                Element link = shown.Single(e => e.Type == "Text" && e.MiscData(0) == diagram.DiagramID.ToString());
                Element note = shown.Single(e => e.Name == diagram.Name + " Notes");
                Assert.Equal(diagram.Notes, note.Notes);
                Connector noteLink = link.Connectors.Cast<Connector>().Single();
                Assert.Equal("NoteLink", noteLink.Type);
                Assert.Equal(note.ElementID, noteLink.SupplierID);
            }
        }

        [Fact]
        public void SecondRunReplacesTheOverviewAndSkipsDecisionsAndElements()
        {
            Model model = new Model();
            Package sub = Model.AddPackage(model.Concept, "Sub");
            Package decisions = Model.AddPackage(model.Concept, "Decisions");
            Package elements = Model.AddPackage(sub, "Elements");

            Diagram first = GenerateFromMenu(model, model.Concept);
            // Counts Concept's elements after the first run; an equal count after the second shows
            // the old overview's elements were removed, not left beside new ones.
            int made = model.Concept.Elements.Count;
            Diagram second = GenerateFromMenu(model, model.Concept);

            // A new GUID yet only one diagram of that name means the first overview was replaced.
            // Sub gets its own overview, while Decisions under Concept and Elements under Sub get
            // none.
            Assert.NotEqual(first.DiagramGUID, second.DiagramGUID);
            Assert.Single(model.Concept.Diagrams.Cast<Diagram>(), d => d.Name == "Concept - Overview");
            Assert.Equal(made, model.Concept.Elements.Count);
            Assert.Single(sub.Diagrams.Cast<Diagram>(), d => d.Name == "Sub - Overview");
            Assert.Equal(0, decisions.Diagrams.Count + elements.Diagrams.Count);
        }
    }
}
