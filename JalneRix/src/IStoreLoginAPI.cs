/*
 * Declares the login calls for the store GUI. Results come back through a JSFunctionDescriptor
 * callback, which login, notifyActiveLoginSession and logout may leave out, and two events report
 * login and profile changes.
 */
using ODKv2API;
using System;

namespace JalneRix
{
    public interface IStoreLoginAPI
    {
        void getCurrentUser(JSFunctionDescriptor callback);
        void getLastLoggedInUserId(JSFunctionDescriptor callback);
        void login(String usernameOrEmail, String password, JSFunctionDescriptor callback = null);
        void notifyActiveLoginSession(String login, String username, String encryptedPassword, String token, JSFunctionDescriptor callback = null);
        void logout(JSFunctionDescriptor callback = null);
        void openProfileEditor();

        event EventHandler onLoginStateChanged;
        event EventHandler onUserProfileChanged;
    }
}
