/*
 * Holds a four-part version number in plain settable properties with no range checks.
 */
using System;

namespace TinyTwitter.Common.Data
{
    public class Version
    {
        int major;
        int minor;
        int build;
        int revision;

        public int Major
        {
            get 
            { 
                return this.major; 
            }
            set
            {
                this.major = value;
            }
        }

        public int Minor
        {
            get 
            { 
                return this.minor; 
            }
            set
            {
                this.minor = value;
            }
        }

        public int Build
        {
            get 
            { 
                return this.build; 
            }
            set
            {
                this.build = value;
            }
        }

        public int Revision
        {
            get 
            { 
                return this.revision; 
            }
            set
            {
                this.revision = value;
            }
        }

        /// <summary>
        /// Only the first three parts are joined, so major 1, minor 2, build 3 and revision 4 give
        /// "1.2.3"; the revision never appears.
        /// </summary>
        public override string ToString()
        {
            return this.major + "." + this.minor + "." + this.build;
        }
    }
}
