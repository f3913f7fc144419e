/*
 * Holds a list of Item entries, each pairing an index, a field name and a value expression; its
 * evaluated C type is reported as Void whatever the items contain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CLanguage
{
    public class StructureExpression : Expression
    {
        public class Item
        {
            public int Index;
            public string Field;
            public Expression Expression;
        }

        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Item> items;
        #endregion

        #region Constructor
        public StructureExpression()
        {
            // Items starts as an empty list, never null, and its setter is private.
            Items = new List<Item>();
        }
        #endregion

        #region Properties
        public List<Item> Items
        {
            get { return items; }
            private set { items = value; }
        }
        #endregion

        #region Methods

        public override CType GetEvaluatedCType(EmitContext ec)
        {
            return CType.Void;
        }

        #endregion
    }
}
