/*
 * A lazily built singleton that finds a store version on disk and gives the store window its URLs
 * and settings. obtainFolderLocations reads appstore.json from the bundled Store folder beside the
 * entry executable and from the installed versions folder, then loads each one's manifest.json. It
 * keeps the versions whose minimum client version fits and sorts them newest first. The
 * constructor tries these candidates in order, and the first manifest that loads sets the URLs,
 * Data, manifest text and watchdog globals. SetCurrentStoreVersionAsValid later records that
 * loaded version in the installed appstore.json.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.Enums.Converters;
using IxneVia.BL.Interfaces.ODKv2;
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using IxneVia.Client.CommonUtils;
using System.IO;
using IxneVia.Client.CommonUtils.Logging;
using TalneLia;

namespace JalneRix
{
    /// <summary>
    /// Derives from DependencyObject, which lets ResizeBorderThickness be registered as a
    /// dependency property below.
    /// </summary>
    class WindowStoreViewModel : DependencyObject
    {
        private static ILogger s_Logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Stays null until Instance is first read.
        /// </summary>
        private static WindowStoreViewModel s_Instance = null;


        #region DependencyProperty

        /// <summary>
        /// A border in which the store can be resized. 
        /// </summary>
        public static readonly DependencyProperty ResizeBorderThicknessProperty = DependencyProperty.Register(
                    "ResizeBorderThickness",
                    typeof(int),
                    typeof(WindowStoreViewModel), 
                    new UIPropertyMetadata(7));

        /// <summary>
        /// Wraps the dependency property registered above. Its default of 7 holds until
        /// initFromDataStructure replaces it with the manifest's value.
        /// </summary>
        public int ResizeBorderThickness
        {
            get { return (int)GetValue(ResizeBorderThicknessProperty); }
            set { SetValue(ResizeBorderThicknessProperty, value); }
        }

        #endregion


        #region member members

        public static WindowStoreViewModel Instance
        {
            get
            {
                // The first read runs the constructor, so the disk scan and any error message box
                // happen inside that first access. If loading fails, this same unloaded instance
                // is returned on every later read and nothing is retried.
                if (s_Instance == null)
                {
                    s_Instance = new WindowStoreViewModel();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// Shows if the storeVersion was found.
        /// </summary>
        public bool LoadedSuccessfully
        {
            // The constructor sets this to true right after a manifest is applied. Otherwise it
            // keeps its default of false, for example when no candidate folder exists.
            get; set;
        }

        /// <summary>
        /// The base URL for the store window to point to
        /// </summary>
        public string BaseURL { get; private set; }
        /// <summary>
        /// The URL template for a category
        /// </summary>
        public string CategoryURLTemplate { get; private set; }
        /// <summary>
        /// The URL template for a section
        /// </summary>
        public string SectionURLTemplate { get; private set; }

        /// <summary>
        /// Version of the active store. 
        /// </summary>
        public Version Version
        {
            get; private set;
        }

        /// <summary>
        /// The folder of the loaded version, taken from the candidate's ActiveVersionPath.
        /// SetCurrentStoreVersionAsValid writes it as the last working path.
        /// </summary>
        public string StoreVersionPath { get; private set; }
        public string ErrorPageURL
        {
            get; set;
        }

        /// <summary>
        /// The manifest's data section as deserialized, including Timeout and
        /// ExternallyConnectable, which get no properties of their own here. Its URL fields hold
        /// the raw manifest values, without the scheme that initFromDataStructure adds.
        /// </summary>
        public WindowStoreViewModelData Data
        {
            get; set;
        }

        /// <summary>
        /// The raw text of the manifest.json that loaded, kept alongside the parsed form.
        /// </summary>
        public string ManifestJsonFullText
        {
            get; private set;
        }
        #endregion

        private WindowStoreViewModel()
        {
            s_Logger.LogInfo("initializing store view model.");

            // The candidates are already filtered for compatibility and sorted newest first, so
            // the loop settles on the newest one that loads.
            StoreSettingsData[] possibleDirectories = obtainFolderLocations();

            // With no candidates, the error box is shown and the instance is left with
            // LoadedSuccessfully false and null URLs.
            if (possibleDirectories.Length == 0)
            {
                System.Windows.MessageBox.Show("No store settings file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string actualFolderLocation = null;
            foreach (StoreSettingsData storeSettingData in possibleDirectories)
            {
                // ActiveVersionPath is never read from JSON because it is marked JsonIgnore. Here
                // it is the folder that tryLoadAppstoreJsonFile built from the settings folder and
                // the version string.
                actualFolderLocation = storeSettingData.ActiveVersionPath;

                s_Logger.LogInfo("Attempting to load store version {0}...", storeSettingData.ActiveVersion);

                string path = Path.Combine(actualFolderLocation, "manifest.json");

                // A missing manifest moves on to the next, older candidate instead of ending the
                // search.
                if (!File.Exists(path))
                {
                    s_Logger.LogInfo("No store version manifest file in {0}", actualFolderLocation);
                    continue;
                }

                string jsonText = File.ReadAllText(path);
                try
                {
                    StoreManifestStructure manifest = JsonConvert.DeserializeObject<StoreManifestStructure>(jsonText);

                    // initFromDataStructure runs first, so if it throws, nothing else here is
                    // assigned and the catch moves on to the next candidate. A manifest with no
                    // data section makes it throw.
                    initFromDataStructure(manifest);
                    ManifestJsonFullText = jsonText;
                    Data = manifest.Data;
                    StoreVersionPath = actualFolderLocation;
                    LoadedSuccessfully = true;

                    Version = storeSettingData.ActiveVersion;
                    // The settings give the delay in seconds. A delay of 3 becomes 3000 ms, while
                    // 0 or a negative value falls back to 6000 ms. The timeout stays in seconds
                    // and falls back to 10 when it is not positive.
                    Globals.DockWatchDogDelayMiliSec = storeSettingData.DockWatchDogDelaySec > 0 ? storeSettingData.DockWatchDogDelaySec * 1000 : 6000;
                    Globals.DockWatchDogTimeoutSec = storeSettingData.DockWatchDogTimeout > 0 ? storeSettingData.DockWatchDogTimeout : 10;

                    s_Logger.LogInfo("Loaded store version " + manifest.Metadata.Version);
                    s_Logger.LogInfo("Store watchdog delay [" + Globals.DockWatchDogDelayMiliSec.ToString() + "], timeout [" + Globals.DockWatchDogTimeoutSec.ToString() + "]");
                }
                catch (Exception)
                {
                    // Any exception while parsing or applying the manifest is logged, and the next
                    // candidate is tried.
                    s_Logger.LogInfo("Failed loading store version " + storeSettingData.ActiveVersion);
                    continue;
                }
                // Reached once a candidate has loaded; this ends the search, so older candidates
                // are never read.
                return;
            }

            // Every candidate lacked a manifest or failed to load. As with no candidates, the
            // instance stays unloaded.
            System.Windows.MessageBox.Show("Could not find a valid store installation.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }


        /// <summary>
        /// get constant data that is in the manifest and it is store data that might be need to be changed.
        /// when setting it in the manifest, custom url might be added from external tools.
        /// </summary>
        /// <param name="i_StoreData"></param>
        private void initFromDataStructure(StoreManifestStructure i_StoreData)
        {
            // The manifest's value replaces the dependency property's default. When the key is
            // absent, DefaultValueHandling.Populate makes it 7.
            ResizeBorderThickness = i_StoreData.Data.ResizeBorderThickness;

            string baseURL = i_StoreData.Data.BaseURL;
            if (!baseURL.Contains("://"))
            {
                baseURL = "jalnerix://" + baseURL;
            }

            string errorPageUrl = i_StoreData.Data.ErrorPageUrl;
            if (!errorPageUrl.Contains("://"))
            {
                errorPageUrl = "jalnerix://" + errorPageUrl;
            }

            string categoryURLTemplate = i_StoreData.Data.CategoryURLTemplate;
            if (!categoryURLTemplate.Contains("://"))
            {
                categoryURLTemplate = "jalnerix://" + categoryURLTemplate;
            }

            string sectionURLTemplate = i_StoreData.Data.SectionURLTemplate;
            if (!sectionURLTemplate.Contains("://"))
            {
                sectionURLTemplate = "jalnerix://" + sectionURLTemplate;
            }

            // The properties are assigned only after all four strings are built, so an exception
            // while building them leaves the earlier values in place.
            BaseURL = baseURL;
            ErrorPageURL = errorPageUrl;
            CategoryURLTemplate = categoryURLTemplate;
            SectionURLTemplate = sectionURLTemplate;
        }

        /// <summary>
        /// Collects the bundled and the installed store versions whose manifests
        /// are compatible with this client, newest version first.
        /// </summary>
        /// <returns></returns>
        private static StoreSettingsData[] obtainFolderLocations()
        {
            // The bundled copy lives in a Store folder beside the entry executable. The installed
            // copies live under the configured versions folder.
            string assemblyLocation = Assembly.GetEntryAssembly().Location;
            string assemblyDir = System.IO.Path.GetDirectoryName(assemblyLocation);
            string bundeledStoreDir = System.IO.Path.Combine(assemblyDir, "Store");

            string installedStoreDir = HelperCommonConfiguration.JalneRixVersionsFolder;

            // Each location supplies at most one candidate: the single version its appstore.json
            // names as active.
            StoreSettingsData bundeledSettings = tryLoadAppstoreJsonFile(bundeledStoreDir);
            StoreSettingsData installedSettings = tryLoadAppstoreJsonFile(installedStoreDir);

            // The manifest is looked up in settingsFolder/ActiveVersion, the same folder
            // tryLoadAppstoreJsonFile assigns as ActiveVersionPath. A location counts only when
            // both its files load.
            StoreManifestStructure bundeledManifest = tryLoadAppstoreManifestJsonFile(bundeledStoreDir, bundeledSettings);
            StoreManifestStructure installedManifest = tryLoadAppstoreManifestJsonFile(installedStoreDir, installedSettings);

            // StoreSettingsData does not override equality, so the keys compare by reference. The
            // bundled and installed entries therefore stay separate even when they name the same
            // version.
            Dictionary<StoreSettingsData, StoreManifestStructure> foundVersions = new Dictionary<StoreSettingsData, StoreManifestStructure>();
            Dictionary<StoreSettingsData, StoreManifestStructure> compatibleVersions = new Dictionary<StoreSettingsData, StoreManifestStructure>();

            if (bundeledSettings != null && bundeledManifest != null)
            {
                foundVersions.Add(bundeledSettings, bundeledManifest);
            }

            if (installedSettings != null && installedManifest != null)
            {
                foundVersions.Add(installedSettings, installedManifest);
            }

            foreach (KeyValuePair<StoreSettingsData, StoreManifestStructure> pair in foundVersions)
            {
                // Keeps only versions whose minimum client version is at most the client version,
                // which matches the version default in IStoreAPI; a missing or malformed version
                // string skips that candidate.
                Version minimumVersion;
                // Version compares unspecified parts as lower than zero. So a minimum of "1.2" is
                // kept by a client of "1.2.0", while a minimum of "1.3" is dropped by it.
                if (Version.TryParse(pair.Value.Metadata.MinimumIxneviaVersion, out minimumVersion) && minimumVersion <= new Version(VersionNumber.VERSION_NUMBER))
                {
                    compatibleVersions.Add(pair.Key, pair.Value);
                }
            }

            List<StoreSettingsData> result = compatibleVersions.Keys.ToList();
            // The comparer reverses CompareTo, so versions 2.1 and 1.9 come out as 2.1 then 1.9;
            // the constructor relies on this order. Equal versions have no set order, since
            // List.Sort is not stable.
            result.Sort((first, second) => second.ActiveVersion.CompareTo(first.ActiveVersion));

            // With a debugger attached, an empty result breaks into it first. It still returns the
            // empty array, which makes the constructor show its error.
            if (result.Count == 0 && Debugger.IsAttached)
            {
                Debugger.Break();
            }

            return result.ToArray();
        }

        /// <summary>
        ///  after active version window is set as valid. save it to the json file.
        /// </summary>
        public void SetCurrentStoreVersionAsValid()
        {
            // Writes to the installed versions folder, even when the loaded version came from the
            // bundled Store folder.
            string path = Path.Combine(HelperCommonConfiguration.JalneRixVersionsFolder, "appstore.json");

            StoreSettingsData currentAppStoreData = null;
            string jsonText;
            if( File.Exists(path) )
            {
                // An unreadable or malformed file is ignored and replaced by a fresh
                // StoreSettingsData below, which drops its old fields.
                try
                {
                    jsonText = File.ReadAllText(path);
                    currentAppStoreData = JsonConvert.DeserializeObject<StoreSettingsData>(jsonText);
                }
                catch(Exception)
                { }
            }
            else
            {
                // When the file is absent its folder may be too, so the folder is created before
                // the write below.
                Directory.CreateDirectory(HelperCommonConfiguration.JalneRixVersionsFolder);
            }

            // The file just read keeps its other fields, such as the watchdog settings.
            currentAppStoreData = currentAppStoreData ?? new StoreSettingsData();
            // Call this only after a successful load, because Version and StoreVersionPath are
            // assigned only then.
            currentAppStoreData.ActiveVersion = Version;
            currentAppStoreData.LastWorkingVersionPath = StoreVersionPath;
            currentAppStoreData.LastWorkingVersion = Version;

            // ActiveVersionPath is marked JsonIgnore, so it is not written. On the next read,
            // tryLoadAppstoreJsonFile rebuilds it from the folder and the version.
            string value = JsonConvert.SerializeObject(currentAppStoreData);
            File.WriteAllText(path, value);
        }

        /// <summary>
        /// Returns null for a missing file, for JSON that does not parse and for a missing
        /// active_version. obtainFolderLocations treats each of these as no candidate at that
        /// location.
        /// </summary>
        private static StoreSettingsData tryLoadAppstoreJsonFile(string settingsFolder)
        {
            string fullPath = System.IO.Path.Combine(settingsFolder, "appstore.json");
                        
            if(!System.IO.File.Exists(fullPath))
            {
                return null;
            }

            string jsonText  = System.IO.File.ReadAllText(fullPath);
            try
            {
                StoreSettingsData appstore = JsonConvert.DeserializeObject<StoreSettingsData>(jsonText);
                if( appstore == null 
                    || appstore.ActiveVersion == null)
                {
                    return null;
                }

                // ActiveVersionPath is never filled from JSON, so this branch always runs. For
                // example, a versions folder with version 1.4.2 gives that folder combined with
                // "1.4.2".
                if(string.IsNullOrEmpty(appstore.ActiveVersionPath))
                {
                    appstore.ActiveVersionPath = System.IO.Path.Combine(settingsFolder, appstore.ActiveVersion.ToString());
                }

                return appstore;
            }
            catch(Exception exc )
            {
                return null;
            }
        }

        /// <summary>
        /// Looks for manifest.json in the folder named after the settings' active version. The
        /// manifest is returned only when it has a meta section with a non-empty version; a parse
        /// error or anything else yields null.
        /// </summary>
        private static StoreManifestStructure tryLoadAppstoreManifestJsonFile(string settingsFolder, StoreSettingsData i_FallbackData)
        {
            // A null settings object is expected here: tryLoadAppstoreJsonFile returns null when
            // its location has no usable appstore.json.
            if(    i_FallbackData == null
                || i_FallbackData.ActiveVersion == null
                || string.IsNullOrEmpty(i_FallbackData.ActiveVersion.ToString()))
            {
                return null;
            }

            string dataManifestFolder = System.IO.Path.Combine(settingsFolder, i_FallbackData.ActiveVersion.ToString());
            string fullPath = System.IO.Path.Combine(dataManifestFolder, "manifest.json");
                        
            if(!System.IO.File.Exists(fullPath))
            {
                return null;
            }

            string jsonText  = System.IO.File.ReadAllText(fullPath);
            try
            {
                StoreManifestStructure appstore = JsonConvert.DeserializeObject<StoreManifestStructure>(jsonText);
                if(   appstore == null 
                    || appstore.Metadata == null 
                    || string.IsNullOrEmpty(appstore.Metadata.Version))
                {
                    return null;
                }
                return appstore;
            }
            catch(Exception exc )
            {
                return null;
            }
        }

    }

    #region json file data structure

    /// <summary>
    /// The shape of manifest.json: a numeric manifest_version, a type string, a meta section and a
    /// data section, mapped by their JsonProperty names.
    /// </summary>
    class StoreManifestStructure        
    {
        [JsonProperty("manifest_version")]
        public Int32    ManifestVersion { get; set; }
        [JsonProperty("type")]
        public String   ExtensionType    { get; set; }
        [JsonProperty("meta")]
        public StoreManifestMetadata Metadata { get; set; }        
        [JsonProperty("data")]
        public WindowStoreViewModelData Data { get; set; }        
    }

    /// <summary>
    /// The meta section. Version must be non-empty for tryLoadAppstoreManifestJsonFile to accept
    /// the manifest, and MinimumIxneviaVersion must parse as a Version for obtainFolderLocations to
    /// keep it.
    /// </summary>
    class StoreManifestMetadata
    {
        [JsonProperty("name")]
        public String   Name    { get; set; }
        [JsonProperty("version")]
        public String   Version    { get; set; }
        [JsonProperty("minimum-ixnevia-version")]
        public String   MinimumIxneviaVersion { get; set; }
        [JsonProperty("author")]
        public String   Author { get; set; }
    }
    /// <summary>
    /// The data section. DefaultValueHandling.Populate fills in each DefaultValue when its key is
    /// absent, so an empty data object still gets the standard URLs, a border of 7 and a timeout of
    /// 5. The properties with private setters are still filled, because they carry JsonProperty.
    /// </summary>
    class WindowStoreViewModelData
    {
        /// <summary>
        /// A border in which the store can be resized. 
        /// currently full square with that size.
        /// </summary>
        [DefaultValue(7), JsonProperty("resize_border_thickness", DefaultValueHandling = DefaultValueHandling.Populate)]
        public int ResizeBorderThickness { get; set; }

        /// <summary>
        /// The base URL for the store window to point to
        /// </summary>
        [DefaultValue("jalnerix://files/index.html"), JsonProperty("startup_file", DefaultValueHandling = DefaultValueHandling.Populate)]
        public string BaseURL { get; set; }
        /// <summary>
        /// The URL template for a section
        /// </summary>
        [DefaultValue("jalnerix://files/index.html#/{section}/"), JsonProperty("section_url_template", DefaultValueHandling = DefaultValueHandling.Populate)]
        public string SectionURLTemplate { get; private set; }
        /// <summary>
        /// The URL template for a category
        /// </summary>
        [DefaultValue("jalnerix://files/index.html#/{section}/{category}/"), JsonProperty("category_url_template", DefaultValueHandling = DefaultValueHandling.Populate)]
        public string CategoryURLTemplate { get; private set; }
         /// <summary>
        /// Overwrites the default URL of the error file
        /// </summary>
        [DefaultValue("jalnerix://files/error.html"), JsonProperty("error_page_file", DefaultValueHandling = DefaultValueHandling.Populate)]
        public string ErrorPageUrl { get; set; }
        /// <summary>
        /// Time in seconds after a message (for example showReloadDock) request was sent for the proxy to consider the dock non responsive 
        /// (but maybe still alive).
        /// </summary>
        [DefaultValue(5), JsonProperty("timeout", DefaultValueHandling = DefaultValueHandling.Populate)]
        public int Timeout { get; set; }

        /// <summary>
        /// This has no default and stays null when the key is absent.
        /// </summary>
        [JsonProperty("externally_connectable")]
        public ExtensionExternallyConnectable ExternallyConnectable { get; set; }
    }
    #endregion

    #region data structure

    /// <summary>
    /// The contents of appstore.json. Both version fields are read and written through
    /// MyVersionJsonConverter.
    /// </summary>
    class StoreSettingsData
    {
        [JsonProperty("active_version"), JsonConverter(typeof(MyVersionJsonConverter))]
        public Version ActiveVersion { get; set; }
        
        /// <summary>
        /// JsonIgnore overrides the JsonProperty name, so this path is neither read nor written;
        /// tryLoadAppstoreJsonFile fills it.
        /// </summary>
        [JsonProperty("active_version_path"), JsonIgnore]
        public string ActiveVersionPath { get; set; }

        [JsonProperty("last_working_version"), JsonConverter(typeof(MyVersionJsonConverter))]
        public Version LastWorkingVersion { get; set; }

        [JsonProperty("last_working_version_path")]
        public string LastWorkingVersionPath { get; set; }

        /// <summary>
        /// A value in seconds. The constructor multiplies it by 1000 and treats 0 or less as unset.
        /// </summary>
        [JsonProperty("dock_watchdog_delay_sec")]
        public int DockWatchDogDelaySec { get; set; }

        /// <summary>
        /// This is read from the key dock_watchdog_timout exactly as spelled here. The value is in
        /// seconds, and 0 or less leaves the constructor's default of 10.
        /// </summary>
        [JsonProperty("dock_watchdog_timout")]
        public int DockWatchDogTimeout { get; set; }
    }
    
    #endregion

    #region contract data structures
    /// <summary>
    /// The form the manifest's externally_connectable section takes. Matches holds the entries of
    /// its matches array.
    /// </summary>
    public class ExtensionExternallyConnectable : IExternallyConnectable
    {
        [JsonProperty("matches")]
        public string[] Matches { get; set; }
    }
    #endregion
}
