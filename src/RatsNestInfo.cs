using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace RatsNest
{
    /// <summary>
    /// Assembly metadata that Grasshopper reads to list and identify the plugin library.
    /// </summary>
    public class RatsNestInfo: GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return "RatsNest";
            }
        }
        public override Bitmap Icon
        {
            get
            {
                //Return a 24x24 pixel bitmap to represent this GHA library.
                return Resources.rat_icon;
            }
        }
        public override string Description
        {
            get
            {
                //Return a short string describing the purpose of this GHA library.
                return "'What a Rat's Nest! This script is unreadable!' -- If script organization gives you headaches, then this is the plugin for you." +
                    "RatsNest can organize your componets with many customizable settings maximizing readability." +
                    "[BETA] this plugin is under development so results may vary";
            }
        }
        public override Guid Id
        {
            get
            {
                // This Guid identifies the library to Grasshopper and must stay the same between
                // builds, or documents and settings tied to it stop matching.
                return new Guid("3faaba2b-cd75-4a14-81c2-3bfd312fde6f");
            }
        }

        public override string AuthorName
        {
            get
            {
                //Return a string identifying you or your company.
                return "Sample Author";
            }
        }
        public override string AuthorContact
        {
            get
            {
                //Return a string representing your preferred contact details.
                return "author@mail.example";
            }
        }

        public override string AssemblyVersion
        {
            get
            {
                // The version is read from the assembly at runtime, so it follows the build
                // settings.
                return this.GetType().Assembly.GetName().Version.ToString();
            }
        }
    }
}
