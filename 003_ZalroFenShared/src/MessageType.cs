using System;
using System.Net.Sockets;

namespace ZalroFen.Shared
{
    #region Message Class

    public enum MessageType
    {
        /// <summary>
        /// Values start at 1 and are positional, so the wire numbers depend on this order;
        /// inserting or reordering members changes the numbers of every following type.
        /// </summary>
        KeepAlive = 1,
        KeepAliveAck,
        Disconnect,
        LayerChanged,
        ActiveMapChanged,
        ViewConeChanged,
        SettingChanged,
        ViewConeAck,
        Connect,
        SelectionChanged,
        ReloadFeatures,         // signal that the specified OIDs should be "redawn" to the current geometry

        // IMPORTANT: Any Add'l messages should be added here, so as not to conflict
        // with legacy message type definitions!

        // New with v3.5.2 - messages for cross-talk between hypercam and S3D instances on the same machine/pipe server
        QuerySceneID,           // message: "who are you?"
        SceneID,                // message: my scene ID (Guid as a string)



    }



    #endregion  // Message Class
}
