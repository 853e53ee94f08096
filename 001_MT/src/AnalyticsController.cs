/*
 * Forwards each Event message to Unity Analytics as a custom event with its name and parameter
 * dictionary, after setting the analytics user ID to the device's unique identifier on
 * registration.
 */
using System.Collections.Generic;
using UnityEngine;
using Melvezo;

public class AnalyticsController : Module
{
    public class Event : MessageBase
    {
        public string Name;
        public Dictionary<string, object> Params = new Dictionary<string, object>();
    }

    // invoked by GameSystem.cs
    public override void OnRegistered()
    {
        UnityEngine.Analytics.Analytics.SetUserId(SystemInfo.deviceUniqueIdentifier);
    }

    [Handler]
    void Handler(Event msg)
    {
        UnityEngine.Analytics.Analytics.CustomEvent(msg.Name, msg.Params);
    }
}
