using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml;
using System.Text.RegularExpressions;

namespace CLauncherWPF
{
    class Campaign
    {
        /// <summary>
        /// campaign folder
        /// </summary>
        public string folder;

        /// <summary>
        /// campaign title
        /// </summary>
        public string title;

        /// <summary>
        /// campaign author
        /// </summary>
        public string author;

        /// <summary>
        /// campaign version
        /// </summary>
        public string version;

        /// <summary>
        /// campaign website
        /// </summary>
        public string website;

        /// <summary>
        /// campaign description
        /// </summary>
        public string description;

        /// <summary>
        /// campaign background image
        /// </summary>
        public string background;

        /// <summary>
        /// campaign text colour
        /// </summary>
        public Color textcolor;

        /// <summary>
        /// launch button colour
        /// </summary>
        public Color launchcolor;

        /// <summary>
        /// launch button hover colour
        /// </summary>
        public Color launchhovercolor;

        /// <summary>
        /// launch button action
        /// </summary>
        public ushort launchbutton;

        /// <summary>
        /// number of rows of files
        /// </summary>
        public ushort filesshow;

        /// <summary>
        /// file list text colour
        /// </summary>
        public Color filescolor;

        /// <summary>
        /// file list background colour
        /// </summary>
        public Color filesbackground;

        /// <summary>
        /// file list border colour
        /// </summary>
        public Color filesborder;

        /// <summary>
        /// list of campaign files
        /// </summary>
        public List<CampaignFile> files;

        /// <summary>
        /// index of default campaign file
        /// </summary>
        public ushort defaultindex;

        /// <summary>
        /// url is the path of the campaign.xml file; its directory becomes folder, which every
        /// mission src is resolved against. A missing /campaign/files element makes the file list
        /// lookup throw, and a non-numeric show attribute makes Convert.ToUInt16 throw.
        /// </summary>
        public Campaign(string url)
        {
            this.folder = System.IO.Path.GetDirectoryName(url);

            XmlDocument Doc = new XmlDocument();
            // With no resolver the document does not fetch external DTDs or entities while
            // loading.
            Doc.XmlResolver = null;
            Doc.Load(url);

            this.title = this.readText(Doc, "/campaign/title");
            this.author = this.readText(Doc, "/campaign/author");
            this.version = this.readText(Doc, "/campaign/version");
            this.website = this.readText(Doc, "/campaign/website");
            // add http:// if website does not start with it
            if (this.website != "" && !Regex.Match(this.website, "^https?://", RegexOptions.IgnoreCase).Success)
            {
                this.website = "http://" + this.website;
            }
            this.description = this.readText(Doc, "/campaign/description");
            this.background = "";
            this.textcolor = Colors.White;
            this.launchcolor = Colors.White;
            this.launchhovercolor = Colors.White;
            this.launchbutton = 2;

            // Rows of the mission list; a missing attribute gives 8, and 0 hides the list so
            // Launch uses the default mission.
            this.filesshow = Convert.ToUInt16(this.readAttrib(Doc, "/campaign/files", "show", "8"));
            this.filescolor = Colors.White;
            this.filesbackground = Colors.White;
            this.filesborder = Colors.White;
            this.defaultindex = 0;

            bool foundDefault = false;
            ushort fileindex = 0;
            // load file list
            XmlNodeList nodeList = Doc.SelectSingleNode("/campaign/files").SelectNodes("file");
            this.files = new List<CampaignFile>();
            // A file entry is kept only when it has both a src attribute and text; entries missing
            // either are skipped and do not count toward defaultindex below.
            foreach (XmlNode node in nodeList)
            {
                string nodesrc = this.readNodeAttrib(node, "src");
                string nodetext = this.readNodeText(node);
                if (nodesrc != "" && nodetext != "")
                {
                    this.files.Add(new CampaignFile(nodesrc, nodetext));
                }
                // Only the first kept file marked default="true" (any letter case) counts. The
                // counter advances per kept entry, so defaultindex is that entry's place in files.
                if (foundDefault == false && nodesrc != "" && nodetext != "")
                {
                    if (this.readNodeAttrib(node, "default").ToLower() == "true")
                    {
                        this.defaultindex = fileindex;
                        foundDefault = true;
                    }
                    else
                    {
                        // When no entry is marked default the counter keeps growing, but
                        // defaultindex stays 0.
                        fileindex++;
                    }
                }
            }
        }

        /// <summary>
        /// An index outside 0..files.Count-1, such as -1 when no list row is chosen, falls back to
        /// the default mission. The result is folder + "\" + src, so src is relative to the
        /// campaign folder.
        /// </summary>
        public string Mission(int index)
        {
            if (index >= 0 && index < this.files.Count)
            {
                return this.folder + "\\" + this.files[index].src;
            }
            return this.folder + "\\" + this.files[this.defaultindex].src;
        }

        private string readText(XmlDocument doc, string nodename, string def = "")
        {
            XmlNode node = doc.SelectSingleNode(nodename);
            if (node != null)
            {
                return this.readNodeText(node, def);
            }
            return def;
        }
        private string readAttrib(XmlDocument doc, string nodename, string attribname, string def = "")
        {
            XmlNode node = doc.SelectSingleNode(nodename);
            if (node != null)
            {
                return this.readNodeAttrib(node, attribname, def);
            }
            return def;
        }

        private string readNodeText(XmlNode node, string def = "")
        {
            if (node.InnerText.Length > 0)
            {
                return node.InnerText;
            }
            return def;
        }

        /// <summary>
        /// Text nodes and other non-element nodes have no Attributes collection, so the null check
        /// returns def for them.
        /// </summary>
        private string readNodeAttrib(XmlNode node, string attribname, string def = "")
        {
            XmlAttributeCollection attribs = node.Attributes;
            if (attribs != null)
            {
                XmlNode attrib = attribs.GetNamedItem(attribname);
                if (attrib != null)
                {
                    return attrib.Value;
                }
            }
            return def;
        }

        public struct CampaignFile
        {
            public string src;
            public string title;
            public CampaignFile(string src, string title)
            {
                this.src = src;
                this.title = title;
            }
        }
    }
}
