/*
 * One pin of a chip definition: its label and whether it starts as an output.
 */
namespace Circuit.Elements
{
    public class GenericChipPin
    {
        public GenericChipPin()
        {
        }

        public string Name { get; set; }
        public bool IsOutput { get; set; }
    }
}
