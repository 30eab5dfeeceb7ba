/*
 * Holds three on/off switches, for contours, the counting line and trajectories, in a class marked
 * serializable.
 */
using System;

using PeopleCounting3D.Client;

namespace PeopleCounting3D.Client {
    /// <summary>
    /// Both serialization attributes apply to the three private bool fields behind the properties.
    /// </summary>
    [Serializable, GardalorSerializable]
    sealed class VisualizerParams {
        #region  [Fields]
        bool _showContours;
        bool _showLine;
        bool _showTrajectories;
        #endregion [Fields]
        #region [Properties]
        public bool ShowTrajectories { get { return _showTrajectories; } set { _showTrajectories = value; } }
        public bool ShowContours { get { return _showContours; } set { _showContours = value; } }
        public bool ShowLine { get { return _showLine; } set { _showLine = value; } }
        #endregion
    }
}
