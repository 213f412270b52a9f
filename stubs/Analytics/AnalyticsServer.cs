// Stand-in for the analytics back end: it records each event it is sent, with its parameters.
using System.Collections.Generic;
using UnityEngine;

namespace AnalyticsService
{
	public sealed class AnalyticsEvent
	{
		public string Name { get; internal set; }
		public Dictionary<string, object> Parameters { get; internal set; }
		public override string ToString() { return Name; }
	}

	public static class AnalyticsServer
	{
		static AnalyticsServer() { UnityHost.Resetting += Events.Clear; }

		public static readonly List<AnalyticsEvent> Events = new List<AnalyticsEvent>();

		public static void Send(string name, Dictionary<string, object> parameters)
		{
			Events.Add(new AnalyticsEvent { Name = name, Parameters = parameters != null ? new Dictionary<string, object>(parameters) : new Dictionary<string, object>() });
		}
	}
}
