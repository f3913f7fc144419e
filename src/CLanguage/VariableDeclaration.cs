using System.Diagnostics;

namespace CLanguage
{
    public class VariableDeclaration : Declaration
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CType variableType;
        #endregion

        #region Constructors
        /// <summary>
        /// Name and type are fixed once constructed; neither is checked for null here.
        /// </summary>
        public VariableDeclaration(string name, CType type)
        {
            Name = name;
            VariableType = type;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        /// <summary>
        /// Gets or sets the type of the symbol.
        /// </summary>
        /// <value>
		/// The type of the symbol.
		/// </value>
        public CType VariableType
        {
            get { return variableType; }
            private set { variableType = value; }
        }
        #endregion

        /// <summary>
        /// Emitting does nothing but register this declaration with the context.
        /// </summary>
        protected override void DoEmit(EmitContext ec)
        {
            ec.DeclareVariable(this);
        }

        /// <summary>
        /// Formats as "name: type", using the type's own ToString.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1}", Name, VariableType);
        }
    }
}
