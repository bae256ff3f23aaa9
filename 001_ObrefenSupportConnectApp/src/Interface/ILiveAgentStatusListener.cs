/*
 * Contract for an event-handler-shaped callback that receives status notifications.
 */
using System;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface ILiveAgentStatusListener
    {
        void OnStatusListener(object sender, EventArgs e);
    }
}
