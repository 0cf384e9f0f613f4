using System;
using EA;

namespace ACES_Commons
{
    /// <summary>
    /// looks up the objects that place model elements on one diagram
    /// </summary>
    public class DiagramHelper
    {
        private Repository repository;
        private Diagram diagram;

        public DiagramHelper(Repository repository, Diagram diagram)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }
            if(diagram == null)
            {
                throw new ArgumentNullException("diagram");
            }
            this.repository = repository;
            this.diagram = diagram;
        }

        /// <summary>
        /// returns the Diagram Object associated with the given element, or null
        /// if the given element does not have a entry in this diagram
        /// </summary>
        /// <param name="element">element</param>
        /// <returns>diagram object or null</returns>
        public DiagramObject getDiagramObjectForElement(Element element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            // a linear scan; the first object that refers to the element is returned, so further
            // placements are ignored
            foreach (DiagramObject diagObj in this.diagram.DiagramObjects)
            {
                if (diagObj.ElementID == element.ElementID)
                {
                    return diagObj;
                }
            }
            return null;
        }

        /// <summary>
        /// returns the Diagram Object associated with the given element, or null
        /// if the given element does not have a entry in this diagram
        /// </summary>
        /// <param name="elementID">element id</param>
        /// <returns>diagram object or null</returns>
        public DiagramObject getDiagramObjectByID(Int32 elementID)
        {
            foreach (DiagramObject diagObj in this.diagram.DiagramObjects)
            {
                if (diagObj.ElementID == elementID)
                {
                    return diagObj;
                }
            }
            return null;
        }
    }
}
