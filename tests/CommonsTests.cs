/*
 * Exercises the ACES_Commons helpers against the in-memory repository: baseline reading and
 * restoring, copying with fresh GUIDs, connector XML parsing, package containment and deletion,
 * tagged values, colours and diagram object positions. Each test builds its own Model, so changes
 * never carry over between tests. Baseline tests first save a baseline of the Concept package
 * through the project interface. They then edit or delete live items and check what BaselineHelper
 * reads or brings back from that saved state. Exception checks rely on xUnit's Assert.Throws
 * matching the exact exception type, so a subclass would fail them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACES_Commons;
using EA;
using Xunit;

namespace Tests
{
    public class CommonsTests
    {
        /// <summary>
        /// Saves a baseline of the Concept package with version "1" and empty notes; the string
        /// CreateBaseline returns is the GUID BaselineHelper is built with.
        /// </summary>
        private static string Baseline(Model model)
        {
            return model.Repository.GetProjectInterface().CreateBaseline(model.Concept.PackageGUID, "1", "");
        }

        /// <summary>
        /// Copies the package's elements into an array so assertions can count, index and filter
        /// them.
        /// </summary>
        private static Element[] ElementsIn(Package package)
        {
            return package.Elements.Cast<Element>().ToArray();
        }

        [Fact]
        public void BaselineAnswersFeaturesDiagramsAndNodes()
        {
            Model model = new Model();
            string attributeGUID = ((EA.Attribute)model.A.Attributes.GetAt(0)).AttributeGUID;
            string operationGUID = ((Method)model.A.Methods.GetAt(0)).MethodGUID;
            BaselineHelper baseline = new BaselineHelper(model.Repository, Baseline(model));

            // Attribute and operation GUIDs of A count as features; the element's own GUID does
            // not.
            Assert.True(baseline.isUmlOperationOrAttributeGuid(attributeGUID));
            Assert.True(baseline.isUmlOperationOrAttributeGuid(operationGUID));
            Assert.False(baseline.isUmlOperationOrAttributeGuid(model.A.ElementGUID));
            Assert.False(baseline.isUmlOperationOrAttributeGuid("{00000000-0000-0000-0000-000000000000}"));
            // Asking for the parent of an element GUID, which is not a feature, gives null rather
            // than throwing.
            Assert.Equal(model.A.ElementGUID, baseline.getParentElementGuidOfOperationOrAttribute(operationGUID));
            Assert.Null(baseline.getParentElementGuidOfOperationOrAttribute(model.B.ElementGUID));
            // Diagram contents come back as GUID lists in diagram order, A before B, alongside the
            // diagram's one connector.
            Assert.Equal(new[] { model.A.ElementGUID, model.B.ElementGUID }, baseline.getElementGUIDsInDiagram(model.Diagram.DiagramGUID));
            Assert.Equal(new[] { model.Link.ConnectorGUID }, baseline.getConnectorGUIDsInDiagram(model.Diagram.DiagramGUID));
            Assert.Contains("name=\"B\"", baseline.getNodeXmlByGUIDFromBaseline(model.B.ElementGUID));
            // Node XML is the UML fragment for the item: an element's carries its name, and an
            // attribute's starts with its UML:Attribute tag.
            Assert.StartsWith("<UML:Attribute", baseline.getNodeXmlByGUIDFromBaseline(attributeGUID));
        }

        [Fact]
        public void BaselineThatDoesNotExistThrows()
        {
            Model model = new Model();
            // A real baseline is saved first, so the failure below comes from the unknown baseline
            // GUID, not from there being no baselines at all.
            Baseline(model);
            BaselineHelper baseline = new BaselineHelper(model.Repository, "{11111111-2222-3333-4444-555555555555}");

            // Assert.Throws needs the exact type, so the helper must throw a plain Exception with
            // this message.
            Exception error = Assert.Throws<Exception>(() => baseline.getNodeXmlByGUIDFromBaseline(model.A.ElementGUID));
            Assert.Equal("Invalid baseline GUID, baseline does not exist!", error.Message);
            // With a valid baseline, a node GUID it does not hold also throws a plain Exception.
            Assert.Throws<Exception>(() => new BaselineHelper(model.Repository, Baseline(model)).getNodeXmlByGUIDFromBaseline("{99999999-2222-3333-4444-555555555555}"));
        }

        [Fact]
        public void ElementsAreRestoredOverTheirLaterEdits()
        {
            Model model = new Model();
            BaselineHelper baseline = new BaselineHelper(model.Repository, Baseline(model));
            model.A.Name = "A edited";
            model.A.Notes = "later";
            model.A.Update();
            // The baseline was taken before these changes, so it still holds A with its first name
            // and empty notes, and B before its deletion.
            new ElementHelper(model.Repository, model.B).delete();

            baseline.copyElementsFromBaselineIntoPackage(model.Concept, new List<string> { model.A.ElementGUID, model.B.ElementGUID });

            // Restoring puts both elements back in Concept with their baseline names and notes,
            // keeping their original GUIDs, so B can be found by its old GUID again.
            Assert.Equal(new[] { "A", "B" }, ElementsIn(model.Concept).Select(e => e.Name).OrderBy(n => n));
            Assert.Equal("", model.Repository.GetElementByGuid(model.A.ElementGUID).Notes);
            Assert.NotNull(model.Repository.GetElementByGuid(model.B.ElementGUID));
        }

        [Fact]
        public void ConnectorIsRestoredWithItsOwnGUID()
        {
            Model model = new Model();
            BaselineHelper baseline = new BaselineHelper(model.Repository, Baseline(model));
            // Deleting index 0 of A's connectors removes Link from the live model.
            model.A.Connectors.Delete(0);

            baseline.copyConnectorsFromBaselineIntoPackage(model.Concept, new List<string> { model.Link.ConnectorGUID });

            // The connector comes back under its old GUID with the same ends. Root still has only
            // Concept and Target, so no working package was left behind.
            Connector restored = model.Repository.GetConnectorByGuid(model.Link.ConnectorGUID);
            Assert.Equal(model.A.ElementID, restored.ClientID);
            Assert.Equal(model.B.ElementID, restored.SupplierID);
            Assert.Equal(new[] { "Concept", "Target" }, model.Root.Packages.Cast<Package>().Select(p => p.Name));
        }

        /// <summary>
        /// each connector copied with stripped GUIDs is new and joins new copies of its ends in
        /// the target; the temporary package is gone
        /// </summary>
        private static void AssertFreshCopies(Model model, IEnumerable<string> connectorGUIDs, int elementCopies)
        {
            Element[] copies = ElementsIn(model.Target);
            Assert.Equal(elementCopies, copies.Length);
            // No copy may reuse a GUID of the originals A and B.
            Assert.DoesNotContain(copies, e => e.ElementGUID == model.A.ElementGUID || e.ElementGUID == model.B.ElementGUID);
            foreach (string guid in connectorGUIDs)
            {
                Assert.NotEqual(model.Link.ConnectorGUID, guid);
                Connector copy = model.Repository.GetConnectorByGuid(guid);
                // Maps the client and supplier IDs to the copies in Target. Single fails if an end
                // is not one of them, so each connector must join the new A to the new B, client
                // first.
                Assert.Equal(new[] { "A", "B" }, new[] { copy.ClientID, copy.SupplierID }.Select(id => copies.Single(e => e.ElementID == id).Name));
            }
            // Any temporary package used during the copy must be gone from Root.
            Assert.Equal(new[] { "Concept", "Target" }, model.Root.Packages.Cast<Package>().Select(p => p.Name));
        }

        [Fact]
        public void ConnectorsFromBaselineAreCopiedWithFreshGUIDs()
        {
            Model model = new Model();
            BaselineHelper baseline = new BaselineHelper(model.Repository, Baseline(model));
            List<string> single = new List<string> { baseline.copyConnectorFromBaselineIntoPackageWithStrippedGUIDs(model.Target, model.Link.ConnectorGUID) };
            AssertFreshCopies(model, single, 2);

            // Each variant runs on a fresh Model because copies accumulate in Target, and
            // AssertFreshCopies expects exactly two.
            Model many = new Model();
            baseline = new BaselineHelper(many.Repository, Baseline(many));
            List<string> copied = baseline.copyConnectorsFromBaselineIntoPackageWithStrippedGUIDs(many.Target, new List<string> { many.Link.ConnectorGUID });
            AssertFreshCopies(many, copied, 2);

            Model other = new Model();
            List<string> elementGUIDs = new List<string>();
            baseline = new BaselineHelper(other.Repository, Baseline(other));
            // This variant also fills the passed list with the GUIDs of the original end elements,
            // client first.
            copied = baseline.copyConnectorsAndElementsFromBaselineIntoPackageWithStrippedGUIDs(other.Target, new List<string> { other.Link.ConnectorGUID }, elementGUIDs);
            AssertFreshCopies(other, copied, 2);
            Assert.Equal(new[] { other.A.ElementGUID, other.B.ElementGUID }, elementGUIDs);
        }

        [Fact]
        public void ElementsAreCopiedIntoANewPackageWithFreshGUIDs()
        {
            Model model = new Model();

            // The empty string among the GUIDs is skipped: only A and B are copied, in list order,
            // into a new package named Copy directly under Target.
            Package copy = new CopyHelper(model.Repository).copyElementsIntoNewPackageWithStrippedGUIDs(model.Target, "Copy", new List<string> { model.A.ElementGUID, "", model.B.ElementGUID });

            Assert.Equal(model.Target.PackageID, copy.ParentID);
            Assert.Equal("Copy", copy.Name);
            Element[] copies = ElementsIn(copy);
            Assert.Equal(new[] { "A", "B" }, copies.Select(e => e.Name));
            Assert.DoesNotContain(copies, e => e.ElementGUID == model.A.ElementGUID || e.ElementGUID == model.B.ElementGUID);
            // copies[0] is the copy of A, and its first attribute, named id, is copied with it.
            Assert.Equal("id", ((EA.Attribute)copies[0].Attributes.GetAt(0)).Name);
        }

        [Fact]
        public void ElementsAreCopiedIntoAnExistingPackageAndTheTemporaryPackageIsGone()
        {
            Model model = new Model();
            Element present = Model.AddElement(model.Target, "Present", "");

            new CopyHelper(model.Repository).copyElementsIntoPackageWithStrippedGUIDs(model.Target, new List<string> { model.A.ElementGUID });

            // The existing element stays beside the copy of A. The copy has a new GUID, while the
            // original A remains in Concept.
            Element[] inTarget = ElementsIn(model.Target);
            Assert.Equal(new[] { "A", "Present" }, inTarget.Select(e => e.Name).OrderBy(n => n));
            Assert.NotEqual(model.A.ElementGUID, inTarget.Single(e => e.Name == "A").ElementGUID);
            Assert.Equal(model.Concept.PackageID, model.A.PackageID);
            Assert.Equal(new[] { "Concept", "Target" }, model.Root.Packages.Cast<Package>().Select(p => p.Name));
        }

        [Fact]
        public void ConnectorsAreCopiedWithTheirEndsAndFreshGUIDs()
        {
            Model model = new Model();
            string copied = new CopyHelper(model.Repository).copyConnectorIntoPackageWithStrippedGUIDs(model.Target, model.Link.ConnectorGUID);
            // CopyHelper does on the live model what the baseline variants do: each copied
            // connector brings two new end elements into Target.
            AssertFreshCopies(model, new[] { copied }, 2);

            Model many = new Model();
            List<string> copies = new CopyHelper(many.Repository).copyConnectorsIntoPackageWithStrippedGUIDs(many.Target, new List<string> { many.Link.ConnectorGUID });
            AssertFreshCopies(many, copies, 2);
            // One GUID comes back for each connector in the input list.
            Assert.Single(copies);
        }

        [Fact]
        public void ConnectorXmlNamesTheElementsItJoins()
        {
            Model model = new Model();
            XMLHelper xml = new XMLHelper(model.Repository);
            Element note = Model.AddElement(model.Concept, "Note", "");
            // Element XML is a UML:Class fragment whose first attribute is the element's name.
            Assert.StartsWith("<UML:Class name=\"A\"", xml.getElementXmlString(model.A));

            // Covers Link and three more connector types, including a NoteLink from a note. For
            // each, the ends parsed from its XML must be the client's GUID, then the supplier's.
            foreach (Connector connector in new[] { model.Link, Model.Connect(model.A, model.B, "Association"), Model.Connect(model.B, model.A, "Generalization"), Model.Connect(note, model.A, "NoteLink") })
            {
                List<string> ends = xml.getElementGUIDsFromConnectorXml(xml.getConnectorXmlString(connector));
                Assert.Equal(new[] { model.Repository.GetElementByID(connector.ClientID).ElementGUID, model.Repository.GetElementByID(connector.SupplierID).ElementGUID }, ends);
            }
        }

        /// <summary>
        /// Ends are read per form: each UML:Message gives sender then receiver, a Transition gives
        /// source then target, and UML:Flow gives none. An EAID_ id becomes a braced GUID with
        /// underscores turned into hyphens, so EAID_A_B gives {A-B}. A Collaboration of two
        /// messages gives all four ends in order, with repeats kept.
        /// </summary>
        [Theory]
        [InlineData("<UML:Collaboration xmlns:UML=\"omg.org/UML1.3\"><UML:Message sender=\"EAID_1\" receiver=\"EAID_2\"/><UML:Message sender=\"EAID_2\" receiver=\"EAID_3\"/></UML:Collaboration>", "{1},{2},{2},{3}")]
        [InlineData("<UML:Message xmlns:UML=\"omg.org/UML1.3\" sender=\"EAID_1\" receiver=\"EAID_2\"/>", "{1},{2}")]
        [InlineData("<UML:Transition xmlns:UML=\"omg.org/UML1.3\" source=\"EAID_A_B\" target=\"EAID_C\"/>", "{A-B},{C}")]
        [InlineData("<UML:Flow xmlns:UML=\"omg.org/UML1.3\" source=\"EAID_1\" target=\"EAID_2\"/>", "")]
        public void ConnectorFormsGiveTheirEnds(string connectorXml, string ends)
        {
            // A bare Repository is enough because only the XML string is parsed.
            List<string> found = new XMLHelper(new Repository()).getElementGUIDsFromConnectorXml(connectorXml);

            Assert.Equal(ends, string.Join(",", found));
        }

        [Fact]
        public void PackageContainsWhatLiesBelowItAtAnyDepth()
        {
            Model model = new Model();
            Package deep = Model.AddPackage(Model.AddPackage(model.Concept, "Level 1"), "Level 2");
            Element inside = Model.AddElement(deep, "Inside", "");
            Element outside = Model.AddElement(model.Target, "Outside", "");
            Diagram deepDiagram = deep.Diagrams.AddNew("Deep", "Logical");
            deepDiagram.Update();
            PackageHelper concept = new PackageHelper(model.Repository, model.Concept);

            // A package contains itself and packages two levels down, but not its own parent.
            Assert.True(concept.containsPackage(model.Concept));
            Assert.True(concept.containsPackage(deep));
            Assert.False(concept.containsPackage(model.Root));
            Assert.True(concept.containsElement(inside));
            Assert.False(concept.containsElement(outside));
            // A connector between inside and A is contained, while one from inside to an element
            // in Target is not.
            Assert.True(concept.containsConnector(Model.Connect(inside, model.A, "Dependency")));
            Assert.False(concept.containsConnector(Model.Connect(inside, outside, "Dependency")));
            Assert.True(concept.containsDiagram(deepDiagram));
            // Containment also reaches down from Root, through Concept and both nested levels.
            Assert.True(new PackageHelper(model.Repository, model.Root).containsElement(inside));
        }

        [Fact]
        public void PackageDeleteRemovesAModelRootOrASubPackage()
        {
            Model model = new Model();
            Package otherRoot = model.Repository.Models.AddNew("Other", "");
            otherRoot.Update();

            // Deleting Concept, a sub-package, removes it from Root's packages and takes its
            // elements with it.
            Assert.True(new PackageHelper(model.Repository, model.Concept).delete());
            Assert.Equal(new[] { "Target" }, model.Root.Packages.Cast<Package>().Select(p => p.Name));
            Assert.Null(model.Repository.GetElementByID(model.A.ElementID));

            // Deleting Root, a model root, removes it from the repository's Models, leaving the
            // Other root, and its remaining sub-package Target goes too.
            Assert.True(new PackageHelper(model.Repository, model.Root).delete());
            Assert.Equal(new[] { "Other" }, model.Repository.Models.Cast<Package>().Select(p => p.Name));
            Assert.Null(model.Repository.GetPackageByID(model.Target.PackageID));
        }

        [Fact]
        public void ElementColourDeleteAndTaggedValues()
        {
            Model model = new Model();
            foreach (string[] tag in new[] { new[] { "Status", "draft" }, new[] { "Status", "final" }, new[] { "Owner", "me" } })
            {
                TaggedValue value = model.A.TaggedValues.AddNew(tag[0], tag[1]);
                value.Update();
            }
            // The colour set through SetAppearance and saved with Update is what
            // getBackgroundColor must read back.
            model.A.SetAppearance(1, 0, 0xFF8000);
            model.A.Update();
            ElementHelper helper = new ElementHelper(model.Repository, model.A);

            Assert.Equal(0xFF8000, helper.getBackgroundColor());
            // With two Status tags only the first, draft, is deleted; final and Owner's me remain,
            // in order.
            Assert.True(helper.deleteTaggedValueByName("Status"));
            Assert.Equal(new[] { "final", "me" }, model.A.TaggedValues.Cast<TaggedValue>().Select(t => t.Value));
            Assert.False(helper.deleteTaggedValueByName("Missing"));
            // A null or empty name must throw exactly ArgumentException, not
            // ArgumentNullException, since Assert.Throws checks the type.
            Assert.Throws<ArgumentException>(() => helper.deleteTaggedValueByName(null));
            Assert.Throws<ArgumentException>(() => helper.deleteTaggedValueByName(""));

            Assert.True(helper.delete());
            Assert.Null(model.Repository.GetElementByID(model.A.ElementID));
            Assert.Null(model.Repository.GetConnectorByGuid(model.Link.ConnectorGUID));
            // Deleting A also removes Link and A's diagram object, leaving only one object on
            // Diagram.
            Assert.Equal(1, model.Diagram.DiagramObjects.Count);
        }

        [Fact]
        public void ConnectorTaggedValueIsDeletedByName()
        {
            Model model = new Model();
            foreach (string name in new[] { "Weight", "Weight" })
            {
                TaggedValue value = model.Link.TaggedValues.AddNew(name, "1");
                value.Update();
            }
            ConnectorHelper helper = new ConnectorHelper(model.Repository, model.Link);

            Assert.True(helper.deleteTaggedValueByName("Weight"));
            // Two tags share the name Weight, and one call removes just one of them.
            Assert.Equal(1, model.Link.TaggedValues.Count);
            Assert.False(helper.deleteTaggedValueByName("Missing"));
            Assert.Throws<ArgumentException>(() => helper.deleteTaggedValueByName(""));
        }

        [Fact]
        public void DiagramObjectsAreFoundAndMoved()
        {
            Model model = new Model();
            DiagramHelper diagram = new DiagramHelper(model.Repository, model.Diagram);
            DiagramObject a = diagram.getDiagramObjectForElement(model.A);
            DiagramObject b = diagram.getDiagramObjectByID(model.B.ElementID);

            // A is found through its element, B through its element ID; their left edges start at
            // 10 and 200.
            Assert.Equal(new[] { 10, 200 }, new[] { a.left, b.left });
            // An element not placed on the diagram, and an ID no object has, both give null.
            Assert.Null(diagram.getDiagramObjectForElement(Model.AddElement(model.Concept, "Hidden", "")));
            Assert.Null(diagram.getDiagramObjectByID(-1));

            new DiagramObjectHelper(model.Repository, a).moveByDistance(5, 20);
            // moveByDistance(5, 20) shifts right by 5 and down by 20. Left and right go from 10
            // and 110 to 15 and 115; top and bottom, negative downward, go from -10 and -60 to -30
            // and -80.
            Assert.Equal(new[] { 15, 115, -30, -80 }, new[] { a.left, a.right, a.top, a.bottom });
            new DiagramObjectHelper(model.Repository, a).moveToPosition(50, 100);
            // moveToPosition(50, 100) sets left to 50 and top to -100, keeping the width of 100
            // and the height of 50.
            Assert.Equal(new[] { 50, 150, -100, -150 }, new[] { a.left, a.right, a.top, a.bottom });
            new ACES_Navigation_Diagram_Generator.Main().moveDiagramObjectByDistance(model.Repository, b, -100, -10);
            // The generator's own move works the same way: -100 and -10 take B from left 200, top
            // -10 to left 100, top 0, with its size unchanged.
            Assert.Equal(new[] { 100, 200, 0, -50 }, new[] { b.left, b.right, b.top, b.bottom });
        }

        [Fact]
        public void ArgumentChecksThrow()
        {
            Model model = new Model();
            CopyHelper copy = new CopyHelper(model.Repository);
            BaselineHelper baseline = new BaselineHelper(model.Repository, Baseline(model));

            // Each empty string or null argument must throw. Because Assert.Throws matches the
            // exact type, null arguments must give ArgumentNullException and empty strings plain
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => copy.copyElementsIntoNewPackageWithStrippedGUIDs(model.Target, "", new List<string>()));
            Assert.Throws<ArgumentNullException>(() => copy.copyConnectorsIntoPackageWithStrippedGUIDs(null, new List<string>()));
            Assert.Throws<ArgumentException>(() => copy.copyConnectorIntoPackageWithStrippedGUIDs(model.Target, ""));
            Assert.Throws<ArgumentException>(() => baseline.isUmlOperationOrAttributeGuid(""));
            Assert.Throws<ArgumentNullException>(() => baseline.copyElementsFromBaselineIntoPackage(model.Target, null));
            Assert.Throws<ArgumentException>(() => new XMLHelper(model.Repository).getElementGUIDsFromConnectorXml(""));
            Assert.Throws<ArgumentNullException>(() => new DiagramHelper(model.Repository, model.Diagram).getDiagramObjectForElement(null));
        }
    }
}
