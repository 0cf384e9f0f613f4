/*
 * Fills the notes of each newly created element with template text chosen by the element's
 * stereotype, then saves the element. Templates are read once, on the first new-element event with
 * a valid licence, from every .tplt file in a Templates folder beside the assembly.
 */
using System;
using System.IO;
using System.Windows.Forms;
using EA;

using System.Reflection;
using System.Collections.Generic;

namespace ACES_Description_Templates
{
    public class Main : ACES_Commons.ACESBase
    {
        /// <summary>
        /// Keyed by file name without extension, with case-sensitive lookup by stereotype.
        /// </summary>
        private Dictionary<string, string> Templates;
        private const string FileExtension = "tplt";
        /// <summary>
        /// Set only after every file has been read, so an exception part way through causes another
        /// full read on the next event.
        /// </summary>
        private bool TemplatesRead;

        public Main()
        {
            this.Templates = new Dictionary<string, string>();
        }

        private static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        private void ReadTemplateFiles()
        {
            string[] files = Directory.GetFiles(AssemblyDirectory + "\\Templates", "*." + FileExtension);

            foreach (string file in files)
            {
                string filenamewithext = Path.GetFileName(file);
                // Only the last dot is cut, so "Use.Case.tplt" gives the key "Use.Case".
                string filename = filenamewithext.Substring(0, filenamewithext.LastIndexOf("."));
                string filecont = File.ReadAllText(file);

                // A load retried after a file failed to read sets the templates read before again.
                this.Templates[filename] = filecont;
            }

            this.TemplatesRead = true;
        }

        public override bool EA_OnPostNewElement(Repository Repository, EventProperties info)
        {
            if (!this.LicenseValid) return true;

            if (!this.TemplatesRead)
            {
                this.ReadTemplateFiles();
            }

            // The first event property carries the new element's ID as a value that is converted
            // to an integer.
            Element element = Repository.GetElementByID(Convert.ToInt32(info.Get(0).Value));
            string stereotype = element.Stereotype;

            if (this.Templates.ContainsKey(stereotype))
            {
                element.Notes = this.Templates[stereotype];
                element.Update();
            }

            return true;
        }
    }
}
