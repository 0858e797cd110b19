/*
 * Lets the page query and change the signed-in user. Most calls check the connection state,
 * register the JavaScript callback to get an id, and pass that id to the dock's login API. When
 * the connection is not up, getLastLoggedInUserId reads the saved account settings file itself and
 * answers the callback directly.
 */
using System;
using System.Xml;
using IxneVia.BL.Interfaces.Web;
using IxneVia.BL.Interfaces.Service;

namespace JalneRix
{
  class StoreLoginAPI : ODKv2APILocalHelper, IStoreLoginAPI
  {
    public StoreLoginAPI(IBrowserView i_BrowserView)
      : base(i_BrowserView)
    {
    }

    protected override string Name { get { return "login"; } }

    #region IStoreLoginAPI implementation

    public void getCurrentUser(ODKv2API.JSFunctionDescriptor callback)
    {
      // Passes this method and its arguments to CheckConnectionState, and calls the dock only when
      // that returns true; the other methods follow the same pattern.
      if (CheckConnectionState(new Action<ODKv2API.JSFunctionDescriptor>(getCurrentUser), callback))
      {
        long callBackId = AddCallback(callback);
        (DockApi as IDockLoginAPI).getCurrentUser(callBackId);
      }
    }

    public void getLastLoggedInUserId(ODKv2API.JSFunctionDescriptor callback)
    {
      // Disconnected path: the answer comes from the local settings file rather than from the
      // dock.
      if (ConnectionState != eConnectionState.Connected)
      {
        string path = Utils.getSettingsFilePath("SettingsPageAccounts.xml", callback);
        // When no path comes back, it returns without invoking the callback here; the callback was
        // already handed to getSettingsFilePath.
        if (path == null)
        {
          return;
        }
        XmlDocument doc = new XmlDocument();
        // With no resolver set, loading does not fetch external DTDs or entities that the file
        // references.
        doc.XmlResolver = null;
        doc.Load(path);
        string user = StoreAPI.GetXmlNodeValue(doc, "LoginUser_IxneviaChatService");
        string email = StoreAPI.GetXmlNodeValue(doc, "LoginUsernameOrEmail_IxneviaChatService");
        string encryptedPasswordMd5 = null;
        bool autoLogin = false;
        bool userDidSignOut = false;
        // Auto-login, password hash and sign-out flags are read only when a user entry exists;
        // otherwise they stay null or false.
        if (user != null)
        {
          string autoLoginString = StoreAPI.GetXmlNodeValue(doc, "AutoLogin_IxneviaChatService");
          if (autoLoginString != null)
          {
            // A value that TryParse cannot read leaves autoLogin false, so "yes" gives false while
            // "True" gives true.
            Boolean.TryParse(autoLoginString, out autoLogin);
          }

          string encryptedPasswordFromFile = StoreAPI.GetXmlNodeValue(doc, "Credentials_IxneviaChatEncryptedPassword");
          if (encryptedPasswordFromFile != null)
          {
            // The stored password is decrypted and handed back only as the MD5HashUTF8 result of
            // its text.
            string cPassword = IxneVia.Client.CommonUtils.DESHelper.Decrypt(encryptedPasswordFromFile);
            encryptedPasswordMd5 = IxneVia.Client.CommonUtils.SharedFramework.Utils.MD5HashUTF8(cPassword);
          }

          string didToSignOutString = StoreAPI.GetXmlNodeValue(doc, "DidSignOut_IxneviaChatService");
          if (didToSignOutString != null)
          {
            Boolean.TryParse(didToSignOutString, out userDidSignOut);
          }
        }

        // This path always reports success; with no user entry, for example, user and
        // encryptedPasswordMd5 are null and autoLogin and userDidSignOut are false.
        callback.Invoke(new { status="success", email=email, user=user, encryptedPasswordMd5 = encryptedPasswordMd5, autoLogin = autoLogin, userDidSignOut = userDidSignOut });
      }
      else
      {
        long cbId = AddCallback(callback);
        (DockApi as IDockLoginAPI).getLastLoggedInUserId(cbId);
      }
    }

    public void login(string usernameOrEmail, string password, ODKv2API.JSFunctionDescriptor callback)
    {
      // The callback appears twice: once as the callback for CheckConnectionState and once among
      // the action's own arguments.
      if (CheckConnectionState(new Action<string, string, ODKv2API.JSFunctionDescriptor>(login), callback, usernameOrEmail, password, callback))
      {
        long callBackId = AddCallback(callback);
        (DockApi as IDockLoginAPI).login(usernameOrEmail, password, callBackId);
      }
    }

    public void logout(ODKv2API.JSFunctionDescriptor callback)
    {
      if (CheckConnectionState(new Action<ODKv2API.JSFunctionDescriptor>(logout), callback))
      {
        long callBackId = AddCallback(callback);
        (DockApi as IDockLoginAPI).logout(callBackId);
      }
    }

    public void notifyActiveLoginSession(string login, string username, string encryptedPassword, string token, ODKv2API.JSFunctionDescriptor callback = null)
    {
      if (CheckConnectionState(new Action<string, string, string, string, ODKv2API.JSFunctionDescriptor>(notifyActiveLoginSession), callback, login, username, encryptedPassword, token, callback))
      {
        long callBackId = AddCallback(callback);
        (DockApi as IDockLoginAPI).notifyActiveLoginSession(login, username, encryptedPassword, token, callBackId);
      }
    }
    
    public void openProfileEditor()
    {
      // Takes no callback: the dock is told to open the editor and nothing is reported back.
      if (CheckConnectionState(new Action(openProfileEditor)))
      {
        (DockApi as IDockLoginAPI).openProfileEditor();
      }
    }

    public event EventHandler onLoginStateChanged;
    public event EventHandler onUserProfileChanged;
    #endregion
  }
}
