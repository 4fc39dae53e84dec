/*
 * Event data holding a whole-number percentage, given directly or computed from current and total;
 * for example, 1 of 3 gives Math.Round(33.33), which is 33.
 */
using System;
namespace PridaDex {
	public class ProgressBarEventArgs : EventArgs {
		private readonly int percentage;
		public ProgressBarEventArgs(int percentage) {
			this.percentage = percentage;
		}
		public ProgressBarEventArgs(int current, int total)
			: this((int)Math.Round(100.0 * ((1.0 * current) / total))) {
		}

		public int Percentage {
			get { return this.percentage; }
		}
	}
}
