using System;
using System.Globalization;
using System.Linq;

namespace Circuit
{
	/// <summary>
	/// Holds one editable property of a circuit part: its name, numeric value, optional range and
	/// the single widget (text field, file picker, choice or checkbox) whose text stands in for the
	/// value.
	/// </summary>
	public class EditInfo
	{
	    private string _name;

        /// <summary>
        /// Gets or sets the name of the element.
        /// </summary>
        /// <value>The name of the element.</value>
	    public string Name
	    {
	        get {
	            return _name;
	        }
	        set {
	            _name = value;
	        }
	    }

        private int _valueIndex;

        /// <summary>
        /// Gets the index of the value stored by the underlying circuit.
        /// </summary>
        /// <value>The index of the value.</value>
        public int ValueIndex
        {
            get
            {
                return _valueIndex;
            }
            set
            {
                _valueIndex = value;
            }
        }

        private IEditable _circuit;

        /// <summary>
        /// Gets the underlying circuit.
        /// </summary>
        /// <value>The underlying circuit.</value>
        public IEditable Circuit
        {
            get
            {
                return _circuit;
            }
            set
            {
                _circuit = value;
            }
        }

        private CircuitElm _element;

        /// <summary>
        /// Gets the underlying element.
        /// </summary>
        /// <value>The underlying element.</value>
        public CircuitElm Element
        {
            get
            {
                return _element;
            }
            set
            {
                _element = value;
            }
        }

	    private string _section;

        /// <summary>
        /// Gets or sets the section.
        /// </summary>
        /// <remarks>
        /// Used to group elements on the edit dialog.
        /// </remarks>
        /// <value>The section.</value>
        public string Section {
            get {
                return _section;
            }
            set { _section = value; }
        }

	    private bool _needsNewDialog;

        /// <summary>
        /// Gets or sets a value indicating whether a new dialog is required for this edit.
        /// </summary>
        /// <value><c>true</c> if a new dialog is required for this edit; otherwise, <c>false</c>.</value>
	    public bool NeedsNewDialog
        {
            get
            {
                return _needsNewDialog;
            }
            set
            {
                _needsNewDialog = value;
            }
        }

        /// <summary>
        /// Checks if the underlying value should be positive.
        /// </summary>
        /// <remarks>
        /// Used to validate inputs and constrain the problem space.
        /// <c>false</c> by default.
        /// </remarks>
	    private bool _isPositive;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Circuit.EditInfo"/> is positive.
        /// </summary>
        /// <remarks>
        /// Used to validate inputs and constrain the problem space.
        /// <c>false</c> by default.
        /// </remarks>
        /// <value><c>true</c> if positive; otherwise, <c>false</c>.</value>
        public bool IsPositive {
            get {
                return _isPositive;
            }
            set { _isPositive = value; }
        }

        /// <summary>
        /// Checks if the underlying value should be integral.
        /// </summary>
        /// <remarks>
        /// Used to validate inputs and constrain the problem space.
        /// <c>false</c> by default.
        /// </remarks>
        private bool _isIntegral;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Circuit.EditInfo"/> is integral.
        /// If the underlying value should be integral.
        /// </summary>
        /// <remarks>
        /// Used to validate inputs and constrain the problem space.
        /// <c>false</c> by default.
        /// </remarks>
        /// <value><c>true</c> if integral; otherwise, <c>false</c>.</value>
        public bool IsIntegral
        {
            get
            {
                return _isIntegral;
            }
            set
            {
                _isIntegral = value;
            }
        }

        /// <summary>
        /// Checks if the underlying value should be a percentage
        /// </summary>
        /// <remarks>
        /// Used to format the user interface.
        /// <c>false</c> by default.
        /// If <see cref="Circuit.EditInfo.IsPercentage"/>,
        /// then <see cref="Circuit.EditInfo.IsIntegral"/> will be <c>false</c>.
        /// </remarks>
        private bool _isPercentage;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Circuit.EditInfo"/> is a percentage.
        /// </summary>
        /// <remarks>
        /// Used to format the user interface.
        /// <c>false</c> by default.
        /// If <see cref="Circuit.EditInfo.IsPercentage"/>,
        /// then <see cref="Circuit.EditInfo.IsIntegral"/> will be <c>false</c>.
        /// </remarks>
        /// <value><c>true</c> if is percentage; otherwise, <c>false</c>.</value>
        public bool IsPercentage {
            get {
                return _isPercentage;
            }
            set {
                _isPercentage = value;
                // Percentages are fractional and never negative, so setting this forces IsPositive
                // on and IsIntegral off; clearing it leaves both flags as they were.
                if (_isPercentage) {
                    IsIntegral = false;
                    IsPositive = true;
                }
            }
        }

	    /// <summary>
	    /// Contains a reference to a text field (may be <code>null</code>)
	    /// </summary>
	    public TextField textf;

	    /// <summary>
	    /// Contains a reference to a choice (may be <code>null</code>)
	    /// </summary>
	    public Choice Choice;

        /// <summary>
        /// Contains a reference to a checkbox (may be <code>null</code>)
        /// </summary>
	    public readonly CheckBox checkbox;

        /// <summary>
        /// The Action to execute
        /// </summary>
        public Action Action;

        /// <summary>
        /// The FilePicker to display
        /// </summary>
        public  FilePicker FilePicker;

        /// <summary>
        /// The link to a file
        /// </summary>
        public string Link;

        /// <summary>
        /// The value stored.
        /// </summary>
        private double _value;

	    private bool _isPhysical;

	    /// <summary>
	    /// Set only by the five-argument constructor, so a range is fixed for the life of the
	    /// instance.
	    /// </summary>
	    public readonly bool IsFixedRange;
	    public readonly double FixedMin;
	    public readonly double FixedMax;
	    public readonly double FixedIncrement;

        /// <summary>
        /// Gets or sets the value of the element.
        /// </summary>
        /// <value>The value.</value>
	    public double Value
	    {
	        get {
	            return _value;
	        }
	        set {
	            var val = value;
	            // A fixed range wins over IsPositive: with min 0.1 and max 10, an input of 50 is
	            // stored as 10 and -3 as 0.1.
	            if(IsFixedRange) {
	                val = Math.Min(val, FixedMax);
	                val = Math.Max(val, FixedMin);
	            } else if(IsPositive) {
	                // With no fixed range, negative input is clamped to 0 rather than rejected.
	                val = Math.Max(0, val);
	            }

	            _value = val;
	        }

	    }

	    /// <summary>
	    /// Gets the integral value.
	    /// </summary>
	    /// <value>The integral value.</value>
	    public int IntegralValue
	    {
            get {
                // Rounds half up for positive values, 2.5 gives 3; the cast truncates toward zero,
                // so -2.5 gives -2, not -3.
                return (int) (Value + 0.5);
            }
	    }

	    /// <summary>
	    /// Gets or sets the value text.
	    /// </summary>
	    /// <value>The value text.</value>
        public string ValueText {
            get {
                // The first widget present decides the text, so the stored number is never shown
                // when a widget exists.
                if (textf != null)
                    return textf.Text;
                else if (FilePicker != null)
                    return FilePicker.FilePath;
                else if (Choice != null)
                    return Choice.SelectedItem;
                else if (checkbox != null)
                    return (!checkbox.Checked) ? "No" : "Yes";
                else if (IsIntegral)
                    return IntegralValue.ToString();
                else if (IsPercentage)
                    return (Value * 100).ToString("0.0##");
                else
                    return Evaluator.PrintString(Value);
            }
            set {
                // Text is parsed in the device culture, so decimal separators follow the user's
                // locale.
                var r = new Evaluator(CultureInfo.CurrentCulture).Eval(value);

                // When parsing fails the old value stays, but the text field still receives the
                // typed text below, so the two can disagree.
                if (r.Success) {
                    double val = r.Value;
                    if (IsPercentage) {
                        // The user types 12.5 for a percentage and 0.125 is stored, mirroring the
                        // getter.
                        val /= 100;
                    }
                    // Goes through Value so the range and positive clamps apply to typed text as
                    // well.
                    Value = val;
                }

                if (textf != null) {
                    textf.Text = value;
                }
            }
        }

	    /// <summary>
	    /// Gets or sets a value indicating whether this instance is physical property.
	    /// </summary>
	    /// <value><c>true</c> if this instance is physical property; otherwise, <c>false</c>.</value>
	    public bool IsPhysical
	    {
            get
            {
                return _isPhysical;
            }
            set
            {
                _isPhysical = value;
            }
        }

	    /// <summary>
	    /// Gets the valid values text.
	    /// </summary>
	    /// <value>The valid values text.</value>
        public string ValidValuesText
        {
            get
            {
                // Free text has no stated set of valid values, so an empty string is returned.
                if (textf != null)
                {
                    return "";
                }
                else if (FilePicker != null)
                {
                    // Only the first file type filter is shown, and an empty filter list gives an
                    // empty string.
                    return FilePicker.FileTypeFilter.Count > 0 ? FilePicker.FileTypeFilter.First() : "";
                }
                else if (Choice != null)
                {
                    return string.Join(", ", Choice.Items.ToArray());
                }
                else if (checkbox != null)
                {
                    return "Yes/No";
                }
                else
                {
                    String vv = "";
                    if (IsIntegral)
                    {
                        vv = "ℤ";
                    }
                    else
                    {
                        vv = "ℝ";
                    }
                    if (IsFixedRange)
                    {
                        // Gives text such as "ℝ: 0 to 100", with the bounds printed in the current
                        // culture.
                        vv += string.Format(": {0} to {1}", FixedMin, FixedMax);
                    }
                    return vv;
                }
            }
        }

	    public EditInfo(string n)
            : this(n, 0, 0, 0, 0)
	    {}

        public EditInfo(string n, double val)
            : this(n, val, 0, 0, 0)
	    {}

	    /// <summary>
        /// Defaults to a physical property
        /// </summary>
        public EditInfo(string n, bool check)
            : this(n, 0, 0, 0, 0)
	    {
            // checkbox is readonly, so only this constructor can give an instance a checkbox.
            checkbox = new CheckBox(check);
	    }

        /// <summary>
        /// Defaults to a physical property
        /// </summary>
	    public EditInfo(string n, string text)
            : this(n, 0, 0, 0, 0)
	    {
	        textf = new TextField(text);
	    }

        /// <summary>
        /// Defaults to a physical property
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="val">Value.</param>
        /// <param name="mn">Min value.</param>
        /// <param name="mx">Max value.</param> 
	    public EditInfo(string name, double val, double mn, double mx, double inc){
	        // An empty name is rejected as well as null, both reported as ArgumentNullException.
	        if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

	        Name = name;
	        Section = "";
	        // Value is set before the range fields, so the constructor's own value is never
	        // clamped to the range set just below.
	        Value = val;
            IsPhysical = true;
	        // Equal min and max, including the 0, 0 passed by the other constructors, mean no
	        // fixed range.
	        if (mn == mx)
            {
	            IsFixedRange = false;
	        }
	        else
	        {
	            FixedMin = mn;
	            FixedMax = mx;
	            FixedIncrement = inc;
	            IsFixedRange = true;

	            // A range starting at zero or above also marks the value positive; a negative
	            // minimum leaves IsPositive false.
	            if (FixedMin >= 0)
	            {
	                IsPositive = true;
	            }
	        }
	    }
	}
}
