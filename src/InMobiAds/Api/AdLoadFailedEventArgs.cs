/*
 * Event data for a failed ad load, with the error given as text.
 */
using System;

namespace InMobiAds.Api {
	public class AdLoadFailedEventArgs : System.EventArgs {
		public string Error { get; set; }

	}
}
