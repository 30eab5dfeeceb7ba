/*
 * Serializable template record holding a template number and its image data or path.
 */
using System;

namespace AutoVPRSPlugin
{
	[Serializable]
	[GardalorSerializable]
	public class VitAutoTemplate
	{
		public int TemplateNumber { get; set; }
		public byte[] TemplateImage { get; set; }
		public string TemplateImagePath { get; set; }
	}
}
