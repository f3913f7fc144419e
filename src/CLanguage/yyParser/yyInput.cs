namespace CLanguage.yyParser
{
    using
#if GPPG
	QUT.Gppg
#else
System.CodeDom.Compiler
#endif
;

    internal interface yyInput
    {
        /// <summary>
        /// Move on to next token in the input.
        /// </summary>
        /// <returns>true if more input</returns>
        bool advance();

        /// <summary>
        /// Get current token.
        /// </summary>
        /// <returns>current token</returns>
        int token();

        /// <summary>
        /// Get current value.
        /// </summary>
        /// <returns>value for the current token (or null)</returns>
        object value();
    }
}
