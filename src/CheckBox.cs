/*
 * Holds one settable checked flag, which starts false unless the constructor is given a value.
 */
namespace Circuit
{
    public class CheckBox
    {
        public CheckBox(bool check)
        {
            this.Checked = check;
        }

        public CheckBox()
        {
            this.Checked = false;
        }

        public bool Checked { get; set; }
    }
}
