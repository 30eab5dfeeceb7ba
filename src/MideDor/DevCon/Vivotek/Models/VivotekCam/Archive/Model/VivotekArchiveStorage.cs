/*
 * Maps the archive XML: a stormgr root element whose root child holds repeated slices elements,
 * each read as a VivotekArchiveFragment.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MideDor.DevCon.Vivotek.Models.VivotekCam.Archive.Model
{
	[XmlRoot("stormgr")]
	[System.Serializable()]
	public class VivotekArchiveStorage
	{
		[XmlArray("root")]
		[XmlArrayItem("slices", typeof(VivotekArchiveFragment))]
		public List<VivotekArchiveFragment> ArchiveFragments { get; set; }		
	}
}
