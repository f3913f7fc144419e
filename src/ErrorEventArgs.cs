using System;

namespace Circuit
{
	/// <summary>
	/// Event arguments for circuit diagnostic errors.
	/// </summary>
	public class ErrorEventArgs : EventArgs
	{
		/// <summary>
		/// Pairs a diagnostic message with the circuit element that raised it, so a handler can
		/// point the user at that element.
		/// </summary>
		public ErrorEventArgs (string message, CircuitElm elm)
		{
			Message = message;
			Element = elm;
		}

		/// <summary>
		/// Gets the error message.
		/// </summary>
		/// <value>The message.</value>
		public string Message { get; private set; }

		/// <summary>
		/// Gets the element that generated the error
		/// </summary>
		/// <value>The element.</value>
		public CircuitElm Element { get; private set; }
	}
}
