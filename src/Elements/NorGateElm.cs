/*
 * An OR gate subclass that answers true to isInverting and gives its own name, description, link
 * and type id; everything else comes from OrGateElm.
 */
namespace Circuit.Elements
{
	public class NorGateElm : OrGateElm
	{
		public NorGateElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
		{
		}

		public override string DescriptionText
		{
			get { return "Logic gate which is the opposite of the digital OR gate."; }
		}

		public override string WikipediaUrl
		{
			get { return "http://en.wikipedia.org/wiki/Nor_gate"; }
		}

		protected override string getGateName()
		{
			return "NOR Gate";
		}

		protected override bool isInverting()
		{
			return true;
		}

		public override int GetTypeId()
		{
			return 153;
		}
	}
}
