/*
 * Maps a controller name to a controller: "Arduino" yields an Arduino controller for the model,
 * and any other name, null included, yields the inert base controller.
 */
namespace Circuit.Elements
{
    public static class GenericChipControllers
    {
        public static GenericChipController Activate(string name, string modelName)
        {
            if (name == "Arduino")
            {
                return new ArduinoChipController(modelName);
            }

            return new GenericChipController();
        }
    }
}
