/*
 * Holds a Read entry point that takes text and a target CirSim circuit.
 */
namespace Circuit
{
	public class SpiceReader
	{
		public SpiceReader()
		{
		}

		public void Read (string text, CirSim circuit)
		{
		}
	}
}
