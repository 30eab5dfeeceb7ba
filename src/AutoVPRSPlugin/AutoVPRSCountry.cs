/*
 * Turns a country's recognition-template numbers into load strings derived from its DLL name.
 * GetLoadTemplateStrings checks for templates and a matching DllName, logging an error and
 * returning an empty sequence if either is missing. It then passes the dotted prefix to
 * CreateLoadTemplateStrings, which merges consecutive numbers into ranges.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PlateRecognition.Common;
using System.Linq;

namespace AutoVPRSPlugin
{
	[Serializable]
	[GardalorSerializable]
	public class AutoVPRSCountry
	{
		public List<int> AutoTemplates = new List<int>();
		public int FeatureId;
		public string DllName;

		public IEnumerable<string> GetLoadTemplateStrings()
		{
			if (!AutoTemplates.Any())
			{
				PlateRecognitionCommon.Logger.LogError($@"Error on {nameof(GetLoadTemplateStrings)}. Country has not any templates. DllName: {DllName}");
				return Enumerable.Empty<string>();
			}

			// The captured part sits between "vpwi-" and ".dll", and its hyphens become dots, so
			// "vpwi-ab-cd.dll" gives the prefix "ab.cd".
			Match match = Regex.Match(DllName, @"vpwi-(?<rawPrefixTemplateName>[\w-]+).dll");

			if (!match.Success)
			{
				PlateRecognitionCommon.Logger.LogError($@"Error on {nameof(GetLoadTemplateStrings)}. Country DllName don't match on regex. DllName: {DllName}");
				return Enumerable.Empty<string>();
			}

			string prefixTemplateName = match.Groups[@"rawPrefixTemplateName"].Value.Replace('-', '.');
			return CreateLoadTemplateStrings(prefixTemplateName);
		}

		/// <summary>
		/// Expects at least one template, which the caller's Any() check ensures; sorts a copy so
		/// AutoTemplates keeps its order.
		/// </summary>
		private List<string> CreateLoadTemplateStrings(string prefixTemplateName)
		{
			var templateNumbers = new List<int>(AutoTemplates);
			templateNumbers.Sort();
			var templateParams = new List<string>();

			int currentStartTemplate = templateNumbers[0];
			int previousTemplate = templateNumbers[0];

			for (int current = 1; current < templateNumbers.Count; current++)
			{
				int currentTemplate = templateNumbers[current];

				// A gap ends the current run. For example, 3,4,5,9 closes [3-5] when 9 arrives,
				// and the final run is emitted after the loop.
				if (previousTemplate != currentTemplate - 1)
				{
					string templateParam = CreateLoadTemplateString(prefixTemplateName, currentStartTemplate, previousTemplate);
					templateParams.Add(templateParam);
					currentStartTemplate = currentTemplate;
				}

				previousTemplate = currentTemplate;
			}

			int lastTemplate = templateNumbers.Last();
			string lastTemplateParam = CreateLoadTemplateString(prefixTemplateName, currentStartTemplate, lastTemplate);
			templateParams.Add(lastTemplateParam);

			return templateParams;
		}

		/// <summary>
		/// A range of length one is written without brackets, so 9 with prefix "ab" gives "ab.9",
		/// while 3 to 5 gives "ab.[3-5]".
		/// </summary>
		private string CreateLoadTemplateString(string prefixTemplateName, int currentStartTemplate, int previousTemplate)
		{
			if (currentStartTemplate != previousTemplate)
				return $@"{prefixTemplateName}.[{currentStartTemplate}-{previousTemplate}]";

			return $@"{prefixTemplateName}.{currentStartTemplate}";
		}
	}
}
