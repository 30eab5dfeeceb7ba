/*
 * Plain data holders for configuration: a bundle of config, employees and access areas; an update
 * record serialized with the member names "archive" and "version"; and a service holding the
 * config directory and version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using BeltaNoConfiguration;
using BeltaNoLib.Common;
using MiteNo.lib;
using AcsEmployee = CalraTec.AcsEmployee;

namespace MiteNo
{
    public class ConfigInfoContainer
    {
        public ConfigInfo Config;
        public List<AcsEmployee> Employees;
        public List<Level> AccessAreas;
    }

    [DataContract(Namespace = "")]
    public class ConfigUpdate
    {
        [DataMember(Name = "archive")]
        public string ArchivePath;

        [DataMember(Name = "version")]
        public string Version;
    }

    public class ConfigService
    {
        public const string CHECKSUM_FILE_NAME = "checksum";
        public string ConfigDirectory;
        /// <summary>
        /// Recomputed on each read, so "/data" gives "/data/config.json"; ConfigDirectory must be
        /// set first, since Path.Combine throws on null.
        /// </summary>
        public string ConfigPath => Path.Combine(ConfigDirectory, "config.json");
        public string ConfigVersion;
    }
}
