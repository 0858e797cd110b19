/*
 * Chat calls to the dock: open the chat window, ask the unread count.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IDockChatAPI
    {
        void openChatWindow();
        void getUnreadMessagesCount(long callbackId);
    }
}
