/*
 * Login answers and events from the dock to the store. getCurrentUser, login and logout each
 * answer their callbackId with a success or an error call; getLastLoggedInUserId answers with one
 * call carrying the saved login, hash and the autoLogin and didSignOut flags. onLoginStateChanged
 * and onUserProfileChanged report changes not tied to a request.
 */
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.Service
{
    public interface IStoreLoginCallbackAPI
    {
        void getCurrentUserSuccessCallback(long callbackId, string username, string passwordHash, string token);
        void getCurrentUserErrorCallback(long callbackId, string errorMsg);
        void loginSuccessCallback(long callbackId, string username, string token);
        void getLastLoggedInUserIdCallback(long callbackId, string login, string username, string passwordHash, bool autoLogin, bool didSignOut);
        void loginErrorCallback(long callbackId, string username, string errorMsg);
        void logoutSuccessCallback(long callbackId, string username);
        void logoutErrorCallback(long callbackId, string username, string errorMsg);
        void onLoginStateChanged(string status, eCSConnectionStatus connectionStatus, string userId, string token);
        void onUserProfileChanged();
    }
}
