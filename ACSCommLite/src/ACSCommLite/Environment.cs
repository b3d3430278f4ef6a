/*
 * Builds the per-user data folder paths, and the install-folder paths, used for catalogs, logs and
 * manuals. Every path is joined with backslashes and then converted to the platform separator, so
 * the same calls work on Windows and on Unix-like systems. CreateDataFolders should run before
 * anything writes under DataFolder, as the ACSCommLink constructor does.
 */
using System;
using System.IO;

namespace IxbeVik
{
    public sealed class Environment
    {
        public static void CreateDataFolders()
        {
            CreateDirectory(DataFolder);
            CreateDirectory(DataFolderPathname("Catalogs"));
            CreateDirectory(DataFolderPathname("Logs"));
        }

        static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path); // it is no error to call this if the directory exists
        }

        /// <summary>
        /// Recomputed on each read from the user's application data folder plus the company and
        /// application names; SpecialFolderOption.Create makes that base folder if it is absent.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                return Pathname(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create), Pathname(CompanyName, ApplicationName));
            }
        }

        public static string CompanyName { get { return "Fenlenex"; } }

        public static string ApplicationName { get { return "IxbeVik"; } }

        /// <summary>
        /// Every backslash is replaced, including any in folder, so on Linux Pathname("/home/u",
        /// "Logs\a.log") gives /home/u/Logs/a.log.
        /// </summary>
        public static string Pathname(string folder, string filename)
        {
            return string.Format(@"{0}\{1}", folder, filename).Replace('\\', Path.DirectorySeparatorChar);
        }

        #region Application Data Folder Pathnames
        public static string DataFolderPathname(string filename)
        {
            return Pathname(DataFolder, filename);
        }

        public static string DataFolderCatalogPathname(string filename)
        {
            return Pathname(DataFolder, "Catalogs\\" + filename);
        }

        public static string DataFolderLogPathname(string filename)
        {
            return Pathname(DataFolder, "Logs\\" + filename);
        }
        #endregion

        /// <summary>
        /// Must be set before the install-folder methods are called; a null value formats as empty,
        /// giving a path that starts with the separator.
        /// </summary>
        public static string ApplicationFolder { get; set; }

        #region Application Install Folder Pathnames
        public static string ApplicationFolderCatalogPathname(string filename)
        {
            return Pathname(ApplicationFolder, "Catalogs\\" + filename);
        }

        public static string ApplicationFolderManualPathname(string filename)
        {
            return Pathname(ApplicationFolder, @"Manuals\" + filename);
        }

        public static string ApplicationFolderPathname(string filename)
        {
            return Pathname(ApplicationFolder, filename);
        }        
        #endregion
    }
}
