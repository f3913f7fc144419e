/*
 * Pin layouts a chip definition can request; only a single ascending column exists.
 */
namespace Circuit.Elements
{
    public enum GenericChipGeometry
    {
        SingleColumnAscending,
    }
}
