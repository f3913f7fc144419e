/*
 * Shared enumerations for the C-language front end: relational, logical, unary and binary
 * operators, signedness, type qualifiers, function specifiers and variable scopes. The file also
 * declares a delegate type that takes an ExecutionState and returns nothing.
 */
using System;

namespace CLanguage
{
    public enum RelationalOp
    {
        Equals,
        NotEquals,
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual
    };

    public enum LogicOp
    {
        And,
        Or
    };

    public enum Signedness
    {
        Unsigned,
        Signed
    };

    /// <summary>
    /// Each qualifier is a distinct bit, so Const | Volatile has the value 5 and means both
    /// qualifiers. None (0) means no qualifier.
    /// </summary>
    [Flags]
    public enum TypeQualifiers
    {
        None = 0x0000,
        Const = 0x0001,
        Restrict = 0x0002,
        Volatile = 0x0004
    };

    public enum VariableScope
    {
        Global,
        Arg,
        Local,
        Function
    };

    public enum Unop
    {
        None,
        Not,
        Negate,
        BinaryComplement,
        PreIncrement,
        PreDecrement,
        PostIncrement,
        PostDecrement,
    };
    
    public enum Binop
    {
        Add,
        Subtract,
        Multiply,
        Divide,
        Mod,
        ShiftLeft,
        ShiftRight,
        BinaryAnd,
        BinaryOr,
        BinaryXor
    }

    [Flags]
    public enum FunctionSpecifier
    {
        None = 0x0000,
        Inline = 0x0001
    }

    public delegate void InternalFunctionAction(ExecutionState state);
}
