/*
 * Reads and changes one EA element through its repository: its background color via a direct SQL
 * query on t_object, its removal from its owning package, and the removal of a tagged value by
 * name. Both removals first walk an EA collection to find a position, because the collection's
 * Delete takes an index rather than an object.
 */
using EA;
using System;
using System.Xml;
namespace ACES_Commons
{
    public class ElementHelper
    {
        private Repository repository;
        private Element element;

        public ElementHelper(Repository repository, Element element)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            this.repository = repository;
            this.element = element;
        }

        public int getBackgroundColor()
        {
            // Single quotes in the GUID are doubled before it goes into the SQL literal. The query
            // result comes back as an XML string.
            string xmlResult = repository.SQLQuery("Select Backcolor from t_object Where ea_guid like '" + element.ElementGUID.Replace("'", "''") + "'");
            // With XmlResolver set to null, LoadXml never resolves external resources.
            XmlDocument xmlDoc = new XmlDocument { XmlResolver = null };
            xmlDoc.LoadXml(xmlResult);
            // Reads the text of the first Backcolor node. A missing node or non-numeric text makes
            // this line throw.
            return Convert.ToInt32(xmlDoc.DocumentElement.SelectSingleNode("//Backcolor/.").InnerXml);
        }

        public bool delete()
        {
            Package package = repository.GetPackageByID(element.PackageID);
            // The value -1 marks "not found". The loop matches by GUID and stops at the first
            // match.
            Int16 index = -1;
            for (Int16 i = 0; i < package.Elements.Count; i++)
            {
                if (element.ElementGUID.Equals(((Element)package.Elements.GetAt(i)).ElementGUID))
                {
                    index = i;
                    break;
                }
            }

            // The collection is refreshed after Delete so it reflects the removal. Returns false
            // when the element is not in its package's Elements collection.
            if (index != -1)
            {
                package.Elements.Delete(index);
                package.Elements.Refresh();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Names are compared case-sensitively with Equals, and only the first tagged value with
        /// that name is removed. A null or empty name throws ArgumentException.
        /// </summary>
        public bool deleteTaggedValueByName(string name)
        {
            if (name == null || name == "")
            {
                throw new ArgumentException("name");
            }

            Int16 index = -1;
            for (Int16 i = 0; i < element.TaggedValues.Count; i++)
            {
                if (((TaggedValue)element.TaggedValues.GetAt(i)).Name.Equals(name))
                {
                    index = i;
                    break;
                }
            }

            if (index != -1)
            {
                element.TaggedValues.Delete(index);
                element.TaggedValues.Refresh();
                // The element is updated after the collection change, so the removal is written
                // back through the element itself.
                element.Update();
                return true;
            }
            return false;
        }
    }
}
