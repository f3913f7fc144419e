/*
 * An AND gate subclass that answers true to isInverting and gives its own name, description, link
 * and type id; everything else comes from AndGateElm.
 */
namespace Circuit.Elements
{
	public class NandGateElm : AndGateElm
	{
		public NandGateElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
		{
		}

		public override string DescriptionText
		{
			get { return "Logic gate which is the opposite of the digital AND gate."; }
		}

		public override string WikipediaUrl
		{
			get { return "http://en.wikipedia.org/wiki/Nand_gate"; }
		}

		protected override bool isInverting()
		{
			return true;
		}

		protected override string getGateName()
		{
			return "NAND Gate";
		}

		public override int GetTypeId()
		{
			return 151;
		}
	}
}
