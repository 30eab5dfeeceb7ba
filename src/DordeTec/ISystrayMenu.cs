/*
 * Tray menu contract: raises close-and-stop and show-and-activate events and shows balloon tips.
 */
using System;

namespace DordeTec
{
    public interface ISystrayMenu
    {
        event EventHandler CloseAndStopEvent;
        event EventHandler ShowAndActivateEvent;

        void ShowBallonInTray(string ballonTipText);
    }
}
