/*
 * Keeps the store window's size, location and state, plus a JSON configuration string, in an XML
 * file in the Store subfolder of the app data folder. StoreSettings reads that file one element at
 * a time in Load and rewrites the whole file in Save. Utils holds one shared instance, loaded the
 * first time it is read, and a save wrapper that logs failures. Reading the folder path creates
 * the folder. If the file cannot be read, the error is logged, the file is deleted and the
 * exception is saved; values read before the failure stay set and the rest keep their defaults.
 */
using System;
using System.Windows;
using System.Xml;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using System.IO;
using TalneLia;

namespace JalneRix
{
  [Serializable]
  public class StoreSettings
  {
    private static readonly ILogger s_Logger = LogHelper.GetLogger();
    public Size WindowSize { get; set; }
    public Point WindowLocation { get; set; }
    public WindowState WindowState { get; set; }
    public string ConfigParametersJson { get; set; }


    /// <summary>
    /// When no file exists, every property keeps its default: a size and location of 0,
    /// WindowState.Normal, and a null ConfigParametersJson.
    /// </summary>
    public void Load()
    {
      string filePath = Utils.StoreSettingsFilePath;
      try
      {
        if (File.Exists(filePath))
        {
          XmlDocument xmlDoc = new XmlDocument();
          xmlDoc.Load(filePath);
          XmlElement root = xmlDoc.DocumentElement;

          loadWindowSize(root);
          loadWindowLocation(root);
          loadWindowState(root);
          loadConfigParams(root);
        }
      }
      catch (Exception ex)
      {
        s_Logger.LogError(string.Format("Could not open store settings file in {0}, reason: {1}", filePath, ex));
        s_Logger.LogError("Attempting to delete it...");
        // Deleting the unreadable file means the next Load starts from defaults and the next Save
        // writes a new file.
        File.Delete(filePath);
        IxneVia.Client.CommonUtils.Logging.CrashExceptionsHandler.SaveException(ex, "Store", VersionNumber.VERSION_NUMBER);
      }
    }

    /// <summary>
    /// Width and Height must both be present for the size to change. Text that does not parse
    /// becomes 0, so a Width of abc with a Height of 600 gives 0 by 600. Parsing uses the current
    /// culture, as does ToString in Save.
    /// </summary>
    private void loadWindowSize(XmlElement root)
    {
      XmlElement windowSizeWidthElem = root.SelectSingleNode("WindowSize/Width") as XmlElement;
      XmlElement windowSizeHeightElem = root.SelectSingleNode("WindowSize/Height") as XmlElement;
      if (windowSizeWidthElem != null && windowSizeHeightElem != null)
      {
        double width = 0;
        double.TryParse(windowSizeWidthElem.InnerText, out width);
        double height = 0;
        double.TryParse(windowSizeHeightElem.InnerText, out height);
        WindowSize = new Size(width, height);
      }
    }

    /// <summary>
    /// The same rule as for size applies: X and Y must both be present, and text that does not
    /// parse becomes 0.
    /// </summary>
    private void loadWindowLocation(XmlElement root)
    {
      XmlElement windowLocationXElem = root.SelectSingleNode("WindowLocation/X") as XmlElement;
      XmlElement windowLocationYElem = root.SelectSingleNode("WindowLocation/Y") as XmlElement;
      if (windowLocationXElem != null && windowLocationYElem != null)
      {
        double x = 0;
        double.TryParse(windowLocationXElem.InnerText, out x);
        double y = 0;
        double.TryParse(windowLocationYElem.InnerText, out y);
        WindowLocation = new Point(x, y);
      }
    }

    private void loadWindowState(XmlElement root)
    {
      XmlElement windowStateElem = root.SelectSingleNode("WindowState") as XmlElement;
      if (windowStateElem != null)
      {
        try
        {
          // Enum.Parse accepts a member name such as Maximized, or a number. Any other text is
          // dropped by the empty catch, and the previous state is kept.
          WindowState = (WindowState)Enum.Parse(typeof(WindowState), windowStateElem.InnerText);
        }
        catch
        {

        }
      }
    }

    private void loadConfigParams(XmlElement root)
    {
      XmlElement configParamsElem = root.SelectSingleNode("ConfigParametersJson") as XmlElement;
      if (configParamsElem != null)
      {
        // An empty element gives an empty string rather than null, so Save writes the element
        // back.
        ConfigParametersJson = configParamsElem.InnerText;
      }
    }

    /// <summary>
    /// Builds a new document and overwrites the file. Exceptions are not caught here;
    /// Utils.SaveStoreSettings catches them.
    /// </summary>
    public void Save()
    {
      string filePath = Utils.StoreSettingsFilePath;
      XmlDocument xmlDoc = new XmlDocument();
      xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));
      XmlElement root = xmlDoc.CreateElement("StoreSettings");
      xmlDoc.AppendChild(root);

      saveWindowSize(xmlDoc, root);
      saveWindowLocation(xmlDoc, root);
      saveWindowState(xmlDoc, root);
      saveConfigParams(xmlDoc, root);

      // The element paths written here are the same ones the load methods select, so a saved file
      // loads back to the same values.
      xmlDoc.Save(filePath);
    }

    private void saveWindowSize(XmlDocument xmlDoc, XmlElement root)
    {
      XmlElement windowSizeElem = xmlDoc.CreateElement("WindowSize");

      XmlElement widthElem = xmlDoc.CreateElement("Width");
      widthElem.InnerText = WindowSize.Width.ToString();
      windowSizeElem.AppendChild(widthElem);

      XmlElement heightElem = xmlDoc.CreateElement("Height");
      heightElem.InnerText = WindowSize.Height.ToString();
      windowSizeElem.AppendChild(heightElem);

      root.AppendChild(windowSizeElem);
    }

    private void saveWindowLocation(XmlDocument xmlDoc, XmlElement root)
    {
      XmlElement windowLocationElem = xmlDoc.CreateElement("WindowLocation");

      XmlElement xElem = xmlDoc.CreateElement("X");
      xElem.InnerText = WindowLocation.X.ToString();
      windowLocationElem.AppendChild(xElem);

      XmlElement yElem = xmlDoc.CreateElement("Y");
      yElem.InnerText = WindowLocation.Y.ToString();
      windowLocationElem.AppendChild(yElem);

      root.AppendChild(windowLocationElem);
    }

    private void saveWindowState(XmlDocument xmlDoc, XmlElement root)
    {
      XmlElement windowStateElem = xmlDoc.CreateElement("WindowState");
      // Writes the enum member name, which loadWindowState parses back.
      windowStateElem.InnerText = WindowState.ToString();
      root.AppendChild(windowStateElem);
    }

    private void saveConfigParams(XmlDocument xmlDoc, XmlElement root)
    {
      // A null string writes no element, and loading a file without that element leaves the
      // property null.
      if (ConfigParametersJson != null)
      {
        XmlElement configParamsElem = xmlDoc.CreateElement("ConfigParametersJson");
        configParamsElem.InnerText = ConfigParametersJson;
        root.AppendChild(configParamsElem);
      }
    }
  }

  static partial class Utils
  {
    private static readonly ILogger s_Logger = LogHelper.GetLogger();
    private static StoreSettings s_StoreSettings;
    /// <summary>
    /// Each read creates the folder if it is missing, so the file path built from it always has an
    /// existing parent folder.
    /// </summary>
    public static string StoreSettingsFolder
    {
      get
      {
        string storeSettingsFolder = Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "Store");
        if (!Directory.Exists(storeSettingsFolder))
        {
          Directory.CreateDirectory(storeSettingsFolder);
        }

        return storeSettingsFolder;
      }
    }

    public static string StoreSettingsFilePath
    {
      get
      {
        return Path.Combine(StoreSettingsFolder, "Settings.xml");
      }
    }

    /// <summary>
    /// The first read creates and loads the instance; later reads return that same object, and
    /// SaveStoreSettings saves it.
    /// </summary>
    public static StoreSettings StoreSettings
    {
      get
      {
        if (s_StoreSettings == null)
        {
          s_StoreSettings = new StoreSettings();
          s_StoreSettings.Load();
        }

        return s_StoreSettings;
      }
    }

    /// <summary>
    /// Because this goes through the StoreSettings property, saving before any read first loads the
    /// file and then writes those values back.
    /// </summary>
    public static void SaveStoreSettings()
    {
      try
      {
        StoreSettings.Save();
      }
      catch (Exception e)
      {
        s_Logger.LogError("Failed when trying to save store settings: " + e);
      }
    }

    /// <summary>
    /// Returns the full path of pageFileName inside the Settings folder. If the folder or the file
    /// is missing, it invokes the callback with an error object and returns null, so callers must
    /// check for null.
    /// </summary>
    public static string getSettingsFilePath(string pageFileName, ODKv2API.JSFunctionDescriptor callback)
    {
      string settingsFolder = Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "Settings");
      if (!Directory.Exists(settingsFolder))
      {
        callback.Invoke(new[] { new { error = "__ERR_NoSettingsFolder__" } });
        return null;
      }

      string pageSettingsFilePath = Path.Combine(settingsFolder, pageFileName);
      if (!File.Exists(pageSettingsFilePath))
      {
        callback.Invoke(new[] { new { error = "__ERR_NoSettingsFile__" } });
        return null;
      }

      return pageSettingsFilePath;
    }
  }
}
