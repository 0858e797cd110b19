/*
 * Chat answers and events from the dock to the store: the unread count for a request as success or
 * error by callbackId, then count changes, new messages and connection state.
 */
using System;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.Service
{
    public interface IStoreChatCallbackAPI
    {
        void getUnreadMessagesCountSuccessCallback(long callbackId, int count);
        void getUnreadMessagesCountErrorCallback(long callbackId, string errorMsg);
        void onUnreadMessagesCountChanged(int count);
        void onNewMessageArrived(string text, DateTime time, string userDisplayName, string userId, string serviceName);
        void onChatConnectionStateChanged(eCSConnectionStatus connectionStatus);
    }
}
