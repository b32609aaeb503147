/*
 * Holds the application settings. The constructor loads them from an XML file under
 * LocalApplicationData\Welvera, where each value is encrypted with EncryptUtils, and Save encrypts
 * them and writes them back. Both loading and saving also write the shell-extension config files,
 * create the Welvera folder, and put a shortcut to it under the user profile's Links folder and a
 * desktop.ini inside it. Loading also adds a Favorites subfolder. When no settings file exists,
 * the defaults stay and an autostart shortcut is created in the Startup folder. Static helpers
 * create or remove that shortcut and report where it lives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Welvera.Utils;
using System.Web;
using Newtonsoft.Json;
using Welvera.Models;
using IWshRuntimeLibrary;
using File = System.IO.File;

namespace Welvera.Models
{
    public class Preferences : IBaseModel
    {
        /// <summary>
        /// Joined with the settings folder in the static constructor to form ConfigFullFileName.
        /// </summary>
        private const string DefaultConfigFileName = "data.xml";
        public const string favoritesFolderName = "Favorites";
        private static readonly log4net.ILog LOGGER = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// wsUrl, restUrl, clientId and clientSecret are neither read by decrypt nor written by
        /// getEncryptedData. They keep their constructor values unless other code sets them.
        /// </summary>
        public string wsUrl { get; set; }
        public string restUrl { get; set; }
        public string computerName { get; set; }
        public string folderLocation { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string clientId { get; set; }
        public string clientSecret { get; set; }

        /// <summary>
        /// Both are written to the file even at their defaults, false and 0, because
        /// getEncryptedData always includes them.
        /// </summary>
        public bool firstFullSynchronizationOfGetFilesWasMade { get; set; }
        public Int64 unixDateTimeWhenLastGetFilesWasFinishedFully { get; set; }
        /// <summary>
        /// Set once when the type is first used, to LocalApplicationData\Welvera\data.xml. Nothing
        /// here creates that folder.
        /// </summary>
        public static string ConfigFullFileName { get; private set; }
        static Preferences()
        {
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            ConfigFullFileName = Path.Combine(folderPath, "Welvera", DefaultConfigFileName);
        }
			
		
		/// <summary>
		/// Sets every property to null, false or 0, including the URLs and client values that the
		/// constructor fills. Nothing is written to disk until Save.
		/// </summary>
		public void clear()
		{
            wsUrl = null;
            restUrl = null;
            computerName = null;
            folderLocation = null;
            username = null;
            password = null;
            clientId = null;
            clientSecret = null;
            firstFullSynchronizationOfGetFilesWasMade = false;
            unixDateTimeWhenLastGetFilesWasFinishedFully = 0;
        }

        /// <summary>
        /// Returns the same folder that holds ConfigFullFileName, without checking or creating it.
        /// </summary>
        public static string PathToSettingsFolder() { 
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(folderPath, "Welvera");
        }

		/// <summary>
		/// Defaults are set first, so any key missing from the file keeps its default. When
		/// readToXML returns null, the constructor returns at once, with no shortcuts or folders
		/// touched.
		/// </summary>
		public Preferences() 
		{
            //consts & default values
            wsUrl = "ws://api.sync.example:8080/bt-api-1.0/api";
            restUrl = "https://api.sync.example";

            #region OAuth authentification
            clientId = "YOUR_CLIENT_ID";
            clientSecret = "YOUR_CLIENT_SECRET";
            #endregion

            firstFullSynchronizationOfGetFilesWasMade = false;
            unixDateTimeWhenLastGetFilesWasFinishedFully = 0;
            
            if (File.Exists(ConfigFullFileName))
            {
                Dictionary<string, string> dic = FileUtils.readToXML(ConfigFullFileName);
                if (dic == null)
                {
                    return;
                }
                // Boolean.Parse and Int64.Parse throw on text they cannot read, and such an
                // exception leaves the constructor.
                decrypt(dic);
            }
            else
            {
                LOGGER.Info("No preferences file found. File path: " + ConfigFullFileName 
                    + " . Perhaps this is normal, if app booted first time. Default settings will be used.");
                CreateOrRemoveAutostartupShortcut(true);
                return;
            }
		}
			
		/// <summary>
		/// Only keys present in the file are set. For example, a file holding just username changes
		/// username and leaves the other values at their defaults. The order matters:
		/// createProfileShortcut creates folderLocation if missing, and CreateDesktopIniFile then
		/// finds the folder and can write into it.
		/// </summary>
		private void decrypt(Dictionary<string, string> enc)
		{
            if (enc.ContainsKey("computerName"))
            {
                computerName = EncryptUtils.Decrypt(enc["computerName"]);
            }
			
            if (enc.ContainsKey("folderLocation"))
            {
                folderLocation = EncryptUtils.Decrypt(enc["folderLocation"]);
            }

			if (enc.ContainsKey("username"))
			{
                username = EncryptUtils.Decrypt(enc["username"]);
			}

			if (enc.ContainsKey("password"))
			{
                password = EncryptUtils.Decrypt(enc["password"]);
			}

            if (enc.ContainsKey("firstFullSynchronizationOfGetFilesWasMade")) {
                firstFullSynchronizationOfGetFilesWasMade = Boolean.Parse(EncryptUtils.Decrypt(enc["firstFullSynchronizationOfGetFilesWasMade"]));
            }

            if (enc.ContainsKey("unixDateTimeWhenLastGetFilesWasFinishedFully")) {
                unixDateTimeWhenLastGetFilesWasFinishedFully = Int64.Parse(EncryptUtils.Decrypt(enc["unixDateTimeWhenLastGetFilesWasFinishedFully"]));
            }

            this.createProfileShortcut();
            this.CreateDesktopIniFile(folderLocation, Path.GetDirectoryName( Assembly.GetEntryAssembly().Location) + "\\Welvera.exe", 0, "Welvera");
            CreateFavoritesFolder(this);
		}

        /// <summary>
        /// Returns null when there is no Preferences object or its folderLocation is blank. A new
        /// Favorites folder gets its creation and last-write times set to midnight today minus
        /// twelve months. An existing folder is left untouched, and its path is returned either
        /// way.
        /// </summary>
        public static string CreateFavoritesFolder(Preferences preferences_canBeNull)
        {
            if (preferences_canBeNull != null && !String.IsNullOrWhiteSpace(preferences_canBeNull.folderLocation))
            {
                string pathOfFavorites = Path.Combine(preferences_canBeNull.folderLocation, favoritesFolderName);
                if (!Directory.Exists(pathOfFavorites))
                {
                    Directory.CreateDirectory(pathOfFavorites);
                    DateTime dBoxWasInstalledOn = DateTime.Today.AddMonths(-12);
                    Directory.SetCreationTime(pathOfFavorites, dBoxWasInstalledOn);
                    Directory.SetLastWriteTime(pathOfFavorites, dBoxWasInstalledOn);
                }
                return pathOfFavorites;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// The shortcut and desktop.ini steps run before the map is built, so each Save repeats
        /// them. Empty or null strings are left out, and their defaults return on the next load. ""
        /// + a bool gives "True" or "False" and "" + a long gives digits, never empty, so those two
        /// keys are always added. For example, false is encrypted as "False".
        /// </summary>
        public Dictionary<string, string> getEncryptedData()
		{
            this.createProfileShortcut();
            this.CreateDesktopIniFile(folderLocation, Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Welvera.exe", 0, "Welvera");

			Dictionary<string, string> xmlMap = new Dictionary<string, string>();

			if (!string.IsNullOrEmpty(computerName))
			{
                xmlMap.Add("computerName", EncryptUtils.Encrypt(computerName));
			}
			
            if (!string.IsNullOrEmpty(folderLocation))
            {
                xmlMap.Add("folderLocation", EncryptUtils.Encrypt(folderLocation));
            }

			if (!string.IsNullOrEmpty(username))
			{
                xmlMap.Add("username", EncryptUtils.Encrypt(username));
			}
			
            if (!string.IsNullOrEmpty(password))
            {
                xmlMap.Add("password", EncryptUtils.Encrypt(password));
            }

            if (!string.IsNullOrEmpty("" + firstFullSynchronizationOfGetFilesWasMade))
            {
                xmlMap.Add("firstFullSynchronizationOfGetFilesWasMade", EncryptUtils.Encrypt(firstFullSynchronizationOfGetFilesWasMade+""));
            }

            if (!string.IsNullOrEmpty("" + unixDateTimeWhenLastGetFilesWasFinishedFully)) {
                xmlMap.Add("unixDateTimeWhenLastGetFilesWasFinishedFully", EncryptUtils.Encrypt(unixDateTimeWhenLastGetFilesWasFinishedFully+""));
            }

			return xmlMap;
		}
		
		
		#region windows shwortcuts

        /// <summary>
        /// Runs the same two steps that decrypt and getEncryptedData run, using PathToExecutable
        /// for the icon path.
        /// </summary>
        public void createShortcut()
        {
            createProfileShortcut();

            CreateDesktopIniFile(folderLocation, PathToExecutable(), 0, "Welvera");
        }

        /// <summary>
        /// Expects Welvera.exe beside the entry assembly. CreateDesktopIniFile returns false if
        /// that file is missing.
        /// </summary>
        public static string PathToExecutable() {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Welvera.exe");
        }

        /// <summary>
        /// Returns null only when the folder lookup throws. Otherwise it returns
        /// Startup\Welvera.lnk.
        /// </summary>
        public static string PathToStartupShortcut() {
            string pathOfStartupFolder = "";
            try
            {
                //path is usually: C:\Documents and Settings\username\Start Menu\Programs\Startup
                pathOfStartupFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
                return null;
            }
            return Path.Combine(pathOfStartupFolder, "Welvera.lnk");
        }

        public static bool CreateOrRemoveAutostartupShortcut_IsExists() {
            // File.Exists returns false for a null path, so a failed lookup reads as no shortcut.
            return File.Exists(PathToStartupShortcut());
        }

        /// <summary>
        /// With create true, this writes or overwrites Startup\Welvera.lnk pointing at the
        /// executable. With create false, it deletes that file if it exists. Failures are logged
        /// and return false.
        /// </summary>
        public static bool CreateOrRemoveAutostartupShortcut(bool create)
        {
            string pathToStartupShortcut = PathToStartupShortcut();
            if (pathToStartupShortcut == null) {
                return false;
            }

            if (create)
            {
                bool result = true;
                try
                {
                    WshShell wshShell = new WshShell();
                    // CreateShortcut only prepares the object, and Save writes it, replacing any
                    // existing file. ", 0" selects the first icon in the executable.
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wshShell.CreateShortcut(pathToStartupShortcut);
                    shortcut.TargetPath = PathToExecutable();
                    shortcut.IconLocation = Assembly.GetEntryAssembly().Location + ", 0";
                    shortcut.Save();
                }
                catch (Exception ex)
                {
                    LOGGER.Error(ex.Message, ex);
                    result = false;
                }
                return result;
            }
            else
            {
                try
                {
                    if (File.Exists(pathToStartupShortcut))
                    {
                        File.Delete(pathToStartupShortcut);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    LOGGER.Error(ex.Message, ex);
                    return false;
                }
            }
        }

		/// <summary>
		/// The shell extension files are written first, even when folderLocation is empty. Then the
		/// folder is created if missing, and the profile's Links\Welvera.lnk is pointed at it.
		/// Returns false when folderLocation is empty or a step fails.
		/// </summary>
		public bool createProfileShortcut()
		{
            this.Temporarely_WritePathToWelveraFolderIntoShellExtension();

			bool result = true;
			string pathOfStartMenu = "";
			try
			{
                if (String.IsNullOrEmpty(this.folderLocation))
                {
                    return false;
                }
                if (!Directory.Exists(folderLocation))
                {
                    Directory.CreateDirectory(folderLocation);
                }

				// The shortcut lands at UserProfile\Links\Welvera.lnk and points at the folder
				// itself, not the executable.
				pathOfStartMenu = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				WshShell wshShell = new WshShell();
				IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut) wshShell.CreateShortcut(Path.Combine(pathOfStartMenu, "Links", "Welvera" + ".lnk"));

                shortcut.TargetPath = folderLocation;
				shortcut.IconLocation = Assembly.GetEntryAssembly().Location + ", 0";
				shortcut.Save();
			}
			catch (Exception ex)
			{
				LOGGER.Error(ex.Message, ex);
				result = false;
			}
			return result;
		}


        /// <summary>
        /// Writes folderLocation to dataForShellExt.cfg and the assembly path to
        /// dataForShellExt2.cfg. Each write is tried up to 200 times, 10 ms apart, which is about 2
        /// s, and then it gives up silently. The first file is skipped when folderLocation is null.
        /// The Welvera folder must already exist, or every attempt fails.
        /// </summary>
        private void Temporarely_WritePathToWelveraFolderIntoShellExtension()
        {
            int retryOffset = 0;
            if (folderLocation != null)
            {
                for (int retries = 0; retries < 200; retries++)
                {
                    try
                    {
                        retryOffset++;
                        if (retryOffset > 200)
                        {
                            return;
                        }

                        string cfgPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Welvera", "dataForShellExt.cfg");
                        File.WriteAllText(cfgPath, folderLocation);
                        break;
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }

            // CodeBase is a file URI with forward slashes, and UnescapeDataString turns escapes
            // such as %20 back into characters. This uses the executing assembly, while the
            // shortcut code uses the entry assembly.
            string path = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(path);
            string codeBasePath = Uri.UnescapeDataString(uri.Path);
            retryOffset = 0;
            for (int retries = 0; retries < 200; retries++)
            {
                try 
                {
                    retryOffset++;
                    if (retryOffset > 200)
                    {
                        return;
                    }

                    string cfgPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Welvera", "dataForShellExt2.cfg");
                    File.WriteAllText(cfgPath, codeBasePath);
                    break;
                }
                catch
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
        }

		
		
		/// <summary>
		/// Removes only the Links shortcut, and a missing file counts as success. The config files
		/// and desktop.ini stay in place.
		/// </summary>
		public bool removeProfileShortcut()
		{
			string pathOfStartMenu = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            pathOfStartMenu = Path.Combine(pathOfStartMenu, "Links", "Welvera" + ".lnk");

			try
			{
                if (File.Exists(pathOfStartMenu))
                {
                    File.Delete(pathOfStartMenu);
                }
				return true;
			}
			catch (Exception ex)
			{
				LOGGER.Error(ex.Message, ex);
				return false;
			}
		}

        /// <summary>
        /// Returns false when the folder or the icon file is missing, and returns true without
        /// changes when desktop.ini already exists. It writes three lines, such as
        /// IconResource=...\Welvera.exe,0. The file calls are not in a try, so their exceptions
        /// reach decrypt or getEncryptedData.
        /// </summary>
        private bool CreateDesktopIniFile(string path, string iconFilePath, int iconIndex, string infoTip) {
            if (!System.IO.Directory.Exists(path)) {
                return false;
            }
            if (!System.IO.File.Exists(iconFilePath)) {
                return false;
            }

            string desktopinipath = path + "\\desktop.ini";
            if (System.IO.File.Exists(desktopinipath)) {
                return true; //pass
            }
            System.IO.StreamWriter writer = System.IO.File.CreateText(desktopinipath);
            writer.WriteLine("[.ShellClassInfo]");
            writer.WriteLine("InfoTip=" + infoTip);
            writer.WriteLine("IconResource=" + iconFilePath + "," + iconIndex);
            writer.Close();
            writer.Dispose();

            // The ini file is hidden from normal listings. Explorer reads a desktop.ini only in
            // folders marked System or ReadOnly, hence the System flag on the folder.
            System.IO.File.SetAttributes(desktopinipath, System.IO.File.GetAttributes(desktopinipath) | System.IO.FileAttributes.Hidden);
            System.IO.File.SetAttributes(path, System.IO.File.GetAttributes(path) | System.IO.FileAttributes.System);
            return true;
        }

		#endregion
			
		/// <summary>
		/// Writes only the keys getEncryptedData returns, and runs its shortcut and desktop.ini
		/// steps each time.
		/// </summary>
		public void Save()
		{
            FileUtils.writeToXML(getEncryptedData(), ConfigFullFileName);
		}
	}
}
