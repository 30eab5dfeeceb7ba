using System;

namespace Gardalor.Scenario
{
	/// <summary>
	/// A condition of a scenario action on one field of the event (the field's number in the event's
	/// EventDescription.FieldsDescription): the field compared with the value (an enum field's value kept as its number).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ScenarioCondition
	{
		public int FieldOrderNum { get; set; }

		public ScenarioConditionComparison Comparison { get; set; }

		public object Value { get; set; }
	}

	/// <summary>Which comparisons a field of an event can be tested with.</summary>
	public class ScenarioConditionComparisonProvider
	{
		/// <summary>Equality holds for a field of every type (the one comparison there is).</summary>
		public bool IsComparisonAvailable(ScenarioConditionComparison comparison, Gardalor.RealTimeFrameProviding.EventFieldDescription field)
		{
			return comparison == ScenarioConditionComparison.Equal && field != null;
		}
	}
}
