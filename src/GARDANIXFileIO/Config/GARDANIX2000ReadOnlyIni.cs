using System;
using System.IO;
using GARDANIXFileIO.INI;

namespace GARDANIXFileIO.Config
{
    /// <summary>
    /// The INI file of the GARDANIX 2000 desktop product (gardanix.ini).
    /// </summary>
    public class GARDANIX2000ReadOnlyIni : IniFile
    {
        public GARDANIX2000ReadOnlyIni(string path)
            : base(path)
        {
        }

        /// <summary>
        /// gardanix.ini in the application's App_Data folder.
        /// </summary>
        public static string GARDANIX2000ReadOnlyDefaultPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "gardanix.ini");
        }
    }
}
