/*
 * Event data that carries a text Message for an ad interaction event.
 */
using System;

namespace InMobiAds.Api {
	public class AdInteractionEventArgs : System.EventArgs {
		public string Message { get; set; }

	}
}
