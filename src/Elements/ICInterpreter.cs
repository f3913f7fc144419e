/*
 * Contract for the C interpreter that a controller runs: code and host callbacks are registered by
 * declaration, and Execute advances the program by one time step.
 */
using System;

namespace Circuit.Elements
{
    public interface ICInterpreter
    {
        uint Millis { get; }

        void Sleep(double dur);

        bool Execute(double timeStep);

        void AddCode(string code);
        void AddGlobalProcedure(string name, Action<object[], int> def);
        void AddGlobalFunction(string name, Func<object[], int, object> def);
    }
}
