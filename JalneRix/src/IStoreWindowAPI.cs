/*
 * Declares the window controls the store GUI can call. Only getWindowRestoreState answers, through
 * a callback, and dragResize takes the eWindowDragEdge to resize from.
 */
using ODKv2API;
using System;
using IxneVia.BL.Interfaces.Enums;

namespace JalneRix
{
    public interface IStoreWindowAPI
    {
        void minimize();
        void maximize();
        void restore();
        void close();
        void dragMove();
        void dragResize(eWindowDragEdge i_Edge);
        void hide();
        void show();

        void getWindowRestoreState(JSFunctionDescriptor callback);

        event EventHandler onWindowStateChanged;
    }
}
