namespace Circuit
{
    public static class Constants
    {
        /// <summary>
        /// Type ids of the elements that take theirs from here.
        /// </summary>
        public enum SerializationIdentifier
        {
            OrGateElm = 152,
            PhotoresistorElm = 279,
            PortElm = 281,
        }
    }
}
