/*
 * Builds an overview diagram for each package in the selected subtree of an EA model. Each
 * overview shows a fixed description text, the package's notes, and one link box per other diagram
 * in that package, joined by a note link to a note holding that diagram's notes. A menu click
 * passes the selected package to generateOverviewDiagram, which handles child packages first. For
 * each package not named Decisions or Elements, it deletes any older overview, adds the two header
 * notes and places the link rows below them. All placement uses the Config constants and the
 * line-count height estimate in calculateNoteBottom.
 */
using ACES_Commons;
using EA;
using System;

namespace ACES_Navigation_Diagram_Generator
{
    /// <summary>
    /// Layout constants shared by all placement code, plus the fixed text used both as the overview
    /// diagram's notes and as its first header note.
    /// </summary>
    internal class Config
    {
        public const string Description = "In an overview diagram all diagrams of the according concept are linked and described. " +
            "It serves as a starting point for understanding the concept by navigating through its different aspects.";
        public const string DiagramSuffix = " - Overview";
        /// <summary>
        /// Horizontal gap between the right edge of a link box and the left edge of its note.
        /// </summary>
        public const int DistanceNoteToLink = 80;
        public const int LeftMargin = 20;
        /// <summary>
        /// Y values fall going down the diagram, since every bottom here is a top minus a height,
        /// so -20 lies just below the top edge.
        /// </summary>
        public const int TopMargin = -20;
        /// <summary>
        /// Width of each note column; the package notes column therefore starts at 20 + 200 + 20 =
        /// 240.
        /// </summary>
        public const int NoteWidth = 200;
        public const int LinkWidth = 150;
    }

    public class Main : ACESBase
    {
        private const string addinName = "ACES Navigation Diagram Generator";
        private const string menuOption = "&Generate Diagram";
        public static string AddinName()
        {
            return addinName;
        }

        /// <summary>
        /// Sets the menu header and the single option whose text EA_MenuClick compares ItemName
        /// against; each ampersand marks a menu access key.
        /// </summary>
        public Main()
        {
            this.menuHeader = "-&ACES Navigation Diagram Generator";
            this.menuOptions = new string[] { menuOption };
        }

        public override void EA_MenuClick(EA.Repository Repository, string Location, string MenuName, string ItemName)
        {
            switch (ItemName)
            {
                case menuOption:
                    // The whole subtree under the selected package is processed, but only the
                    // selected package's own diagram is returned and opened. Nothing is opened
                    // when that package is not a concept package.
                    Package package = Repository.GetTreeSelectedPackage();
                    EA.Diagram overviewDiagram = generateOverviewDiagram(package, Repository);
                    if (overviewDiagram != null)
                    {
                        Repository.ShowInProjectView(overviewDiagram);
                    }
                    break;
            }
        }

        public EA.Diagram generateOverviewDiagram(EA.Package package, EA.Repository Repository)
        {
            // Children are handled before the parent, so every nested package gets its own
            // overview; the diagrams returned for them are discarded.
            foreach (EA.Package childPackage in package.Packages)
            {
                generateOverviewDiagram(childPackage, Repository);
            }

            if (isConceptPackage(package))
            {
                EA.Diagram overviewDiagram = AddNewOverviewDiagram(package, Repository);

                AddOverviewDiagramDescription(package, overviewDiagram);

                AddPackageNotes(package, overviewDiagram);

                // The lower of the two header bottoms, minus 50, leaves a gap before the first
                // link row. Example: if the longer header text has 66 characters, its bottom is
                // -20 - (2+1)*12 = -56, so links start at -106.
                int top = calculateHeaderBottom(Config.Description, package.Notes) -50;
                AddDiagramHyperlinks(package, Repository, overviewDiagram, top);

                // Refreshes the project browser for this package so the new diagram and elements
                // appear there.
                Repository.RefreshModelView(package.PackageID);
                return overviewDiagram;
            }
            else
            {
                return null;
            }
        }

        private bool isConceptPackage(EA.Package package)
        {
            // Every package counts as a concept except those named exactly Decisions or Elements;
            // the comparison is case-sensitive.
            return package.Name != "Decisions" && package.Name != "Elements";
        }

        private EA.Diagram AddNewOverviewDiagram(EA.Package package, EA.Repository Repository)
        {
            // Matching is by name alone. Any diagram named "<package> - Overview" is removed, even
            // one not made by this add-in, with the notes and texts of the package that it shows.
            deleteExistingOverviewDiagram(package, Repository); // so that a package has at maximum one overview diagram

            // The name matches the one deleteExistingOverviewDiagram searches for, so running the
            // command again replaces the overview instead of adding a second one.
            EA.Diagram overviewDiagram = package.Diagrams.AddNew(package.Name + Config.DiagramSuffix, "Logical");
            overviewDiagram.Notes = Config.Description;
            overviewDiagram.Update();
            package.Diagrams.Refresh();
            return overviewDiagram;
        }

        private void deleteExistingOverviewDiagram(EA.Package package, EA.Repository Repository)
        {
            EA.Collection diagramList = package.Diagrams;
            // Count is read on every pass, so the loop follows the collection as it shrinks after
            // a Delete.
            for (short i = 0; i < diagramList.Count; i++)
            {
                EA.Diagram diagram = diagramList.GetAt(i);
                if (diagram.Name == package.Name + Config.DiagramSuffix)
                {
                    foreach (EA.DiagramObject diagramObject in diagram.DiagramObjects)
                    {
                        EA.Element element = Repository.GetElementByID(diagramObject.ElementID);
                        // Only Note and Text elements owned by this package are removed; any other
                        // element shown on the old diagram stays in the model.
                        if (element.PackageID == package.PackageID && (element.Type == "Note" || element.Type == "Text"))
                        {
                            new ElementHelper(Repository, element).delete();
                        }
                    }
                    package.Diagrams.Delete(i);
                    package.Diagrams.Refresh();
                    package.Update();
                    i--; // the next diagram has moved into this place
                }
            }
        }

        private void AddOverviewDiagramDescription(EA.Package package, EA.Diagram overviewDiagram)
        {
            // Header and link elements are created in the package itself, which is what lets a
            // later cleanup find them by PackageID.
            EA.Element overviewDiagramDescriptionNote = package.Elements.AddNew("Diagram Description", "Note");
            overviewDiagramDescriptionNote.Notes = Config.Description;
            overviewDiagramDescriptionNote.Update();
            package.Elements.Refresh();
            package.Update();

            // Placed at l=20, r=220, t=-20, with a bottom taken from the estimated line count of
            // the description.
            EA.DiagramObject overviewDiagramDescription = overviewDiagram.DiagramObjects.AddNew("l=" + Config.LeftMargin + ";r=" + (Config.LeftMargin + Config.NoteWidth) 
                + ";t=" + Config.TopMargin + ";b=" + calculateNoteBottom(Config.TopMargin, Config.Description) + ";", "Text");
            overviewDiagramDescription.ElementID = overviewDiagramDescriptionNote.ElementID;
            overviewDiagramDescription.Update();
            overviewDiagram.DiagramObjects.Refresh();
        }

        private void AddPackageNotes(EA.Package package, EA.Diagram overviewDiagram)
        {
            EA.Element packageDescriptionNote = package.Elements.AddNew(package.Name + " Notes", "Note");
            packageDescriptionNote.Notes = package.Notes;
            packageDescriptionNote.Update();
            package.Elements.Refresh();
            package.Update();

            // Starts one margin to the right of the description note: 20 + 200 + 20 = 240, ending
            // at 440.
            int packageDescriptionNoteLeft = Config.LeftMargin + Config.NoteWidth + Config.LeftMargin;
            EA.DiagramObject packageDescription = overviewDiagram.DiagramObjects.AddNew("l=" + packageDescriptionNoteLeft + ";r=" + (packageDescriptionNoteLeft + Config.NoteWidth)
                + ";t=" + Config.TopMargin + ";b=" + calculateNoteBottom(Config.TopMargin, packageDescriptionNote.Notes) + ";", "Text");
            packageDescription.ElementID = packageDescriptionNote.ElementID;
            packageDescription.Update();
            overviewDiagram.DiagramObjects.Refresh();
        }

        private void AddDiagramHyperlinks(EA.Package package, EA.Repository Repository, EA.Diagram overviewDiagram, int yStart)
        {
            int yPosition = yStart;
            foreach (EA.Diagram diagram in package.Diagrams)
            {
                // The overview already sits in package.Diagrams at this point, so it is skipped by
                // GUID to keep it from linking to itself.
                if(!diagram.DiagramGUID.Equals(overviewDiagram.DiagramGUID))
                {
                    // With the Config values, the link box spans x 20 to 170 and its note spans x
                    // 250 to 450.
                    int hyperLinkRight = Config.LeftMargin + Config.LinkWidth;
                    // Each link box is 20 units tall below yPosition.
                    int hyperLinkBottom = yPosition - 20;

                    int noteLeft = hyperLinkRight + Config.DistanceNoteToLink;
                    int noteRight = noteLeft + Config.NoteWidth;

                    EA.Element diagramHyperlinkNote = package.Elements.AddNew(diagram.Name, "Text");
                    diagramHyperlinkNote.Notes = diagram.Name;
                    diagramHyperlinkNote.Update();
                    package.Elements.Refresh();
                    package.Update();

                    EA.DiagramObject diagramHyperlinkDiagramObject = overviewDiagram.DiagramObjects.AddNew("l=" + Config.LeftMargin + ";r=" + hyperLinkRight
                        + ";t=" + yPosition + ";b=" + hyperLinkBottom + ";", "Text");
                    diagramHyperlinkDiagramObject.ElementID = diagramHyperlinkNote.ElementID;
                    diagramHyperlinkDiagramObject.Update();
                    overviewDiagram.DiagramObjects.Refresh();
                    overviewDiagram.Update();

                    // Writes the target diagram's ID into the PDATA1 column of the new text
                    // element's t_object row by direct SQL; none of the automation properties set
                    // above touch that column.
                    Repository.Execute("Update t_object SET PDATA1 = " + diagram.DiagramID + " WHERE Object_ID = " + diagramHyperlinkNote.ElementID);

                    EA.Element diagramDescription = package.Elements.AddNew(diagram.Name + " Notes", "Note");
                    diagramDescription.Notes = diagram.Notes;
                    diagramDescription.Update();
                    package.Elements.Refresh();
                    package.Update();

                    EA.DiagramObject diagramDescriptionDiagramObject = overviewDiagram.DiagramObjects.AddNew("l=" + noteLeft
                        + ";r=" + noteRight + ";t=" + yPosition + ";b=" + calculateNoteBottom(yPosition, diagramDescription.Notes) + ";", "Note");
                    diagramDescriptionDiagramObject.ElementID = diagramDescription.ElementID;
                    diagramDescriptionDiagramObject.Update();
                    overviewDiagram.DiagramObjects.Refresh();
                    overviewDiagram.Update();

                    // The connector runs from the link text as client to the description note as
                    // supplier.
                    EA.Connector diagramDescriptionLink = diagramHyperlinkNote.Connectors.AddNew("", "NoteLink");
                    diagramDescriptionLink.SupplierID = diagramDescription.ElementID;
                    diagramDescriptionLink.Update();
                    diagramHyperlinkNote.Connectors.Refresh();
                    overviewDiagram.DiagramObjects.Refresh();
                    overviewDiagram.Update();

                    // Reloads the linked diagram, not the overview.
                    Repository.ReloadDiagram(diagram.DiagramID);

                    // Example: a 40-character note starting at -106 ends at -106 - 36 = -142, so
                    // the next row begins at -152.
                    yPosition = calculateNoteBottom(yPosition, diagramDescription.Notes) - 10; // do smaller padding --> less space
                }
            }
        }

        /// <summary>
        /// Estimates height as 12 units per 33-character line plus one extra line, without regard
        /// to word wrap or explicit line breaks. Example: 70 characters gives ceil(70/33) = 3
        /// lines, so a note at top -20 ends at -20 - 4*12 = -68; empty text still takes 12 units.
        /// </summary>
        private int calculateNoteBottom(int top, string noteText)
        {
            int lengthPerLine = 33; // the text length before the note notation in EA is inserting a new line. Due to no other option to 
                                    // calculate the height/bottom value, the text length needs to be hardcoded in with a max length of 33.
            int lines = Convert.ToInt32(Math.Ceiling(noteText.Length / (double)lengthPerLine));
            int linesPadding = 12;
            return top - (lines + 1) * linesPadding;
        }

        /// <summary>
        /// Shifts an object right by distanceX and down by distanceY; top and bottom are reduced
        /// because y decreases going down. Pending changes to the object are saved first, then the
        /// moved position is saved and the diagram's object list is reloaded.
        /// </summary>
        public void moveDiagramObjectByDistance(EA.Repository Repository, EA.DiagramObject diaObj, int distanceX, int distanceY)
        {
            EA.Diagram diagram = Repository.GetDiagramByID(diaObj.DiagramID);

            diaObj.Update();
            diagram.DiagramObjects.Refresh();
            diagram.Update();

            diaObj.left = diaObj.left + distanceX; // set new DiagramObject position
            diaObj.right = diaObj.right + distanceX;
            diaObj.top = diaObj.top - distanceY;
            diaObj.bottom = diaObj.bottom - distanceY;

            diaObj.Update();
            diagram.DiagramObjects.Refresh();
            diagram.Update();
        }

        /// <summary>
        /// Returns the smaller, that is the lower, of the two header bottoms, so the links begin
        /// under whichever header note is taller.
        /// </summary>
        private int calculateHeaderBottom(string overviewDiagramDescription, string packageDescription)
        {
            int bottomOverviewDiagram = calculateNoteBottom(Config.TopMargin, overviewDiagramDescription);
            int bottomPackage = calculateNoteBottom(Config.TopMargin, packageDescription);
            return (bottomOverviewDiagram < bottomPackage) ? bottomOverviewDiagram : bottomPackage;
        }
    }
}
