namespace Silhouette.Common.Util {
	using System;

	/// <summary>
	/// Provides an implementation of <see cref="IDisposable"/> that simply invokes
	/// a given <see cref="Action"/>.
	/// </summary>
	/// <remarks>
	/// Useful for simple scoped actions, like scoping log appender to a block of code.
	/// </remarks>
	public sealed class DisposableAction: IDisposable {
		/// <summary>
		/// Never null-checked, so a null action is accepted and turns Dispose into a no-op.
		/// </summary>
		private readonly Action action;

		/// <summary>
		/// Initializes this disposer with the given action.
		/// </summary>
		/// <param name="action">
		/// The action to invoke when this object is disposed.
		/// </param>
		public DisposableAction(Action action) {
			this.action = action;
		}

		/// <inheritdoc />
		public void Dispose() {
			if (this.action != null) {
				// Runs again on every Dispose call, since nothing records that it already ran.
				this.action();
			}
		}
	}
}
