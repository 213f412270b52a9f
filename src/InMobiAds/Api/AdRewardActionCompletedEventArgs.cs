/*
 * Event data for a completed reward action, with the rewards given as a string.
 */
using System;

namespace InMobiAds.Api {
	public class AdRewardActionCompletedEventArgs : System.EventArgs {
		public string Rewards { get; set; }

	}
}
