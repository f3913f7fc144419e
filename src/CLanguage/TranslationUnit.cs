/*
 * Root block with no parent and a null location, named "_" locally.
 */
namespace CLanguage
{
    public class TranslationUnit : Block
    {
        #region Constructor
        public TranslationUnit()
            : base(null, Location.Null)
        {
            LocalSymbolName = "_";
        }
        #endregion
    }
}
