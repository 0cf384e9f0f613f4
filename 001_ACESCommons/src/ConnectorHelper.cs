using System;
using EA;

namespace ACES_Commons
{
    public class ConnectorHelper
    {
        private Repository repository;
        private Connector connector;

        /// <summary>
        /// creates a new helper instance, if one of the given paramters is invalid and exception will be thrown
        /// </summary>
        /// <param name="repository">the EA repository to work with</param>
        /// <param name="connector">the connector which should be worked on</param>
        public ConnectorHelper(Repository repository, Connector connector)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }
            if (connector == null)
            {
                throw new ArgumentNullException("connector");
            }
            this.repository = repository;
            this.connector = connector;
        }

        /// <summary>
        /// deletes the taggedvalue with the given name if it exists otherwise does nothing
        /// </summary>
        /// <param name="name">the name of the taggedvalue</param>
        /// <returns>true if a tagged value was deleted otherwise false</returns>
        /// <exception cref="System.ArgumentException">name parameter is invalid (null or "")</exception>
        public bool deleteTaggedValueByName(string name)
        {
            if (name == null || name == "")
            {
                throw new ArgumentException("name");
            }
            // -1 marks "not found"; only the first tagged value with a matching name is deleted
            short index = -1;
            for (short i = 0; i < this.connector.TaggedValues.Count; i++)
            {
                if (((TaggedValue)this.connector.TaggedValues.GetAt(i)).Name.Equals(name))
                {
                    index = i;
                    break;
                }
            }
            if (index != -1)
            {
                this.connector.TaggedValues.Delete(index);
                // the collection is refreshed after Delete so the connector's in-memory list
                // matches the stored one before Update
                this.connector.TaggedValues.Refresh();
                this.connector.Update();
                return true;
            }
            return false;
        }
    }
}
