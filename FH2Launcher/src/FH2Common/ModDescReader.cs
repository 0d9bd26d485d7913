/*
 * Reads the version string from a mod.desc XML file. It returns the trimmed text of the
 * mod/version element, or null if that element is missing, empty or the XML is malformed. Only
 * XmlException is caught, so errors opening the file reach the caller.
 */
using System;
using System.Xml;
using System.IO;

namespace FH2Common
{
    class ModDescReader
    {
        public static string GetLocalVersion(string path)
        {
            try
            {
                XmlDocument fhVersionDoc = new XmlDocument();
                using (StreamReader sr = new StreamReader(path, StrUtils.GetDefaultFileEncoding()))
                    fhVersionDoc.Load(sr);

                XmlNode fhLocalVersionNode = fhVersionDoc.SelectSingleNode("mod/version");
                if (fhLocalVersionNode != null)
                {
                    string localVersion = fhLocalVersionNode.InnerText;
                    if (!StrUtils.IsEmpty(localVersion))
                        return localVersion.Trim();
                }
            }
            catch (XmlException) // Corrupt XML in the mod.desc for whatever reason.
            {
            }

            return null;
        }
    }
}
