/*
 * Describes a chip: its display name, pin layout, ordered pin list, and the controller name and
 * model handed to the controller factory. Pins starts empty, never null.
 */
using System.Collections.Generic;

namespace Circuit.Elements
{
    public class GenericChipDef
    {
        public GenericChipDef()
        {
            Pins = new List<GenericChipPin>();
        }

        public string Name { get; set; }
        public GenericChipGeometry Geometry { get; set; }

        public string ControllerName { get; set; }
        public string ModelName { get; set; }

        public List<GenericChipPin> Pins { get; private set; }
    }
}
