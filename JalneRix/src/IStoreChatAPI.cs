/*
 * Declares the chat calls for the store GUI: one with no result, one that answers through a
 * callback, and three chat events.
 */
using ODKv2API;
using IxneVia.BL.Interfaces.ODKv2;
using System;

namespace JalneRix
{
    public interface IStoreChatAPI
    {
        void openChatWindow();
        void getUnreadMessagesCount(JSFunctionDescriptor callback);

        event EventHandler onUnreadMessagesCountChanged;
        event EventHandler onNewMessageArrived;
        event EventHandler onChatConnectionStateChanged;
    }
}
