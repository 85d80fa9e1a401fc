/*
 * Supplies the metadata Grasshopper shows for this plug-in assembly: a description, an icon, a
 * display name, a version string, author fields and an identifying GUID. Every property returns a
 * constant.
 */
using System;

using Grasshopper.Kernel;
using System.Drawing;

namespace Selreto.Obsolete
{
    public class SelreToPluginInfo : GH_AssemblyInfo
    {
        public override string Description
        {
            get
            {
                return "Provides components for baking, modifying, and referencing Rhino objects with user defined attributes. Only install this version if you are working in Rhino 7 and testing the selreTo 5 beta.";
            }
        }
        public override Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.Selreto_Logo;
            }
        }

        public override string Name
        {
            get
            {
                return "selreTo Rhino 6 Legacy";
            }
        }
        public override string Version
        {
            get
            {
                return "4.3.0";
            }
        }
        public override Guid Id
        {
            get
            {
                // Grasshopper identifies the assembly by this GUID, so it must stay the same from
                // build to build.
                return new Guid("{75c162fb-d2fc-433a-ae87-f0dc6f6da2b5}");
            }
        }
        public override string AuthorName
        {
            get
            {
                return "Northwind Studio";
            }
        }

        public override string AuthorContact
        {
            get
            {
                return "http://www.northwind-studio.example/";
            }
        }
    }
}
