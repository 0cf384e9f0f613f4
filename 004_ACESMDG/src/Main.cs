using System;
using System.Linq;
using EA;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
namespace ACES_MDG
{
    public class Main
    {
        ///
        /// <summary>
        /// Returns the directory the add-in assembly was loaded from.
        /// </summary>
        /// <returns></returns>
        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, so its path is percent-escaped; unescaping turns "%20"
                // back into a space before the directory is taken.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }
        /// <summary>
        /// The returned string is not read for content; returning any non-empty value lets EA
        /// proceed to load the add-in.
        /// </summary>
        public string EA_Connect(Repository Repository)
        {
            return "a string";
        }
        ///
        /// <summary>
        /// Is called as soon as an add-in is loaded by EA (Enterprise Architect). It returns the MDG technology file and adds a path to the documentation that came with the MDG technology.
        /// </summary>
        /// <param name="Repository"></param>
        /// <remarks></remarks>
        public object EA_OnInitializeTechnologies(Repository Repository)
        {
            string xmlr = "";

            try
            {
                // If the technology file is missing or unreadable, the exception skips the
                // documentation path as well, and an empty string is returned.
                xmlr = File.ReadAllText(AssemblyDirectory + "\\BravavexACESMDG.xml");
                Repository.AddDocumentationPath("ACES Technologies", AssemblyDirectory + "\\Learning Center", 0);
            }
            catch(Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return xmlr;
        }
        ///
        /// <summary>
        /// Returns the requested project template to EA when EA creates a new ACES Technologies project.
        /// </summary>
        /// <param name="Repository"></param>
        /// <param name="sLocation"></param>
        /// <returns></returns>
        ///<remarks></remarks>
        public string EA_OnRetrieveModelTemplate(Repository Repository, string sLocation)
        {
            string xmlr = "";
            // Any location other than these two file names falls through and returns an empty
            // string; a known name whose file is missing throws to the caller, since no exception
            // is caught here.
            switch (sLocation)
            {
                case "ACESProjectTemplate.xml":
                    {
                        xmlr = File.ReadAllText(AssemblyDirectory + "\\ACESProjectTemplate.xml");
                        break;
                    }

                case "ACESLearningProjectTemplate.xml":
                    {
                        xmlr = File.ReadAllText(AssemblyDirectory + "\\ACESLearningProjectTemplate.xml");
                        break;
                    }
            }
            return xmlr;
        }

        public void EA_Disconnect()
        {
            // Collecting and then waiting for finalizers releases COM wrappers still held on the
            // repository before EA closes.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
