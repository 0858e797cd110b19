/*
 * Login calls to the dock: current and last user, login, logout, session reports and the profile
 * editor; login, logout and notifyActiveLoginSession default callbackId to 0.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IDockLoginAPI
    {
        void getCurrentUser(long callbackId);
        void getLastLoggedInUserId(long callbackId);
        void login(string usernameOrEmail, string password, long callbackId = 0);
        void logout(long callbackId = 0);
        void notifyActiveLoginSession(string login, string username, string encryptedPassword, string token, long callbackId = 0);
        void openProfileEditor();
    }
}
