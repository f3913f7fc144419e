/*
 * Builds the palette of circuit elements a user can add. The constructor creates sample elements
 * in a fixed order and places each one to the right of the previous one on a hidden template
 * circuit. Each sample is recorded in a master list with a category and an optional key.
 * Constructor flags decide whether subsystem, audio and accelerometer samples are included. Search
 * text and four exclusive category toggles narrow the master list through FindElements, which
 * rebuilds the exposed Elements list and raises change notifications for binding. DesiredWidth
 * reports how far the row of samples extends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Circuit.Elements;
using System.Diagnostics;

namespace Circuit
{
	public class AddElementViewModel : ViewModel
	{
		/// <summary>
		/// Category bit flags for the active filter; None and All both mean no category
		/// restriction. The Filter setters only ever store a single category or clear bits back
		/// toward None.
		/// </summary>
		private LibraryCategory filterCategory = LibraryCategory.None;

		/// <summary>
		/// Every palette entry in insertion order; it is filled only by the constructor and is
		/// never filtered in place.
		/// </summary>
		private readonly List<LibraryElement> allElements;
		/// <summary>
		/// The list that Elements exposes. It starts as the same list as allElements and is
		/// replaced by a new list on each FindElements call.
		/// </summary>
		private List<LibraryElement> elements;
		/// <summary>
		/// Never null, because the SearchText setter ignores null; empty or whitespace text means
		/// no text filter.
		/// </summary>
		private string searchText = "";

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CirSim templateCircuit;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int desiredWidth;

		/// <summary>
		/// Placement cursor: _ix moves right after each AddElement call, while _iy stays fixed, so
		/// every sample sits in one row.
		/// </summary>
		int _ix = 32;
		int _iy = 32;

		/// <summary>
		/// Creation order below is palette order, because allElements keeps insertion order and
		/// FindElements keeps it too. Circuit-category entries are appended after the category
		/// matches.
		/// </summary>
		public AddElementViewModel(Theme theme = null,
			bool supportsSubsystems = true,
			bool supportsAccelerometer = true,
			bool supportsArduino = false,
			bool supportsAudioRecording = true,
			bool supportsAudioPlayback = true)
		{
			//
			// Prep
			//

			allElements = new List<LibraryElement>();

			// Display overlays are switched off on the template circuit, and a null theme falls
			// back to WhiteTheme.
			var tempCir = new CirSim(new NoCircuitRepo())
			{
				ShowDots = false,
				ShowErrors = false,
				ShowGrid = false,
				ShowValues = false,
				ShowVoltage = false,
				Theme = theme ?? new WhiteTheme(),
			};
			// This must be assigned before any AddElement call, because AddElement reads
			// TemplateCircuit for GridSize and adds each element to it.
			TemplateCircuit = tempCir;

			// cs is one grid cell of the template circuit; every sample's endpoints are laid out
			// in multiples of it from the cursor.
			var cs = TemplateCircuit.GridSize;

			CircuitElm ce;

			//
			// Make the elements
			//

			//basic
			ce = new VoltageElm(TemplateCircuit, _ix, _iy + 2 * cs, _ix, _iy, 0, new StringTokenizer("1 1"));
			// A non-null third argument becomes the entry's KeyEquivalent; an omitted or null
			// argument leaves it null. The same type can appear more than once with different
			// tokenizer contents, as VoltageElm does here.
			AddElement (ce, LibraryCategory.Source, "a");
			ce = new VoltageElm(TemplateCircuit, _ix, _iy + 2 * cs, _ix, _iy, 0, new StringTokenizer(""));
			AddElement (ce, LibraryCategory.Source, "d");
			ce = new GroundElm(TemplateCircuit, _ix, _iy+0, _ix, _iy + 2 * cs, 0, new StringTokenizer (""));
			AddElement (ce, LibraryCategory.Source, "g");
			ce = new VoltageElm(TemplateCircuit, _ix, _iy + 2 * cs, _ix, _iy, 0, new StringTokenizer("2 1 2.5 2.5 0 0.5"));
			AddElement (ce, LibraryCategory.Source, "q");
			ce = new VoltageElm (TemplateCircuit, _ix, _iy + 2 * cs, _ix, _iy, 0, new StringTokenizer ("6"));
			AddElement (ce, LibraryCategory.Source);
			ce = new RailElm(TemplateCircuit, _ix, _iy + 2 * cs, _ix, _iy, 0, new StringTokenizer(""));
			AddElement (ce, LibraryCategory.Source, "v");
			ce = new SweepElm(TemplateCircuit, _ix, _iy + 2 * cs, _ix, _iy, 0, new StringTokenizer(""));
			AddElement (ce, LibraryCategory.Source, null);
			ce = new AntennaElm(TemplateCircuit, _ix, _iy + 2 * cs, _ix, _iy, 0, new StringTokenizer("0 1 5 0 0 0.5 0"));
			AddElement (ce, LibraryCategory.Source, null);
			ce = new AntennaElm(TemplateCircuit, _ix, _iy + 2 * cs, _ix, _iy, 0, new StringTokenizer("0 1 5 0 0 0.5 1"));
			AddElement (ce, LibraryCategory.Source, null);
			ce = new CurrentElm(TemplateCircuit, _ix, _iy + 2 * cs, _ix, _iy, 0, new StringTokenizer(""));
			AddElement (ce, LibraryCategory.Source, null);
			ce = new CurrentElm(TemplateCircuit, _ix, _iy + 2 * cs, _ix, _iy, 0, new StringTokenizer ("0.5 6"));
			AddElement (ce, LibraryCategory.Source, null);
			ce = new ResistorElm (TemplateCircuit, _ix, _iy + 0, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog, "r");
			ce = new CapacitorElm (TemplateCircuit, _ix, _iy + 0, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog, "c");
			ce = new InductorElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog, "l");
			ce = new TextElm(TemplateCircuit, _ix-cs, _iy, _ix, _iy, 9, new StringTokenizer ());
			// Circuit-category entries (text, gauge and, when enabled, port and subcircuit) are
			// appended to every single-category result in FindElements.
			AddElement (ce, LibraryCategory.Circuit);
			ce = new GaugeElm(TemplateCircuit, _ix, _iy, _ix + 2 * cs, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Circuit);

			// When false, PortElm and SubcircuitElm are left out of both the palette and the
			// template circuit.
			if (supportsSubsystems) {
				ce = new PortElm (TemplateCircuit, _ix, _iy, _ix + 2 * cs, _iy, 0, new StringTokenizer ());
				AddElement (ce, LibraryCategory.Circuit);
				ce = new SubcircuitElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
				AddElement (ce, LibraryCategory.Circuit);
			}

			//analog
			ce = new IC78xxElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog);
			ce = new SolarCellElm (TemplateCircuit, _ix, _iy + 2 * cs, _ix, _iy, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Source);
			// These flags only gate inclusion. An excluded element is never constructed, so it
			// gets no palette entry and no template slot, and the samples after it start further
			// left.
			if (supportsAudioRecording) {
				ce = new MicrophoneElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
				AddElement (ce, LibraryCategory.Source);
			}
			if (supportsAudioPlayback) {
				ce = new SpeakerElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
				AddElement (ce, LibraryCategory.Analog);
				ce = new BuzzerElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
				AddElement (ce, LibraryCategory.Analog);
			}
			ce = new ThermistorElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog);
			ce = new PhotoresistorElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog);
			ce = new DCMotorElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog);
			ce = new LampElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog);
			ce = new PotElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog);
			ce = new CrystalOscillatorElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog);

			if (supportsAccelerometer) {
				ce = new AccelerometerElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
				AddElement (ce, LibraryCategory.Source);
			}

			ce = new TransformerElm (TemplateCircuit, _ix, _iy, _ix + 2 * cs, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog, "t");
			ce = new TappedTransformerElm (TemplateCircuit, _ix, _iy, _ix + 2 * cs, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog);
			ce = new SwitchElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog, "s");
			ce = new SwitchElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ("1 true"));
			AddElement (ce, LibraryCategory.Analog);
			ce = new Switch2Elm (TemplateCircuit, _ix, _iy + cs, _ix + 2 * cs, _iy + cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog);
			ce = new AnalogSwitchElm(TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog);
			ce = new AnalogSwitch2Elm(TemplateCircuit, _ix, _iy + cs, _ix + 2 * cs, _iy + cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Analog);
			ce = new RelayElm (TemplateCircuit, _ix, _iy + cs, _ix + 2 * cs, _iy + cs, 0, new StringTokenizer ("2"));
			AddElement (ce, LibraryCategory.Analog);

			//silicon
			ce = new LedElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Silicon, "e");
			ce = new DiodeElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Silicon);
			ce = new ZenerElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Silicon);
			ce = new ScrElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Silicon);
			ce = new TransistorElm (TemplateCircuit, _ix, _iy + cs, _ix + 2 * cs, _iy + cs, 0, new StringTokenizer ("1"));
			AddElement (ce, LibraryCategory.Silicon, "b");
			ce = new TransistorElm (TemplateCircuit, _ix, _iy + cs, _ix + 2 * cs, _iy + cs, 0, new StringTokenizer ("-1"));
			AddElement (ce, LibraryCategory.Silicon);
			ce = new MosfetElm (TemplateCircuit, _ix, _iy + cs, _ix + 2 * cs, _iy + cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Silicon, "m");
			ce = new MosfetElm (TemplateCircuit, _ix, _iy + cs, _ix + 2 * cs, _iy + cs, 1, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Silicon);
			ce = new JfetElm (TemplateCircuit, _ix, _iy + cs, _ix + 2 * cs, _iy + cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Silicon);
			ce = new JfetElm (TemplateCircuit, _ix, _iy + cs, _ix + 2 * cs, _iy + cs, 1, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Silicon);
			// The op-amp spans four grid cells horizontally, which is wider than most samples;
			// AddElement measures its posts so the next sample starts beyond it.
			ce = new OpAmpElm (TemplateCircuit, _ix, _iy + cs, _ix + 4 * cs, _iy + cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Silicon, "o");

			//digital
			ce = new DFlipFlopElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Digital);
			ce = new JKFlipFlopElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Digital);
			ce = new InverterElm (TemplateCircuit, _ix, _iy + cs, _ix + 3 * cs, _iy + cs, 0, new StringTokenizer ("2"));
			AddElement (ce, LibraryCategory.Digital, "i");
			ce = new AndGateElm (TemplateCircuit, _ix, _iy + cs, _ix + 3 * cs, _iy + cs, 0, new StringTokenizer ("2"));
			AddElement (ce, LibraryCategory.Digital);
			ce = new NandGateElm (TemplateCircuit, _ix, _iy + cs, _ix + 3 * cs, _iy + cs, 0, new StringTokenizer ("2"));
			AddElement (ce, LibraryCategory.Digital);
			ce = new OrGateElm (TemplateCircuit, _ix, _iy + cs, _ix + 3 * cs, _iy + cs, 0, new StringTokenizer ("2"));
			AddElement (ce, LibraryCategory.Digital);
			ce = new NorGateElm (TemplateCircuit, _ix, _iy + cs, _ix + 3 * cs, _iy + cs, 0, new StringTokenizer ("2"));
			AddElement (ce, LibraryCategory.Digital);
			ce = new XorGateElm (TemplateCircuit, _ix, _iy + cs, _ix + 3 * cs, _iy + cs, 0, new StringTokenizer ("2"));
			AddElement (ce, LibraryCategory.Digital);
			ce = new AdcElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Digital);
			ce = new DacElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Digital);
			ce = new TimerElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 2, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Digital, "5");
			ce = new CounterElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Digital);
			ce = new BcdToSevenSegElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Digital);
			ce = new SevenSegElm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Digital);
			ce = new IC4000Elm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Digital, "4");
			ce = new IC7400Elm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ());
			AddElement (ce, LibraryCategory.Digital, "7");
			ce = new IC7400Elm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ("74166"));
			AddElement (ce, LibraryCategory.Digital);
			ce = new IC7400Elm (TemplateCircuit, _ix, _iy, _ix, _iy + 2 * cs, 0, new StringTokenizer ("74157"));
			AddElement (ce, LibraryCategory.Digital);

			//Let them be drawn
			var dummyGraphics = new CrossGraphics.NullGraphics();
			TemplateCircuit.Draw(dummyGraphics);

			//Show them
			elements = allElements;

			//
			// Accessors
			//
			DesiredWidth = _ix;
		}

		/// <summary>
		/// The current filtered view. Bind to the "Elements" change notification, because
		/// FindElements swaps in a new list instead of changing the old one.
		/// </summary>
		public IEnumerable<LibraryElement> Elements
		{
			get { return elements; }
		}

		public IEnumerable<LibraryElement> GetElements(LibraryCategory cat)
		{
			// Lazy query over the master list. An entry matches when any bit of its category
			// overlaps cat, so None matches nothing; searchText and filterCategory are not applied
			// here.
			return allElements.Where(e => (e.Category & cat) != 0);
		}

		public CirSim TemplateCircuit
		{
			get { return templateCircuit; }
			private set { templateCircuit = value; }
		}

		public int DesiredWidth
		{
			get { return desiredWidth; }
			private set { desiredWidth = value; }
		}

		public string SearchText
		{
			get { return searchText; }
			set {
				// Null and unchanged values are ignored. Any new text clears the category filter,
				// so all four Filter properties are announced again before the list is rebuilt.
				if (searchText != value && value != null) {
					searchText = value;
					filterCategory = LibraryCategory.None;
					OnPropertyChanged ("SearchText");
					OnPropertyChanged ("FilterBasic");
					OnPropertyChanged ("FilterAnalog");
					OnPropertyChanged ("FilterSilicon");
					OnPropertyChanged ("FilterDigital");
					FindElements ();
				}
			}
		}

		/// <summary>
		/// Shown as Basic but backed by the Source category. Setting true replaces the whole filter
		/// with Source and turns off any other category, which is why all four properties are
		/// announced again. Setting false clears only the Source bit, leaving None and so the
		/// unfiltered list.
		/// </summary>
		public bool FilterBasic
		{
			get { return (filterCategory & LibraryCategory.Source) != 0; }
			set {
				if (value) {
					filterCategory = LibraryCategory.Source;
				} else {
					filterCategory &= ~LibraryCategory.Source;
				}
				OnPropertyChanged ("FilterBasic");
				OnPropertyChanged ("FilterAnalog");
				OnPropertyChanged ("FilterSilicon");
				OnPropertyChanged ("FilterDigital");
				FindElements ();
			}
		}

		/// <summary>
		/// Same exclusive toggle as FilterBasic, for the Analog category; it rebuilds the list even
		/// when the value is unchanged.
		/// </summary>
		public bool FilterAnalog
		{
			get { return (filterCategory & LibraryCategory.Analog) != 0; }
			set {
				if (value) {
					filterCategory = LibraryCategory.Analog;
				} else {
					filterCategory &= ~LibraryCategory.Analog;
				}
				OnPropertyChanged ("FilterBasic");
				OnPropertyChanged ("FilterAnalog");
				OnPropertyChanged ("FilterSilicon");
				OnPropertyChanged ("FilterDigital");
				FindElements ();
			}
		}

		/// <summary>
		/// Same exclusive toggle as FilterBasic, for the Silicon category.
		/// </summary>
		public bool FilterSilicon
		{
			get { return (filterCategory & LibraryCategory.Silicon) != 0; }
			set {
				if (value) {
					filterCategory = LibraryCategory.Silicon;
				} else {
					filterCategory &= ~LibraryCategory.Silicon;
				}
				OnPropertyChanged ("FilterBasic");
				OnPropertyChanged ("FilterAnalog");
				OnPropertyChanged ("FilterSilicon");
				OnPropertyChanged ("FilterDigital");
				FindElements ();
			}
		}

		/// <summary>
		/// Same exclusive toggle as FilterBasic, for the Digital category.
		/// </summary>
		public bool FilterDigital
		{
			get { return (filterCategory & LibraryCategory.Digital) != 0; }
			set {
				if (value) {
					filterCategory = LibraryCategory.Digital;
				} else {
					filterCategory &= ~LibraryCategory.Digital;
				}
				OnPropertyChanged ("FilterBasic");
				OnPropertyChanged ("FilterAnalog");
				OnPropertyChanged ("FilterSilicon");
				OnPropertyChanged ("FilterDigital");
				FindElements ();
			}
		}

		/// <summary>
		/// Applies the category step first, then the text step. Example: with filterCategory set to
		/// Silicon and search text " fet", the category step keeps the Silicon entries and appends
		/// the Circuit entries. The text step then keeps only those whose UpperName contains "FET".
		/// </summary>
		void FindElements()
		{
			IEnumerable<LibraryElement> es = allElements;
			if (filterCategory != LibraryCategory.None && filterCategory != LibraryCategory.All) {
				es = allElements.Where (e => (e.Category & filterCategory) != 0);
				var cirEs = allElements.Where (e => (e.Category & LibraryCategory.Circuit) != 0);
				// Circuit entries are appended after the category matches, so they always show
				// under a single-category filter, but they still pass through the text filter
				// below.
				es = es.Concat (cirEs);
			}
			if (!string.IsNullOrWhiteSpace (searchText)) {
				// The text is trimmed and upper-cased with the invariant culture so it can be
				// compared with UpperName.
				var upper = searchText.Trim ().ToUpperInvariant ();
				es = es.Where (e => e.UpperName.Contains (upper));
			}
			// ToList freezes the result. The lambdas above read the filterCategory field, so a
			// lazy sequence would otherwise change whenever the filters change later.
			elements = es.ToList ();
			OnPropertyChanged ("Elements");
		}

		/// <summary>
		/// Registers one sample as a palette entry, adds it to the template circuit, and moves the
		/// cursor past its rightmost post.
		/// </summary>
		void AddElement(CircuitElm e, LibraryCategory category, string keyEquiv = null)
		{
			e.Name = "";

			allElements.Add (new LibraryElement (e, category) {
				KeyEquivalent = keyEquiv
			});

			TemplateCircuit.AddElement (e);

			// w starts at _ix, so an element with no post to the right of the cursor still
			// advances; the text sample, for example, spans from _ix-cs to _ix. Example: with
			// GridSize 16, _ix 32 and posts at x 32, _ix becomes 32 + 32 = 64; if an element's
			// posts reach x 164, _ix becomes 196.
			var w = _ix;
			for (var i = 0; i < e.getPostCount (); i++) {
				w = Math.Max (w, e.getPost (i).X);
			}

			_ix = w + 2 * TemplateCircuit.GridSize;
		}
	}
}
