/*
 * Shifts an EA diagram object's stored bounds and writes them back. The helper keeps the object,
 * its repository and the diagram the object lies on from construction onward.
 */
using EA;
using System;
namespace ACES_Commons
{
    public class DiagramObjectHelper
    {
        private Repository repository;
        private DiagramObject diagramObject;
        private Diagram diagram;

        public DiagramObjectHelper(Repository repository, DiagramObject diagramObject)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }
            if (diagramObject == null)
            {
                throw new ArgumentNullException("diagramObject");
            }
            this.repository = repository;
            this.diagramObject = diagramObject;
            // The owning diagram is looked up once here by the object's DiagramID.
            this.diagram = repository.GetDiagramByID(diagramObject.DiagramID);
        }

        /// <summary>
        /// Top is the larger y value and bottom the smaller, so the point x=5, y=-10 lies inside
        /// left=0, right=10, top=0, bottom=-20.
        /// </summary>
        private bool isPointInBoundaries(int x, int y)
        {
            return x >= diagramObject.left && x <= diagramObject.right && y <= diagramObject.top && y >= diagramObject.bottom;
        }

        /// <summary>
        /// Adds distanceX to left and right and subtracts distanceY from top and bottom, so width
        /// and height stay unchanged. The final Update writes the new bounds.
        /// </summary>
        public void moveByDistance(int distanceX, int distanceY)
        {
            diagramObject.Update();
            diagramObject.left = diagramObject.left + distanceX;
            diagramObject.right = diagramObject.right + distanceX;
            diagramObject.top = diagramObject.top - distanceY;
            diagramObject.bottom = diagramObject.bottom - distanceY;
            diagramObject.Update();
        }

        /// <summary>
        /// The x distance is measured from the current left edge, so left=100 with a current left
        /// of 40 shifts the object by 60.
        /// </summary>
        public void moveToPosition(int left, int top)
        {
            moveByDistance(left - diagramObject.left, top + diagramObject.top);
        }
    }
}
