// Replaces Rewired's HardwareJoystickMap (Rewired.Data.Mapping): the description of a gamepad model.
using System;
using UnityEngine;

namespace Rewired.Data.Mapping
{
    /// <summary>
    /// A gamepad model, as an asset: its product GUID and name.
    /// </summary>
    public class HardwareJoystickMap : ScriptableObject
    {
        /// <summary>The model's GUID.</summary>
        public Guid Guid { get; set; }

        /// <summary>The model's display name.</summary>
        public string ControllerName { get; set; }
    }
}
