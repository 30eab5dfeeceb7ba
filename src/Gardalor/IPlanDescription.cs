using System;
using System.IO;

namespace Gardalor
{
    /// <summary>A plan of the configuration as the plug-ins read it.</summary>
    public interface IPlanDescription
    {
        string Name { get; }

        Guid ImageId { get; }

        /// <summary>The configuration's plan (Gardalor.Config.Plan).</summary>
        object GetSource();

        /// <summary>The file of the plan's picture on this machine.</summary>
        string GetFullPathToImage();
    }

    /// <summary>
    /// A configuration plan for the plug-ins. The plan has no name of its own: its id names it. Its picture is the file
    /// named by its image id in the "Plans" folder of the given data folder.
    /// </summary>
    public sealed class PlanDescription : IPlanDescription
    {
        private readonly Gardalor.Config.Plan _plan;
        private readonly string _dataFolder;

        public PlanDescription(Gardalor.Config.Plan plan, string dataFolder)
        {
            _plan = plan;
            _dataFolder = dataFolder;
        }

        public string Name => _plan.Id.ToString();

        public Guid ImageId => _plan.ImageId;

        public object GetSource() => _plan;

        public string GetFullPathToImage() => Path.Combine(_dataFolder, "Plans", _plan.ImageId.ToString());
    }
}
