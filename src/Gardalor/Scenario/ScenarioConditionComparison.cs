namespace Gardalor.Scenario
{
	/// <summary>
	/// How a scenario condition compares the event's field with its value; the REST layer sends it by name
	/// (RestScenarioCondition.Comparison, Equal when the request names none). Equal is the only comparison its
	/// callers name.
	/// </summary>
	public enum ScenarioConditionComparison
	{
		Equal
	}
}
