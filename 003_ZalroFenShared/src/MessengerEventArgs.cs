/*
 * Event argument classes for messenger events. Each carries the MessengerClient that raised the
 * event plus a fixed set of values. The shared base stores the sender. Every derived class copies
 * its constructor arguments into private fields and exposes them only through getters.
 */
using System;
using System.Collections.Generic;

namespace ZalroFen.Shared
{
    /// <summary>
    /// Abstract, so only the derived kinds can be constructed; the sender is stored as given, with
    /// no null check.
    /// </summary>
    public abstract class MessengerEventArgs : EventArgs
    {
        private MessengerClient _sender;

        public MessengerEventArgs(MessengerClient sender)
        {
            _sender = sender;
        }

        public MessengerClient Sender { get { return _sender; } }
    }

    public class MessageEventArgs : MessengerEventArgs
    {
        private Message _message;
        
        public MessageEventArgs(MessengerClient sender, Message message) : base(sender)
        {
            _message = message;
        }

        public Message Message { get { return _message; } }
    }

    public class ViewConeEventArgs : MessengerEventArgs
    { 
        /// <summary>
        /// Holds a point (x, y, z), a direction (dx, dy, dz) and a field-of-view angle, all stored
        /// exactly as passed, with no normalising of the direction.
        /// </summary>
        private double _x, _y, _z, _dx, _dy, _dz, _fovAngle;

        public ViewConeEventArgs(MessengerClient sender, double x, double y, double z, double dx, double dy, double dz, double fovAngle)
            : base(sender)
        {
            _x = x;
            _y = y;
            _z = z;
            _dx = dx;
            _dy = dy;
            _dz = dz;
            _fovAngle = fovAngle;
        }

        public double x { get { return _x; } }
        public double y { get { return _y; } }
        public double z { get { return _z; } }
        public double dx { get { return _dx; } }
        public double dy { get { return _dy; } }
        public double dz { get { return _dz; } }
        public double FOVAngle { get { return _fovAngle; } }
    }

    public class LayerEventArgs : MessengerEventArgs
    {
        private uint _layerID;
        private bool _visible;

        public LayerEventArgs(MessengerClient sender, uint layerID, bool visible) : base(sender)
        {
            _layerID = layerID;
            _visible = visible;
        }

        public uint LayerID { get { return _layerID; } }
        public bool Visible { get { return _visible; } }
    }

    public class ReloadFeaturesEventArgs : MessengerEventArgs
    {
        private uint _layerID;
        private List<uint> _oids;

        public ReloadFeaturesEventArgs(MessengerClient sender, uint layerID, IList<uint> oids)
            : base(sender)
        {
            _layerID = layerID;
            // Copies the ids into a new list, so later changes to the caller's list do not reach
            // this event; a null list makes the List constructor throw.
            _oids = new List<uint>(oids);
        }

        public uint LayerID { get { return _layerID; } }
        /// <summary>
        /// Returns the internal copy itself, so a handler that edits it changes what any later
        /// handler of the same event sees.
        /// </summary>
        public IList<uint> OIDs { get { return _oids; } }
    }

    public class MapEventArgs : MessengerEventArgs
    {
        private uint _mapID;

        public MapEventArgs(MessengerClient sender, uint mapID) : base(sender)
        {
            _mapID = mapID;
        }

        public uint MapID { get { return _mapID; } }
    }

    public class SettingEventArgs : MessengerEventArgs
    {
        private string _name;
        private string _value;

        public SettingEventArgs(MessengerClient sender, string settingName, string settingValue)
            : base(sender)
        {
            _name = settingName;
            _value = settingValue;
        }

        public string SettingName { get { return _name; } }
        public string Value { get { return _value; } }
    }
}
